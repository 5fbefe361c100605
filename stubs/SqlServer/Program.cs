// Stand-in for SQL Server, for tries and tests only: `dotnet run --project stubs/SqlServer -- PORT [file.sql]`
// listens on 127.0.0.1:PORT, after running the create table statements of file.sql if given.
using System;
using System.IO;
using System.Threading;

namespace SqlServerStub
{
    public static class Program
    {
        public static int Main(string[] args)
        {
            var server = new TdsServer(int.Parse(args[0]));
            if (args.Length > 1)
            {
                foreach (Result result in server.Catalog.Execute(File.ReadAllText(args[1])))
                {
                    if (result.Error == null) continue;
                    Console.Error.WriteLine(result.Error);
                    return 1;
                }
            }
            Console.WriteLine("SQL Server stand-in listening on 127.0.0.1:" + server.Port);
            Thread.Sleep(Timeout.Infinite);
            return 0;
        }
    }
}
