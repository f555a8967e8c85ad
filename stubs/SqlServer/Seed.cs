// Stand-in for SQL Server, used on machines without one: --seed FILE runs a T-SQL script (batches
// split by lines holding only GO) through the stand-in itself once it listens, e.g. SampleSolution.sql.
using System;
using System.Data.SqlClient;
using System.IO;
using System.Text.RegularExpressions;
using System.Threading;

namespace SqlServerStandIn
{
    internal static class Seed
    {
        public static void RunInBackground(int port, string file)
        {
            string script = File.ReadAllText(file);
            var thread = new Thread(() =>
            {
                var login = new SqlConnectionStringBuilder { DataSource = "127.0.0.1," + port, InitialCatalog = "master", UserID = "sa", Password = "seed", Pooling = false };
                try
                {
                    using (var connection = new SqlConnection(login.ConnectionString))
                    {
                        connection.Open();
                        // Only a line holding GO alone splits batches; the sqlcmd form with a
                        // repeat count after GO is not recognised here.
                        foreach (string batch in Regex.Split(script, @"^\s*GO\s*$", RegexOptions.Multiline | RegexOptions.IgnoreCase))
                        {
                            if (batch.Trim().Length == 0) continue;
                            using (var command = new SqlCommand(batch, connection))
                            {
                                command.ExecuteNonQuery();
                            }
                        }
                    }
                    Console.WriteLine("Seeded from {0}", file);
                }
                catch (SqlException ex)
                {
                    Console.Error.WriteLine("Seeding from {0} failed: {1}", file, ex.Message);
                }
            });
            thread.IsBackground = true;
            thread.Start();
        }
    }
}
