/*
 * Tests DataSchema's Table against a database at ConnString and description files in Folder, both
 * inherited from StandIn. Every test goes through Read, which points SqlHelper and Table at those
 * two sources and resets Table so AllTables is rebuilt. Tests then change a table, save it, and
 * call Read again to see what was kept. Tables come back in the order Orders, Users, Extra, and
 * most tests index into that order.
 */
using System.IO;
using System.Linq;
using common;
using DataSchema;
using Xunit;

/// <summary>
/// DataSchema's jobs, each as its MainWindow handler runs it.
/// </summary>
public class DataSchemaTests : StandIn
{
    /// <summary>
    /// btnGetAll_Click: SetConfig, Table.Reset, then Filer("") reads Table.AllTables.
    /// </summary>
    Table[] Read()
    {
        SqlHelper.SetConnString(ConnString);
        Table.TableFilePath = Folder;
        // Reset runs after both settings so the rebuilt AllTables uses this connection and folder.
        Table.Reset();
        // IndexOf("") is 0 for every name, so the empty filter keeps all tables; "orders" passes
        // just as "extra" does.
        return Table.AllTables.FindAll(p => p.Name.ToLower().IndexOf("") == 0).ToArray();
    }

    [Fact]
    public void ReadDatabase_MatchesDescriptionFiles()
    {
        WriteFiles();
        Table[] tables = Read();

        Assert.Equal(new[] { "Orders", "Users", "Extra" }, tables.Select(t => t.Name));
        Table orders = tables[0];
        Assert.Equal(("订单", "状态:0,未审核;1,已审核", " *"), (orders.CName, orders.Remark, orders.DifferenceType));
        // Users has no description file, so its CName is its own Name and it is marked "-".
        Assert.Equal(("Users", "-"), (tables[1].CName, tables[1].DifferenceType));
        // Extra exists only as a file, which gives it "+".
        Assert.Equal("+", tables[2].DifferenceType);

        var fields = orders.Fields.ToDictionary(f => f.Name);
        Assert.Equal((DomainType.Int, 4, false, true), (fields["Id"].DType, fields["Id"].Length, fields["Id"].IsNullable, fields["Id"].IsId));
        Assert.Equal(DomainType.Date, fields["OrderDate"].DType);
        Assert.Equal(DomainType.Time, fields["Created"].DType);
        Assert.Equal((DomainType.Decimal, 9, 2, true), (fields["Amount"].DType, fields["Amount"].Length, fields["Amount"].DigLength, fields["Amount"].IsNullable));
        Assert.Equal((DomainType.String, 100), (fields["Note"].DType, fields["Note"].Length));
        Assert.Equal(DomainType.Stamp, fields["Stamp"].DType);
        Assert.Equal(DomainType.Money, fields["Fee"].DType);
        // Field markers follow the same scheme: "" for a match, "*" for a description change, "-"
        // for database only, "+" for file only.
        Assert.Equal(("", "*", "-", "+"), (fields["Id"].Differ, fields["Note"].Differ, fields["Fee"].Differ, fields["Gone"].Differ));
        // Gone is file only, so its description is read through fileField.
        Assert.Equal(("备注", "旧"), (fields["Note"].fileField.CName, fields["Gone"].fileField.CName));

        // Both sides hold every column and only a description differs: the table is marked.
        WriteUsersFile();
        Assert.Equal(" *", Read()[1].DifferenceType);
    }

    [Fact]
    public void SaveTableInfo_WritesDescriptionAndRemark()
    {
        Table users = Read()[1];
        users.CName = "用户";
        users.Remark = "登录用户";
        users.SaveTableInfo();

        Table again = Read().First(t => t.Name == "Users");
        Assert.Equal(("用户", "登录用户"), (again.CName, again.Remark));
    }

    [Fact]
    public void SaveFieldInfo_WritesEveryFieldsDescriptionAndRemark()
    {
        Table orders = Read()[0];
        Field note = orders.Fields.First(f => f.Name == "Note");
        note.CName = "备注";
        note.Remark = "it's free text";
        foreach (Field f in orders.Fields) orders.SaveFieldInfo(f);

        var fields = Read()[0].Fields;
        Assert.Equal(("备注", "it's free text"), (fields.First(f => f.Name == "Note").CName, fields.First(f => f.Name == "Note").Remark));
        // Id's empty description is saved as empty and reads back empty.
        Assert.Equal("", fields.First(f => f.Name == "Id").CName);
    }

    [Fact]
    public void Save2File_WritesAFileThatTheNextReadMatches()
    {
        Table orders = Read()[0];
        orders.Save2File();

        // The file is named after the table's description, not its Name.
        Table file = Table.GetFileTable(Path.Combine(Folder, "订单.txt"));
        // Seven fields are saved: every database column, but not Gone, which exists only in the
        // file.
        Assert.Equal(("Orders", "状态:0,未审核;1,已审核", 7), (file.Name, file.Remark, file.Fields.Count));
        Table again = Read()[0];
        Assert.True(again.IsFileExist);
        // Once saved, the file matches the database, so the table has no marker.
        Assert.Equal("", again.DifferenceType);
    }

    [Fact]
    public void GetFileTable_MalformedFileGivesNullAndTheReadSkipsIt()
    {
        string bad = Path.Combine(Folder, "bad.txt");
        File.WriteAllText(bad, "{\"Name\":\"Users\",");

        // Truncated JSON cannot be parsed, so GetFileTable returns null.
        Assert.Null(Table.GetFileTable(bad));
        // The bad file adds no table, although it holds the name Users.
        Assert.Equal(new[] { "Orders", "Users" }, Read().Select(t => t.Name));
    }
}
