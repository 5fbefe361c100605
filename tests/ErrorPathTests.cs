using System.Linq;
using common;
using Xunit;
using D = DataSchema;
using W = WpfApplication1;

/// <summary>
/// A description saved a second time: the add fails on the existing property, and the update
/// writes the new value, in both programs, at table and at column level.
/// </summary>
public class ErrorPathTests : StandIn
{
    [Fact]
    public void DescriptionSavedASecondTime_TheUpdateWritesIt()
    {
        SqlHelper.SetConnString(ConnString);
        D.Table.TableFilePath = W.Table.TableFilePath = Folder;
        D.Table.Reset();
        D.Table users = D.Table.AllTables[1];
        D.Field name = users.Fields[1];
        users.CName = name.CName = "first";
        users.SaveTableInfo();
        users.SaveFieldInfo(name);
        users.CName = name.CName = "second";
        users.Remark = name.Remark = "remark";
        users.SaveTableInfo();
        users.SaveFieldInfo(name);

        D.Table.Reset();
        Assert.Equal(("second", "remark"), (D.Table.AllTables[1].CName, D.Table.AllTables[1].Remark));
        Assert.Equal(("second", "remark"), (D.Table.AllTables[1].Fields[1].CName, D.Table.AllTables[1].Fields[1].Remark));

        W.Table.Reset();
        W.Table orders = W.Table.AllTables[0];
        orders.SetTableCName("订单2");
        orders.SetFieldCName(orders.Fields[0], "编号");
        orders.SetFieldCName(orders.Fields[0], "编号2");
        W.Table.Reset();
        Assert.Equal(("订单2", "编号2"), (W.Table.AllTables[0].CName, W.Table.AllTables[0].Fields[0].CName));
    }

    /// <summary>
    /// A description that WpfApplication1 wrote, with no remark yet: DataSchema's description add
    /// fails, and the remark is still added.
    /// </summary>
    [Fact]
    public void SaveTableInfo_SavesTheRemarkWhereOnlyADescriptionExists()
    {
        SqlHelper.SetConnString(ConnString);
        D.Table.TableFilePath = W.Table.TableFilePath = Folder;
        W.Table.Reset();
        W.Table.AllTables[1].SetTableCName("用户");
        D.Table.Reset();
        D.Table users = D.Table.AllTables[1];
        users.Remark = "登录用户";
        users.SaveTableInfo();

        D.Table.Reset();
        Assert.Equal(("用户", "登录用户"), (D.Table.AllTables[1].CName, D.Table.AllTables[1].Remark));
    }
}
