/*
 * Lists the database client kinds that a data provider can be built on.
 */
namespace Pelrovan.Common.Data
{
 public enum ProviderType 
 {
  SqlClient,
  OracleClient,
  OleDb,
  Odbc,
  Db2,
  Oracle2
 }
}
