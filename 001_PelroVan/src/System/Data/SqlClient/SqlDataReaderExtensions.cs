/*
 * Reads a column of a SqlDataReader as T, returning default(T) for SQL NULL.
 */
using System.Data.SqlClient;

namespace System.Data.SqlClient
{
    public static class SqlDataReaderExtensions
    {
        /// <summary> 
        /// Reads Sql value which has default value (e.g. string and sql_variant) which is read as null value 
        /// from the SqlDataReader object from the column specified and converts it into an object of the type specified. 
        /// </summary>
        /// <typeparam name="T">Type of the value returned.</typeparam>
        /// <param name="reader">Sql DataReader</param>
        /// <param name="index"> 
        /// The index of the column you wish to get from the SqlDataReader. 
        /// </param>
        /// <returns> 
        /// Returns an object of the type requested that has been stored by ADO.NET in the SqlDataReader at the required column. 
        /// </returns> 
        public static T GetFieldValueOrDefault<T>(this SqlDataReader reader, int index)
        {
            // GetFieldValue<T> throws for a NULL column, so NULL is checked first. The result is
            // then null for reference types and nullable T and zero for numeric T; for example, an
            // int column holding NULL reads as 0.
            if (reader.IsDBNull(index))
                return default(T);

            return reader.GetFieldValue<T>(index);
        }
    }
}
