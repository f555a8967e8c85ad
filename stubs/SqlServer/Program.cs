// Stand-in for SQL Server, used on machines without one (see README): it speaks TDS 7.4 on
// 127.0.0.1 the way System.Data.SqlClient uses it and keeps each database in a SQLite file.
// Start: mono SqlServerStandIn.exe [--port 14330] [--data ./sqldata] [--seed script.sql]
using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading;

namespace SqlServerStandIn
{
    public static class Program
    {
        public static int Main(string[] args)
        {
            int port = 14330;
            string data = "sqldata";
            string seed = null;
            for (int i = 0; i + 1 < args.Length; i += 2)
            {
                if (args[i] == "--port") port = int.Parse(args[i + 1]);
                else if (args[i] == "--data") data = args[i + 1];
                else if (args[i] == "--seed") seed = args[i + 1];
                else
                {
                    Console.Error.WriteLine("usage: SqlServerStandIn.exe [--port PORT] [--data DIR] [--seed FILE]");
                    return 2;
                }
            }

            DataRules.Register();
            var server = new DatabaseFolder(Path.GetFullPath(data));
            var listener = new TcpListener(IPAddress.Loopback, port);
            listener.Start();
            Console.WriteLine("SQL Server stand-in listening on 127.0.0.1,{0}, data in {1}", port, server.Folder);
            if (seed != null) Seed.RunInBackground(port, seed);

            while (true)
            {
                TcpClient client = listener.AcceptTcpClient();
                var thread = new Thread(() => new TdsSession(client, server).Run());
                thread.IsBackground = true;
                thread.Start();
            }
        }
    }
}
