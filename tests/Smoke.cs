using System;
using System.Data;
using common;
using SqlServerStub;
using Xunit;

public class Smoke
{
    [Fact]
    public void Run()
    {
        using var s = new TdsServer(0);
        s.Catalog.Execute("create table Orders (Id int identity(1,1) not null, OrderDate datetime not null, Amount numeric(10,2) null, Remark nvarchar(50))");
        SqlHelper.SetConnString($"server=localhost,{s.Port};uid=sa;pwd=x;database=test;Connect Timeout=100;");
        DataSchema.Table.TableFilePath = "/tmp/nothere";
        DataSchema.Table.Reset();
        Assert.Equal(4, DataSchema.Table.AllTables[0].Fields.Count);
    }
}
