/*
 * Tests WpfApplication1's Table against the same inherited database and description folder.
 * Refresh sets both sources and resets Table, then returns every table. Tests read the results
 * through boolean flags (IsFileExist, IsSqlExist, IsDifference), write descriptions through
 * SetTableCName, SetFieldCName and SaveFile, and then refresh to see what was kept.
 */
using System;
using System.IO;
using System.Linq;
using common;
using WpfApplication1;
using Xunit;

/// <summary>
/// WpfApplication1's jobs, each as its MainWindow handler runs it.
/// </summary>
public class WpfApplication1Tests : StandIn
{
    /// <summary>
    /// Window_Loaded sets both settings; button3_Click (refresh) resets, then Filer("") reads
    /// Table.AllTables.
    /// </summary>
    Table[] Refresh()
    {
        SqlHelper.SetConnString(ConnString);
        Table.TableFilePath = Folder;
        // The reset comes last, so the next read of AllTables uses these settings.
        Table.Reset();
        // Every name starts with "", so no table is filtered out.
        return Table.AllTables.FindAll(s => s.Name.ToLower().IndexOf("") == 0).ToArray();
    }

    [Fact]
    public void Refresh_ReadsTablesAndSetsTheMarkersFlags()
    {
        WriteFiles();
        Table[] tables = Refresh();

        Assert.Equal(new[] { "Orders", "Users", "Extra" }, tables.Select(t => t.Name));
        Assert.Equal(("订单", true, true), (tables[0].CName, tables[0].IsFileExist, tables[0].IsDifference));
        // With no description file, Users takes its own Name as its CName.
        Assert.Equal(("Users", false), (tables[1].CName, tables[1].IsFileExist));
        // Extra comes only from a file, so it has no database side.
        Assert.False(tables[2].IsSqlExist);
        Field id = tables[0].FindField("Id"), amount = tables[0].FindField("Amount"), gone = tables[0].FindField("Gone");
        Assert.Equal((DomainType.Int, 4, true, false), (id.DType, id.Length, id.IsId, id.IsNullable));
        Assert.True(amount.IsNullable);
        // Note's description differs ("*"), Amount is database only ("-") and Gone is file only
        // ("+").
        Assert.Equal(("", "*", "-", "+"), (id.Differ, tables[0].FindField("Note").Differ, amount.Differ, gone.Differ));
        Assert.Equal("旧", gone.fileField.CName);

        // Both sides hold every column and only a description differs: the table is marked.
        WriteUsersFile();
        Assert.True(Refresh()[1].IsDifference);
    }

    [Fact]
    public void SetTableCName_WritesTheDescription()
    {
        Refresh()[1].SetTableCName("用户");

        Assert.Equal("用户", Refresh()[1].CName);
    }

    [Fact]
    public void SetFieldCName_WritesEveryFieldsDescription()
    {
        Table users = Refresh()[1];
        users.FindField("Name").CName = "姓名";
        // Every field is written, including those whose descriptions did not change.
        foreach (Field f in users.Fields) users.SetFieldCName(f, f.CName);

        Table again = Refresh()[1];
        // Unchanged Id keeps its empty description.
        Assert.Equal(("姓名", ""), (again.FindField("Name").CName, again.FindField("Id").CName));
    }

    [Fact]
    public void SaveFile_WritesAFileThatTheNextRefreshMatches()
    {
        Refresh()[0].SaveFile();

        // The description read back from the saved file is the full asserted text, not just the
        // database description.
        Assert.Equal("说明,{\"备注\"}[]", Table.GetFileTable(Path.Combine(Folder, "订单.txt")).FindField("Note").CName);
        Table again = Refresh()[0];
        Assert.True(again.IsFileExist);
        // After saving, the file matches the database and the table is no longer flagged.
        Assert.False(again.IsDifference);
    }

    [Fact]
    public void FindTableAndFindField_TakeTheListItemsNameAndNameWhatIsMissing()
    {
        Refresh();
        // Splitting on the space characters leaves "orders", so the lookup ignores case and finds
        // Orders.
        Table orders = Table.FindTable("orders  订单  -".Split("  ".ToCharArray())[0]);

        Assert.Equal("Orders", orders.Name);
        Assert.Equal("OrderDate", orders.FindField("orderdate  ".Split("  ".ToCharArray())[0]).Name);
        // A name that is not found throws an Exception whose message contains that name.
        Assert.Contains("Nope", Assert.Throws<Exception>(() => Table.FindTable("Nope")).Message);
        Assert.Contains("Nope", Assert.Throws<Exception>(() => orders.FindField("Nope")).Message);
    }
}
