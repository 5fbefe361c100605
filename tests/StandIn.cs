using System;
using System.IO;
using common;
using SqlServerStub;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>
/// Each test gets a fresh SQL Server stand-in holding two tables, and an empty description folder.
/// </summary>
public abstract class StandIn : IDisposable
{
    protected readonly TdsServer Server = new TdsServer(0);
    protected readonly string Folder = Directory.CreateTempSubdirectory().FullName;

    protected StandIn()
    {
        Server.Catalog.Execute(@"create table Users (Id int not null, Name varchar(20) null)
create table Orders (Id int identity(1,1) not null, OrderDate datetime not null, Created datetime null,
  Amount numeric(10,2) null, Note nvarchar(50), Stamp timestamp, Fee money)");
        TableDef orders = Server.Catalog.Tables.Find(t => t.Name == "Orders");
        orders.Properties["MS_Description"] = "订单";
        orders.Properties["Remark"] = "状态:0,未审核;1,已审核";
        orders.Columns.Find(c => c.Name == "Note").Properties["MS_Description"] = "说明,{\"备注\"}[]";
    }

    /// <summary>
    /// The connection string as DataSchema's SetConfig builds it from the settings tab.
    /// </summary>
    protected string ConnString
    {
        get { return string.Format("server={0};uid={1};pwd={2};database={3};Connect Timeout=100;", "localhost," + Server.Port, "sa", "secret", "test"); }
    }

    /// <summary>
    /// A description file for Orders in which Id matches, Note's description differs, Gone is
    /// only in the file and the other columns are missing; and one for a table only in a file.
    /// </summary>
    protected void WriteFiles()
    {
        File.WriteAllText(Path.Combine(Folder, "订单.txt"), @"{""Name"":""Orders"",""CName"":""订单"",""Remark"":"""",""Fields"":[
{""Name"":""Id"",""CName"":"""",""Remark"":"""",""DType"":1,""Length"":4,""DigLength"":0,""IsNullable"":false,""IsId"":true},
{""Name"":""Note"",""CName"":""备注"",""Remark"":"""",""DType"":0,""Length"":100,""DigLength"":0,""IsNullable"":true,""IsId"":false},
{""Name"":""Gone"",""CName"":""旧"",""Remark"":"""",""DType"":0,""Length"":2,""DigLength"":0,""IsNullable"":true,""IsId"":false}]}");
        File.WriteAllText(Path.Combine(Folder, "Extra.txt"), @"{""Name"":""Extra"",""CName"":""Extra"",""Remark"":"""",""Fields"":[]}");
    }

    /// <summary>
    /// A description file for Users that holds both its columns as the database has them, but
    /// with a description for Name.
    /// </summary>
    protected void WriteUsersFile()
    {
        File.WriteAllText(Path.Combine(Folder, "Users.txt"), @"{""Name"":""Users"",""CName"":""Users"",""Remark"":"""",""Fields"":[
{""Name"":""Id"",""CName"":"""",""Remark"":"""",""DType"":1,""Length"":4,""DigLength"":0,""IsNullable"":false,""IsId"":false},
{""Name"":""Name"",""CName"":""姓名"",""Remark"":"""",""DType"":0,""Length"":20,""DigLength"":0,""IsNullable"":true,""IsId"":false}]}");
    }

    public void Dispose()
    {
        Server.Dispose();
        Directory.Delete(Folder, true);
    }
}
