// Tests of the protocol paths the converter rests on, through System.Data.SqlClient against the
// SQL Server stand-in (stubs/SqlServer), used on machines without SQL Server.
using System;
using System.Data;
using System.Data.SqlClient;
using TestSupport;
using Xunit;

namespace PS6DataflowConverter.Tests.StandIn
{
    public sealed class StandInFixture : IDisposable
    {
        public readonly SqlStandIn Server = new SqlStandIn();

        public StandInFixture()
        {
            try
            {
                Seed();
            }
            catch (Exception)
            {
                Server.Dispose();
                throw;
            }
        }

        private void Seed()
        {
            Server.Run("CREATE DATABASE pbSolStandIn");
            Server.Run(@"CREATE TABLE [dbo].[pbBatchStep] ([BatchID] [nvarchar](50) NOT NULL, [BatchStepID] [nvarchar](50) NOT NULL,
  [Name] [nvarchar](250) NULL, [Sequence] [int] NULL, [Expression] [ntext] NULL, [Enabled] [bit] NULL, [RunID] [uniqueidentifier] NULL,
  [Created] [datetime] NULL, [LastChanged] [datetime] NULL,
  CONSTRAINT [PK_pbBatchStep] PRIMARY KEY CLUSTERED ([BatchID] ASC, [BatchStepID] ASC) ON [PRIMARY]) ON [PRIMARY] TEXTIMAGE_ON [PRIMARY]
GO
INSERT INTO pbBatchStep (BatchID, BatchStepID, Name, Sequence) VALUES (N'B2', N'S1', N'one', 1)
INSERT INTO pbBatchStep (BatchID, BatchStepID, Name, Sequence) VALUES (N'B2', N'S2', N'two', 2)
INSERT INTO pbBatchStep (BatchID, BatchStepID, Name, Sequence) VALUES (N'B2', N'S3', N'three', 3)", "pbSolStandIn");
        }

        public SqlConnection Open(string database)
        {
            var connection = new SqlConnection(Server.ConnectionString(database).ConnectionString);
            connection.Open();
            return connection;
        }

        public void Dispose()
        {
            Server.Dispose();
        }
    }

    public class SqlServerStandInTests : IClassFixture<StandInFixture>
    {
        private readonly StandInFixture m_fixture;

        public SqlServerStandInTests(StandInFixture fixture)
        {
            m_fixture = fixture;
        }

        [Fact]
        public void DatabaseChanges_FollowUseChangeDatabaseAndPoolReset()
        {
            using (SqlConnection connection = m_fixture.Open("master"))
            {
                var command = new SqlCommand("SELECT name FROM sys.databases WHERE name LIKE 'pbSol%'", connection);
                Assert.Equal("pbSolStandIn", (string)command.ExecuteScalar());

                new SqlCommand("USE pbSolStandIn", connection).ExecuteNonQuery();
                Assert.Equal("pbSolStandIn", connection.Database);
                Assert.Equal(3, (int)new SqlCommand("SELECT COUNT(*) FROM pbBatchStep WHERE BatchID='B2'", connection).ExecuteScalar());

                connection.ChangeDatabase("master");
                Assert.Equal("master", connection.Database);
                connection.ChangeDatabase("pbSolStandIn");
            }

            // the pooled connection comes back reset to its Initial Catalog
            using (SqlConnection connection = m_fixture.Open("master"))
            {
                var ex = Assert.Throws<SqlException>(() => new SqlCommand("SELECT COUNT(*) FROM pbBatchStep", connection).ExecuteScalar());
                Assert.Equal(208, ex.Number);
            }
        }

        [Fact]
        public void Parameters_AndColumnTypes_RoundTripAsTheReadersExpect()
        {
            string expression = "<Cmd>" + new string('\u00e9', 5000) + "</Cmd>";
            var runId = Guid.NewGuid();
            var when = new DateTime(2024, 2, 29, 13, 14, 15, 160);
            using (SqlConnection connection = m_fixture.Open("pbSolStandIn"))
            {
                var insert = new SqlCommand("INSERT INTO pbBatchStep (BatchID,BatchStepID,[Name],[Sequence],[Expression],[Enabled],[RunID],[Created],[LastChanged]) " +
                    "VALUES (@batchId, @batchStepId, @name, @sequence, @expression, @enabled, @runId, @created, GETDATE())", connection);
                insert.Parameters.AddWithValue("@batchId", "B1");
                insert.Parameters.AddWithValue("@batchStepId", "S1");
                insert.Parameters.Add("@name", SqlDbType.NVarChar, 250).Value = "Step \u00fc";
                insert.Parameters.AddWithValue("@sequence", 7);
                insert.Parameters.Add("@expression", SqlDbType.Text).Value = expression;
                insert.Parameters.AddWithValue("@enabled", true);
                insert.Parameters.AddWithValue("@runId", runId);
                insert.Parameters.AddWithValue("@created", when);
                Assert.Equal(1, insert.ExecuteNonQuery());

                var select = new SqlCommand("SELECT BatchStepID, Name, Sequence, Expression, Enabled, RunID, Created, LastChanged FROM pbBatchStep WHERE BatchID=@batchId", connection);
                select.Parameters.AddWithValue("@batchId", "b1");
                using (SqlDataReader dr = select.ExecuteReader())
                {
                    Assert.True(dr.Read());
                    Assert.Equal("S1", dr.GetString(0));
                    Assert.Equal("Step \u00fc", dr.GetString(1));
                    Assert.Equal(7, dr.GetInt32(2));
                    Assert.Equal(expression, dr.GetString(3));
                    Assert.True(dr.GetBoolean(4));
                    Assert.Equal(runId, dr.GetGuid(5));
                    Assert.Equal(when, dr.GetDateTime(6));
                    Assert.True(Math.Abs((DateTime.Now - dr.GetDateTime(7)).TotalMinutes) < 5);
                    Assert.False(dr.Read());
                }
            }
        }

        [Fact]
        public void NonQuery_ReturnsTheRowsItChanged()
        {
            using (SqlConnection connection = m_fixture.Open("pbSolStandIn"))
            {
                var update = new SqlCommand("UPDATE pbBatchStep SET Sequence=Sequence + 10 WHERE BatchID=@batchId AND Sequence > 1", connection);
                update.Parameters.AddWithValue("@batchId", "B2");
                Assert.Equal(2, update.ExecuteNonQuery());
                Assert.Equal(0, new SqlCommand("DELETE FROM pbBatchStep WHERE BatchID='none'", connection).ExecuteNonQuery());
            }
        }

        [Fact]
        public void Error_IsRaisedAsSqlException_AndTheConnectionGoesOn()
        {
            using (SqlConnection connection = m_fixture.Open("pbSolStandIn"))
            {
                var command = new SqlCommand("SELECT VersionID FROM _pbDBCURVER WHERE VersionID=@v", connection);
                command.Parameters.AddWithValue("@v", "6");
                var ex = Assert.Throws<SqlException>(() => command.ExecuteScalar());
                Assert.Equal(208, ex.Number);
                Assert.Contains("_pbDBCURVER", ex.Message);

                Assert.Equal("one", (string)new SqlCommand("SELECT Name FROM pbBatchStep WHERE BatchStepID='S1' AND BatchID='B2'", connection).ExecuteScalar());
            }
        }
    }
}
