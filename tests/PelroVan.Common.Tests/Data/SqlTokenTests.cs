/*
 * Checks the SQL name helpers: splitting a schema from a table name, adding and removing square
 * brackets, adding a default schema, and bracketing connection-string tokens. Each case pairs an
 * input with the exact text expected.
 */
using Pelrovan.Common.Data;
using Pelrovan.Common.Data.SqlClient;
using Xunit;

namespace PelroVan.Common.Tests.Data
{
    public class SqlTokenTests
    {
        /// <summary>
        /// In the last case "]]" inside brackets is an escaped "]", so the schema reads "x].y", and
        /// the leading "db" part appears in neither output.
        /// </summary>
        [Theory]
        [InlineData("[dbo].[My.Table]", "My.Table", "dbo")]
        [InlineData("sales.Orders", "Orders", "sales")]
        [InlineData("Orders", "Orders", null)]
        [InlineData("db.[x]].y].T", "T", "x].y")]
        public void StripSchemaFromName_splits_dotted_names_outside_brackets(string name, string table, string schema)
        {
            string found;
            Assert.Equal(table, SqlExecuter.StripSchemaFromName(name, out found));
            Assert.Equal(schema, found);
        }

        /// <summary>
        /// "[a].[b]" is not taken as one enclosed token: it is wrapped whole and each inner "]" is
        /// doubled.
        /// </summary>
        [Theory]
        [InlineData("Orders", "[Orders]")]
        [InlineData("[Orders]", "[Orders]")]
        [InlineData("a]b", "[a]]b]")]
        [InlineData("[a].[b]", "[[a]].[b]]]")]
        public void EnsureEnclosed_round_trips_with_EnsureNotEnclosed(string token, string enclosed)
        {
            Assert.Equal(enclosed, SqlToken.EnsureEnclosed(token));
            // EnsureNotEnclosed must give the same text for a token and for its enclosed form.
            Assert.Equal(SqlToken.EnsureNotEnclosed(token), SqlToken.EnsureNotEnclosed(enclosed));
        }

        [Theory]
        [InlineData("Orders", "[dbo].[Orders]")]
        [InlineData("sales.Orders", "sales.Orders")]
        public void EnsureSchemaIfMissing_adds_only_a_missing_schema(string name, string expected)
        {
            // A missing schema is added with both parts bracketed; a name that already has one
            // comes back as is, without brackets.
            Assert.Equal(expected, SqlToken.EnsureSchemaIfMissing(name, "dbo"));
        }

        [Fact]
        public void Connection_string_tokens_are_enclosed_when_unsafe()
        {
            // The hyphen makes "my-db" need brackets, while "mydb" is returned unchanged.
            Assert.Equal("[my-db]", SqlConnectionStringTokensHelper.EnsureSafeToken("my-db"));
            Assert.Equal("mydb", SqlConnectionStringTokensHelper.EnsureSafeToken("mydb"));
        }
    }
}
