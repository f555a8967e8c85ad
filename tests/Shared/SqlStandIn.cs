// Test support for the SQL Server stand-in (stubs/SqlServer), used on machines without SQL Server:
// starts SqlServerStandIn.exe under mono on a free loopback port with a fresh data folder, optionally
// seeded from a T-SQL script (its --seed option), and stops it on Dispose.
using System;
using System.Data.SqlClient;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;

namespace TestSupport
{
    public sealed class SqlStandIn : IDisposable
    {
        private readonly Process m_process;
        private readonly StringBuilder m_output = new StringBuilder();

        public int Port { get; private set; }
        public string DataFolder { get; private set; }

        /// <summary>The server as SqlClient names it: "127.0.0.1,port".</summary>
        public string DataSource
        {
            get { return "127.0.0.1," + Port; }
        }

        public SqlStandIn()
            : this(null)
        {
        }

        /// <summary>A stand-in that has loaded the given T-SQL script through its --seed option.</summary>
        public static SqlStandIn Seeded(string script)
        {
            return new SqlStandIn(script);
        }

        private SqlStandIn(string seed)
        {
            // CodeBase: the test assembly's own folder, also when the runner shadow-copies it
            string exe = Path.Combine(Path.GetDirectoryName(new Uri(typeof(SqlStandIn).Assembly.CodeBase).LocalPath), "SqlServerStandIn.exe");
            var probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            Port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            DataFolder = Path.Combine(Path.GetTempPath(), "sqlstandin-" + Guid.NewGuid().ToString("N"));

            var start = new ProcessStartInfo("mono", string.Format("\"{0}\" --port {1} --data \"{2}\"", exe, Port, DataFolder) +
                (seed == null ? "" : " --seed \"" + seed + "\""))
            {
                UseShellExecute = false,
                RedirectStandardOutput = true,
                RedirectStandardError = true,
            };
            m_process = Process.Start(start);
            m_process.OutputDataReceived += (s, e) => { lock (m_output) m_output.AppendLine(e.Data); };
            m_process.ErrorDataReceived += (s, e) => { lock (m_output) m_output.AppendLine(e.Data); };
            m_process.BeginOutputReadLine();
            m_process.BeginErrorReadLine();

            DateTime until = DateTime.UtcNow.AddSeconds(30);
            while (true)
            {
                try
                {
                    using (var client = new TcpClient())
                    {
                        client.Connect(IPAddress.Loopback, Port);
                    }
                    // the stand-in seeds once it listens and then says "Seeded from" or "Seeding from ... failed"
                    if (seed == null || Said("Seeded from")) return;
                    if (Said("Seeding from")) until = DateTime.MinValue;
                }
                catch (SocketException)
                {
                }
                if (m_process.HasExited || DateTime.UtcNow > until)
                {
                    Dispose();
                    throw new InvalidOperationException("The SQL Server stand-in did not start: " + m_output);
                }
                Thread.Sleep(100);
            }
        }

        private bool Said(string text)
        {
            lock (m_output) return m_output.ToString().Contains(text);
        }

        /// <summary>A SQL login (sa, any password) to the given database of the stand-in.</summary>
        public SqlConnectionStringBuilder ConnectionString(string database = "master")
        {
            return new SqlConnectionStringBuilder
            {
                DataSource = DataSource,
                InitialCatalog = database,
                UserID = "sa",
                Password = "standin",
                // Mono's WCF leaves a completed TransactionScope on every thread that opened a netTcp or
                // wsHttp client, and an enlisting SqlConnection then fails on that thread.
                Enlist = false,
            };
        }

        public void Dispose()
        {
            SqlConnection.ClearAllPools();
            try
            {
                if (!m_process.HasExited)
                {
                    m_process.Kill();
                    m_process.WaitForExit(5000);
                }
            }
            catch (InvalidOperationException)
            {
            }
            m_process.Dispose();
            try
            {
                if (Directory.Exists(DataFolder)) Directory.Delete(DataFolder, true);
            }
            catch (IOException)
            {
            }
        }
    }
}
