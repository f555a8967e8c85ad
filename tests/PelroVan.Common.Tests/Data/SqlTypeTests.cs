/*
 * Checks helpers that need no server: column type text and CAST syntax, safe-cast rules between
 * SQL types, creating Oracle objects by provider, DatabaseVersion parsing and ordering, and the
 * shared SqlServerConnectionContext with its change events. Only the last test changes shared
 * state, and it resets that state in finally.
 */
using Pelrovan.Common.Data;
using Pelrovan.Common.Data.SqlClient;
using Pelrovan.Common.PFS;
using Pelrovan.Data.SqlServer;
using System.Collections.Generic;
using Xunit;

namespace PelroVan.Common.Tests.Data
{
    public class SqlTypeTests
    {
        [Fact]
        public void Column_script_type_and_cast_rules()
        {
            var column = new SqlColumn("Amount", "decimal") { NumericPrecision = 18, NumericScale = 2 };
            // Precision and scale follow the bracketed type name.
            Assert.Equal("[decimal](18,2)", column.GetDataTypeAndLength());
            // A CharMaxLength of -1 prints as MAX, and passing false leaves the type name
            // unbracketed.
            Assert.Equal("nvarchar(MAX)", new SqlColumn("Text", "nvarchar") { CharMaxLength = -1 }.GetDataTypeAndLength(false));
            // A precision on int adds no length.
            Assert.Equal("[int]", new SqlColumn("Id", "int") { NumericPrecision = 10 }.GetDataTypeAndLength());
            // The column name is bracketed with its "]" doubled, and a length of "-1" becomes MAX.
            Assert.Equal("CAST([a]]b] AS varchar(MAX))", SqlDataTypeHelper.GetCastSyntax("a]b", "varchar", "-1"));
        }

        /// <summary>
        /// A narrower target fails only when precision is checked, and a max or -1 source never
        /// fits a fixed length. Datetime to uniqueidentifier fails even unchecked. Decimal(10,2) to
        /// decimal(10,4) fails because the integer digits drop from 8 to 6.
        /// </summary>
        [Theory]
        [InlineData("nvarchar(50)", "nvarchar(100)", true, true)]
        [InlineData("nvarchar(100)", "nvarchar(50)", true, false)]
        [InlineData("nvarchar(100)", "nvarchar(50)", false, true)]
        [InlineData("decimal(18,4)", "decimal(18,2)", true, false)]
        [InlineData("varchar(10)", "varchar(max)", true, true)]
        [InlineData("datetime", "uniqueidentifier", false, false)]
        [InlineData("nvarchar(max)", "nvarchar(50)", true, false)]
        [InlineData("nvarchar(-1)", "nvarchar(50)", true, false)]
        [InlineData("decimal(10,2)", "decimal(10,4)", true, false)]
        public void CanCastBetweenSafely_checks_type_and_precision(string from, string to, bool checkPrecision, bool expected)
        {
            Assert.Equal(expected, SqlDataTypeHelper.CanCastBetweenSafely(from, to, checkPrecision));
        }

        [Fact]
        public void GenericDataAccess_creates_an_oracle_connection_and_command_for_the_second_oracle_provider()
        {
            // Only the runtime type names are compared.
            Assert.Equal("OracleConnection", GenericDataAccess.CreateConnection(ProviderType.Oracle2).GetType().Name);
            Assert.Equal("OracleCommand", GenericDataAccess.CreateCommand(ProviderType.Oracle2).GetType().Name);
        }

        [Fact]
        public void Database_versions_parse_compare_and_print()
        {
            var v = new DatabaseVersion("6.1.23");
            // Minor and revision print as three zero-padded digits each.
            Assert.Equal("6.001.023", v.ToString());
            // 23 counts as greater than 9, so parts are compared as numbers, not as text.
            Assert.True(v > new DatabaseVersion("6.1.9"));
            Assert.True(v < new DatabaseVersion("6.2"));
            // The revisions 23 and 0 differ, and this check ignores them.
            Assert.True(v.EqualsExceptRevision(new DatabaseVersion(6, 1, 0)));
            Assert.Equal(new DatabaseVersion(6, 1, 23), v);
        }

        [Theory]
        [InlineData("6.x.1", "0.000.000")]
        [InlineData("", "0.000.000")]
        [InlineData("7.2", "7.002.000")]
        public void Database_versions_that_do_not_parse_read_as_zero(string text, string expected)
        {
            // For "7.2" the && skips CanParse; the other texts must not parse, and constructing
            // from them gives zero.
            Assert.False(text != "7.2" && DatabaseVersion.CanParse(text));
            Assert.Equal(expected, new DatabaseVersion(text).ToString());
        }

        [Fact]
        public void Connection_context_keeps_server_database_and_string_in_step()
        {
            var context = SqlServerConnectionContext.Current;
            // Current returns the same instance each time, so changes made here reach every user
            // of it.
            Assert.Same(context, SqlServerConnectionContext.Current);
            var changes = new List<string>();
            context.ContextInfoChanged += (s, e) => changes.Add(e.PropertyName);
            try
            {
                context.ConnectionString = "Data Source=srvA;Initial Catalog=dbA;User ID=u;Password=p";
                // One connection string raises three property changes, in this order.
                Assert.Equal(new[] { "SqlServerInstance", "Database", "ConnectionString" }, changes);
                Assert.Equal("srvA", context.SqlServerInstance);

                context.Database = "dbB";
                Assert.Equal("dbB", context.GetConnectionStringBuilder().InitialCatalog);

                // A string that fails to parse throws and leaves the earlier server in place.
                Assert.ThrowsAny<System.ArgumentException>(() => context.ConnectionString = "Data Source=srvC;Initial Catalog");
                Assert.Equal("srvA", context.GetConnectionStringBuilder().DataSource);

                changes.Clear();
                // Setting the value the context already has raises no event.
                context.Database = "dbB";
                Assert.Empty(changes);
            }
            finally
            {
                // Clears the shared context so later tests start without this connection string.
                context.ConnectionString = null;
            }
        }
    }
}
