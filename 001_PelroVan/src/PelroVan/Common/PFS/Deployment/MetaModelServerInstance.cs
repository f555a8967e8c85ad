/*
 * Builds a new SQL Server database from a PFS package. The package is copied into a PFS folder
 * under local application data and unzipped there, and the serialised tables it holds drive the
 * rest of the work. CreateDatabaseFromPFS opens a connection from the inherited ConnectionString
 * and creates the database with the requested collation or an adjusted server collation. It then
 * runs each object's create script in its own transaction, records object versions in
 * _pbOBJCURVER, writes the package version to _pbDBCURVER, loads table data, deletes the folder
 * and refreshes views. Failures in single objects or tables are logged and counted rather than
 * thrown, and that count decides the stored version text and the boolean result.
 */
using Pelrovan.Common.Data.SqlClient;
using Pelrovan.Common.Logging;
using System;
using System.Data;
using System.Data.SqlClient;
using System.IO;

namespace Pelrovan.Common.PFS.Deployment
{
    public class MetaModelServerInstance : SqlServerInstance
    {
        /// <summary>
        /// The namespace and class strings are passed into every PelroVanException thrown here to
        /// identify where it came from.
        /// </summary>
        static string m_namespaceName = "Pelrovan.Common.PFS.Deployment";
        static string m_className = "ModelServerInstance";
        /// <summary>
        /// Forms the middle of every log code, which is built as a leading letter (I, E or W), this
        /// value and a three-digit number.
        /// </summary>
        static string _msgCode = "PCPFSs";

        /// <summary>
        /// Set at the start of CreateDatabaseFromPFS; the method itself logs through its logBranch
        /// parameter.
        /// </summary>
        StandardLogBranch _currentLogBranch;

        public MetaModelServerInstance(string serverName, bool useIntegratedSecurity, string userName, string password) : base(serverName, useIntegratedSecurity, userName, password)
        {
        }

        public MetaModelServerInstance(string connectionString) : base(connectionString)
        {
        }

        /// <summary>
        /// Method to create (or update) the database from a PFS file
        /// <para>
        /// This is the new version 3.0 PFS format that is based on MetaModelDatabase created 
        /// in a MetaModelServer. The PFS file contains a script representation of the database 
        /// referred to as <c>SqlScript</c> (usually one or more files) and a <c>Data</c> representation
        /// for data to be inserted in the database.
        /// </para>
        /// </summary>
        /// <param name="databaseName">Name of database to restore/create</param>
        /// <param name="pfsFilePath">Full path to PFS file</param>
        /// <returns>True of database created/restored</returns>
        public bool CreateDatabaseFromPFS(string databaseName, string collation, string pfsFilePath, StandardLogBranch logBranch)
        {
            string sql;
            string dbName;
            // The connection and transaction are declared outside the try so that the finally
            // block can release them whatever path is taken.
            SqlConnection con = null;
            SqlTransaction sqlTransaction = null;
            string pfsFile;
            string versionNo;
            DataTable tblVersion;
            DataTable dbObjectsTable;
            // Counts failed object scripts, version rows and data tables. A nonzero count stores
            // "Invalid" as the version (counting only the object failures made up to that point),
            // skips the view refresh and makes the method return false.
            int numberOfErrors = 0;
            SqlCommand sCmd = new SqlCommand();
            DataTable sTable;
            SqlExecuter sqlExecuter = null;

            try
            {
                _currentLogBranch = logBranch;

                // A fixed folder is used on every run. Later steps read the extracted files from
                // it by fixed names, so extraction must place the files directly in this folder.
                string pfsFileFolder = (Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData) + @"\PFS\");

                if (!Directory.Exists(pfsFileFolder))
                {
                    Directory.CreateDirectory(pfsFileFolder);
                }

                System.IO.FileInfo sourceFile = new System.IO.FileInfo(pfsFilePath);
                pfsFile = Path.GetFileName(pfsFilePath);
                // Overwrites any earlier copy with the same name. The attributes are then reset to
                // Normal, so a read-only source does not leave a read-only copy that the recursive
                // delete at the end could not remove.
                sourceFile.CopyTo(pfsFileFolder + pfsFile, true);
                File.SetAttributes((pfsFileFolder + pfsFile), FileAttributes.Normal);

                logBranch.Log("I" + _msgCode + "001", $"Extracting PFS File.", LogType.Information, pfsFilePath);

                try
                {

                    using (Pelrovan.Common.Compression.ZipFile zip = Pelrovan.Common.Compression.ZipFile.Read(pfsFileFolder + pfsFile))
                    {
                        foreach (Pelrovan.Common.Compression.ZipEntry e in zip)
                        {
                            // Each entry is renamed to drop its folder part before it is
                            // extracted. For example, "data/_pbDBCURVER.TBL" lands as
                            // "_pbDBCURVER.TBL" directly in the PFS folder, where the later reads
                            // expect it.
                            e.FileName = FixFileName(e.FileName);
                            e.Extract(pfsFileFolder, true);
                        }
                    }
                }
                catch (PelroVanException ex)
                {
                    // A PelroVanException is rethrown as it is, so the general catch below does
                    // not wrap it a second time.
                    throw ex;
                }
                catch (Exception ex)
                {
                    string errMsg = "Error extracting PFS File.";
                    logBranch.Log("E" + _msgCode + "002", errMsg, LogType.Error, ex.Message, ex.ToString());
                    // Any other extraction failure is logged and then wrapped together with its
                    // origin and the original exception.
                    throw new PelroVanException(m_namespaceName, m_className,
                        "CreateDatabaseFromPFS", errMsg, ex.Message, ex);
                }

                #region database connection and initial checks

                try
                {
                    logBranch.Log("I" + _msgCode + "003", "Creating connection to SQL Server.", LogType.Information, null, databaseName);
                    // This connection carries the CREATE DATABASE statement and every object
                    // script. It is later switched to the new database with USE.
                    con = new SqlConnection(this.ConnectionString);
                    con.Open();
                }
                catch (PelroVanException msgEx)
                {
                    logBranch.Log("E" + _msgCode + "004", msgEx.Message, LogType.Error, null, msgEx.ToString());
                    throw msgEx;
                }
                catch (Exception ex)
                {
                    string errMsg = "Could not establish connection to the SQL Server;" + Environment.NewLine + ex.Message;
                    logBranch.Log("E" + _msgCode + "005", errMsg, LogType.Error, ex.Message, ex.ToString());
                    throw new PelroVanException(m_namespaceName, m_className, "CreateDatabaseFromPFS", errMsg, ex.Message, ex);
                }

         #endregion

                dbName = databaseName;
                // Wraps the name in brackets unless it already starts with one, so Sales becomes
                // [Sales]. The first and last characters are later stripped to set the initial
                // catalog, so a name passed in with "[" must also end with "]".
                if (!dbName.StartsWith("["))
                {
                    dbName = "[" + databaseName + "]";
                }

                sql = "CREATE DATABASE " + dbName;
                // A collation passed in is used as given; only when none is given is the server
                // default examined.
                if (!String.IsNullOrEmpty(collation))
                {
                    sql = sql + " COLLATE " + collation;
                }
                else
                {
                        //If no collation is defined, get server collation and check if it is supported by Pelrovan

                    try
                    {
                        string lCol = "SELECT CONVERT (varchar, SERVERPROPERTY('collation'))";
                        using (SqlCommand lCmd = new SqlCommand(lCol, con))
                        {
                            var result = lCmd.ExecuteScalar();
                            if (result != null)
                            {
                                int colid = 0; //0=OK  1=CSinstead of CI 2=BIN2 3=BIN(NonUnicode)
                                lCol = result.ToString();
                                // The checks run in a set order: _CS_ first, then _BIN2 before
                                // _BIN, because any name containing _BIN2 also contains _BIN. With
                                // _BIN checked first, Latin1_General_BIN2 would turn into
                                // Latin1_General_CI_AI2.
                                if (lCol.Contains("_CS_") == true)
                                {
                                    colid = 1;
                                }
                                else if (lCol.Contains("_BIN2") == true)
                                {
                                    colid = 2;
                                }
                                else if (lCol.Contains("_BIN") == true)
                                {
                                    colid = 3;
                                }
                                if (colid>0)
                                {
                                    //It is a collation we do not support, so we need to find a similar and supported collation
                                    string lSupCol = lCol;
                                    // For example, Latin1_General_BIN2 and Latin1_General_BIN both
                                    // become Latin1_General_CI_AI.
                                    switch (colid)
                                    {
                                        case 1:
                                            lSupCol = lCol.Replace("_CS_", "_CI_");
                                            break;
                                        case 2:  
                                            lSupCol = lCol.Replace("_BIN2", "_CI_AI");
                                            break;
                                        case 3:
                                            lSupCol = lCol.Replace("_BIN", "_CI_AI");
                                            break;
                                            //e.g
                                            //SQL_Latin1_General_CP1_CS_AS becomes SQL_Latin1_General_CP1_CI_AS
                                            //so we replace _CS_ with _CI_ or replace _BIN with _CI_AI
                                    }
                                    logBranch.Log("W" + _msgCode + "010", "Default Server Collation is not supported.", LogType.Warning, $"Default Collation {lCol} is not supported. {lSupCol} will be used instead.", null);
                                    // When the server collation is already accepted (colid 0), no
                                    // COLLATE clause is added and the server default applies.
                                    sql = sql + " COLLATE " + lSupCol; 

                                }

                            }
                        }

                    } catch (Exception ex)
                    {
                        // The failure is only logged, and the database is then created without a
                        // COLLATE clause.
                        logBranch.Log("E" + _msgCode + "011", "Error checking server collation.", LogType.Error, null, ex.ToString());
                    }

                }

                sCmd.CommandText = sql;
                sCmd.Connection = con;

                try
                {
                    sCmd.ExecuteNonQuery();
                }
                catch (Exception ex)
                {
                    logBranch.Log("E" + _msgCode + "012", $"Error creating database.", LogType.Error, ex.Message, ex.ToString());
                    // A creation failure, such as a database of that name already existing,
                    // returns false without throwing; the finally block still closes the
                    // connection.
                    return false;
                }

                sql = ("alter database " + dbName + " set recovery simple");
                try
                {
                    sCmd.CommandText = sql;
                    logBranch.Log("I" + _msgCode + "020", "Setting simple recovery model.", LogType.Information);
                    sCmd.ExecuteNonQuery();
                }
                catch (Exception eSimpleRecovery)
                {
                    // Only a warning; the build continues with whatever recovery model the new
                    // database has.
                    logBranch.Log("W" + _msgCode + "021", "Setting recovery model failed. Not critical.", LogType.Warning, null, eSimpleRecovery.ToString());
                }

                #region Set database to be current database

                try
                {
                    // Switches con to the new database, so the object scripts and the _pbOBJCURVER
                    // writes sent on con land there. A failure here throws, because nothing after
                    // this step can run.
                    sCmd.CommandText = "USE " + dbName;
                    sCmd.ExecuteNonQuery();
                }
                catch (Exception eUse)
                {
                    string errMsg = String.Format("Unable to execute the statement 'USE {0}'.", databaseName);
                    logBranch.Log("E" + _msgCode + "022", errMsg, LogType.Warning, null, eUse.ToString());

                    errMsg += Environment.NewLine + String.Format("Error Message:{0}", eUse.Message);

                    throw new PelroVanException(m_namespaceName, m_className, "CreateDatabaseFromPFS", errMsg, eUse.Message, eUse);
                }

                #endregion Set database to be current database

                #region Create tables, views and stored procedures from xml-file

                // Each .TBL file is deserialised to a DataSet and its first table is used. The
                // first row of tblVersion supplies VersionID and VersionDescription, so an empty
                // version table ends the run in the outer catch.
                tblVersion = DbHelper.DeserializeToDataSet(pfsFileFolder + @"_pbDBCURVER.TBL").Tables[0];

                dbObjectsTable = DbHelper.DeserializeToDataSet(pfsFileFolder + @"_pbDBCURDEF.TBL").Tables[0];
                DataTable dbDataTable = DbHelper.DeserializeToDataSet(pfsFileFolder + @"_pbDBCURDEFDTA.TBL").Tables[0];
                logBranch.Log("I" + _msgCode + "030", "Creating Database Objects.", LogType.Information);


                System.Data.DataView dbObjects = new System.Data.DataView(dbObjectsTable);
                // Sorting by build sequence, type and ID groups the rows of each object, with the
                // highest ObjVerID first. lastObjID makes the loop act only on that first row and
                // skip the older versions that follow it.
                dbObjects.Sort = "objbldseq, objType, objID, objVerID desc";
                string lastObjID = "";
                for (int i = 0; i < dbObjects.Count; i++)
                {
                    if (lastObjID != dbObjects[i]["ObjID"].ToString())
                    {
                        lastObjID = dbObjects[i]["ObjID"].ToString();
                        // Objects whose ID starts with _pbUPG or _pbPostData, in any case, are not
                        // created here.
                        if (lastObjID.StartsWith("_pbUPG", StringComparison.InvariantCultureIgnoreCase) == false && lastObjID.StartsWith("_pbPostData", StringComparison.InvariantCultureIgnoreCase) == false)
                        {
                            sql = dbObjects[i]["ObjSqlCreate"].ToString();
                            if (String.IsNullOrEmpty(sql))
                            {
                                sql = "";
                            }

                            // A GO line is a client batch separator, not T-SQL, so it is swapped
                            // for '¤' and the script is split there. Only a GO with the same kind
                            // of line break on both sides is recognised. For example, "CREATE
                            // TABLE t(a int)\r\nGO\r\nCREATE VIEW v AS SELECT a FROM t" becomes
                            // two batches, which lets CREATE VIEW start its own batch.
                            sql = sql.Replace("\nGO\n", "\n¤\n");
                            sql = sql.Replace("\rGO\r", "\r¤\r");
                            sql = sql.Replace("\r\nGO\r\n", "\r\n¤\r\n");

                            // A script of exactly "--" means there is nothing to run, so the
                            // object is skipped and gets no version row.
                            if (sql != "--")
                            {
                                // Each object gets its own transaction, so a failing script rolls
                                // back only that object's batches and the loop moves on. Each
                                // batch may run for up to 300 seconds.
                                sqlTransaction = con.BeginTransaction();

                                sCmd.Connection = con;
                                sCmd.Transaction = sqlTransaction;
                                sCmd.CommandTimeout = 300;

                                bool sqlSuccessfullyExecuted = true;
                                try
                                {
                                    string[] sqlArray = sql.Split('¤');
                                    for (int ind = 0; ind < sqlArray.Length; ind++)
                                    {
                                        // Empty pieces, such as the one before a separator at the
                                        // very start, are not sent.
                                        if (!String.IsNullOrEmpty(sqlArray[ind]))
                                        {
                                            sCmd.CommandText = sqlArray[ind];
                                            sCmd.ExecuteNonQuery();
                                        }
                                    }
                                }
                                catch (Exception ex)
                                {
                                    // The rollback also prevents a version row from being written
                                    // for this object.
                                    sqlSuccessfullyExecuted = false;
                                    logBranch.Log("E" + _msgCode + "031", "Error creating database object.", LogType.Error, dbObjects[i]["ObjID"].ToString(), ex.ToString());
                                    numberOfErrors += 1;
                                    if (sqlTransaction != null)
                                    {
                                        sqlTransaction.Rollback();
                                    }
                                }

                                if (sqlSuccessfullyExecuted)
                                {
                                    try
                                    {
                                        if (!String.IsNullOrEmpty(sql))
                                        {
                                            // A script containing "drop table " in any case
                                            // removes the object's version row instead of adding
                                            // one.
                                            if (sql.ToLower().Contains("drop table "))
                                            {
                                                sCmd.CommandText = string.Format("DELETE FROM _pbOBJCURVER WHERE ObjID='{0}'", EscapeSqlLiteral(dbObjects[i]["ObjID"].ToString()));
                                                sCmd.ExecuteNonQuery();
                                            }
                                            else
                                            {
                                                // Writes ObjID, ObjVerID, the package VersionID and
                                                // null, in column order. Each value is quote-escaped
                                                // because it is placed inside a literal.
                                                sCmd.CommandText = string.Format("INSERT INTO _pbOBJCURVER VALUES('{0}','{1}','{2}',null)",
                                                            EscapeSqlLiteral(dbObjects[i]["ObjID"].ToString()), EscapeSqlLiteral(dbObjects[i]["ObjVerID"].ToString()), EscapeSqlLiteral(tblVersion.Rows[0]["VersionID"].ToString()));
                                                sCmd.ExecuteNonQuery();
                                            }
                                        }
                                        // A single commit covers both the object's script and its
                                        // version row.
                                        sqlTransaction.Commit();
                                    }
                                    catch (System.Data.SqlClient.SqlException ex)
                                    {
                                        // An existing row for this ObjID is recognised by SQL
                                        // Server's English primary-key message text. The row is
                                        // then updated inside the same transaction and committed.
                                        if (ex.Message.Contains("Violation of PRIMARY KEY constraint ") == true)
                                        {
                                            try
                                            {
                                                sCmd.CommandText = string.Format("UPDATE _pbOBJCURVER SET ObjVerID='{1}', DBVerID='{2}' WHERE ObjID='{0}'",
                                                            EscapeSqlLiteral(dbObjects[i]["ObjID"].ToString()), EscapeSqlLiteral(dbObjects[i]["ObjVerID"].ToString()), EscapeSqlLiteral(tblVersion.Rows[0]["VersionID"].ToString()));
                                                sCmd.ExecuteNonQuery();
                                                sqlTransaction.Commit();
                                            }
                                            catch (Exception ex2)
                                            {
                                                logBranch.Log("E" + _msgCode + "032", "Error setting version for  object.", LogType.Error, dbObjects[i]["ObjID"].ToString(), ex2.ToString());
                                                numberOfErrors += 1;
                                                if (sqlTransaction != null)
                                                {
                                                    sqlTransaction.Rollback();
                                                }
                                            }
                                        }
                                        else
                                        {
                                            // Any other SqlException rolls back the transaction,
                                            // which also undoes the object's script.
                                            logBranch.Log("E" + _msgCode + "032", "Error setting version for  object.", LogType.Error, dbObjects[i]["ObjID"].ToString(), ex.ToString());
                                            numberOfErrors += 1;
                                            if (sqlTransaction != null)
                                            {
                                                sqlTransaction.Rollback();
                                            }

                                        }
                                    }
                                    catch (Exception ex)
                                    {
                                        logBranch.Log("E" + _msgCode + "032", "Error setting version for  object.", LogType.Error, dbObjects[i]["ObjID"].ToString(), ex.ToString());
                                        numberOfErrors += 1;
                                        if (sqlTransaction != null)
                                        {
                                            sqlTransaction.Rollback();
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
                #endregion

                #region Handle data version

                // The row count picks between updating the existing version row and inserting a
                // new one; the {0} and {1} placeholders are filled further down.
                sql = "SELECT count(*) FROM _pbDBCURVER";
                int numRows;
                if (int.TryParse(SqlExecuter.ExecuteScalar(sql, con).ToString(), out numRows))
                {
                    if (numRows != 0)
                    {
                        sql = "UPDATE _pbDBCURVER SET ";
                        sql += "VersionID = '{0}' , VersionDescription = '{1}', VersionDate = GetDate()";
                    }
                    else
                    {
                        sql = "INSERT INTO _pbDBCURVER VALUES ( '{0}', GetDate(), '{1}')";
                    }
                }

                versionNo = "";
                // Only object failures have been counted at this point, so a later data-loading
                // failure does not change the stored version.
                if (numberOfErrors == 0)
                {
                    versionNo = tblVersion.Rows[0]["VersionID"].ToString();
                }
                else
                {
                    versionNo = "Invalid";
                }

                // Fills the chosen template with the escaped version text ("Invalid" after any
                // object failure) and the package's VersionDescription.
                sql = string.Format(sql, EscapeSqlLiteral(versionNo), EscapeSqlLiteral(tblVersion.Rows[0]["VersionDescription"].ToString()));
                SqlConnectionStringBuilder builder = new SqlConnectionStringBuilder(this.ConnectionString);
                // Strips the brackets, turning [Sales] into Sales, so that SqlExecuter connects
                // directly to the new database. That executer handles the version write and the
                // view refresh.
                builder.InitialCatalog = dbName.Substring(1, dbName.Length - 2);
                sqlExecuter = new SqlExecuter(builder.ToString());
                try
                {
                    sqlExecuter.ExecuteNonQuery(sql, 300);
                }
                catch (Exception ex)
                {
                    // A failed version write is logged but not counted as an error.
                    logBranch.Log("E" + _msgCode + "033", "Unable to execute sql statement.", LogType.Error, sql, ex.ToString());
                }

                #endregion Handle data version

                #region Insert data to tables

                logBranch.Log("I" + _msgCode + "040", "Inserting data.", LogType.Information);

                System.Data.DataView dataTables;
                dataTables = new System.Data.DataView(dbDataTable);
                // Tables are loaded in ObjTabNo order. Each number selects a data file, so
                // ObjTabNo 4 reads _pbDBCURDTA4.TBL, and its rows go to the table named in ObjID.
                dataTables.Sort = "ObjTabNo";

                for (int i = 0; i < dataTables.Count; i++)
                {
                    try
                    {
                        DataTable dataTable = DbHelper.DeserializeToDataSet(pfsFileFolder + @"_pbDBCURDTA" + dataTables[i]["ObjTabNo"].ToString() + ".TBL").Tables[0];
                        sql = "SELECT * FROM " + dataTables[i]["ObjID"].ToString();
                        SqlDataAdapter adap = null;
                        SqlTransaction tran = null;
                        // GetDataTable returns the table for this SELECT and fills adap and tran
                        // through its ref parameters.
                        DataTable tbl = GetDataTable(ref con, ref adap, sql, 0, ref tran);

                        foreach (DataRow dataRow in dataTable.Rows)
                        {
                            // With acceptChanges false, LoadDataRow leaves new rows in the Added
                            // state (or Modified when a primary key matches an existing row), so
                            // adap.Update writes them to the database.
                            tbl.LoadDataRow(dataRow.ItemArray, false);
                        }
                        adap.Update(tbl);
                        tbl.AcceptChanges();
                    }
                    catch (Exception ex)
                    {
                        // A failure in one table is logged and counted, and the remaining tables
                        // are still loaded.
                        logBranch.Log("E" + _msgCode + "041", "Error inserting data to table.", LogType.Error, dataTables[i]["ObjID"].ToString(), ex.ToString());
                        numberOfErrors += 1;
                    }
                }

                DirectoryInfo diRemove = new DirectoryInfo(pfsFileFolder);
                // Removes the whole PFS folder, including the copied package and the extracted
                // files. It is reached only when no earlier step has returned or thrown.
                diRemove.Delete(true);
                #endregion Insert data to tables


                #region refresh views

                // Views are refreshed only when no object, version row or data table failed.
                if (numberOfErrors == 0)
                {
                    sql = "select name from dbo.sysobjects where type in('V') ";
                    sql += "and not name like 'sys%' and type='V'  order by name";
                    sTable = sqlExecuter.ExecuteStatement(sql, 300, CommandBehavior.Default);

                    for (int i = 0; i < sTable.Rows.Count; i++)
                    {
                        try
                        {
                            // sp_refreshview updates each view's stored metadata now that its
                            // underlying objects exist. Failures are logged but not counted.
                            sql = "EXEC sp_refreshview  '" + EscapeSqlLiteral(sTable.Rows[i]["Name"].ToString()) + "'";
                            sqlExecuter.ExecuteNonQuery(sql, 300);
                        }
                        catch (Exception ex)
                        {
                            logBranch.Log("E" + _msgCode + "042", "Error refreshing view.", LogType.Error, sTable.Rows[i]["Name"].ToString(), ex.ToString());
                        }
                    }
                }

                #endregion refresh views

                // Any counted failure turns the outcome into false; the message is set and
                // SubmitChanges is called on both paths.
                if (numberOfErrors != 0)
                {
                    logBranch.Log("E" + _msgCode + "050", "Completed with errors.", LogType.Error);
                    logBranch.Message = "Database creation completed with errors.";
                    logBranch.SubmitChanges();
                    return false;
                }
                logBranch.Log("I" + _msgCode + "051", "Completed with success.", LogType.Information);
                logBranch.Message = "Database creation completed.";
                logBranch.SubmitChanges();
                return true;
            }
            catch (PelroVanException ex)
            {
                // Rethrown as it is, so it is not wrapped again by the catch below.
                throw ex;
            }
            catch (Exception ex)
            {
                // Unexpected failures are logged with the database name and file path, then
                // wrapped.
                string errMsg = string.Format("Unable to create the database {0} from file {1}", databaseName, pfsFilePath);
                logBranch.Log("E" + _msgCode + "052", errMsg, LogType.Error, ex.Message, ex.ToString());
                throw new PelroVanException(m_namespaceName, m_className, "CreateDatabaseFromPFS", errMsg, ex.Message, ex);
            }
            finally
            {
                // sqlTransaction holds the transaction of the last object processed. Disposing it,
                // the command, the connection and the executer here covers both the return paths
                // and the throw paths.
                if (sqlTransaction != null)
                {
                    sqlTransaction.Dispose();
                }

                if (sCmd != null)
                {
                    sCmd.Dispose();
                }

                if (con != null)
                {
                    con.Close();
                }

                if (sqlExecuter != null)
                {
                    sqlExecuter.Dispose();
                }

            }
        }

        private static string EscapeSqlLiteral(string value)
        {
            // Doubles single quotes so the value can sit inside a T-SQL string literal, so it's
            // becomes it''s. Null is returned unchanged, and string.Format prints it as empty.
            return value == null ? null : value.Replace("'", "''");
        }

        private string FixFileName(string name)
        {
            try
            {
                // Keeps only the text after the last '/', so "scripts/_pbDBCURDEF.TBL" becomes
                // "_pbDBCURDEF.TBL". A null or empty name gives "", and a name with no '/' or with
                // '/' only at index 0 comes back unchanged. Backslashes are not treated as
                // separators.
                if (string.IsNullOrEmpty(name)) { return ""; }
                int lastSlash = name.LastIndexOf('/');
                if (lastSlash > 0)
                {
                    return name.Substring(lastSlash + 1);
                }
            }
            catch (Exception)
            {
                throw;
            }
            return name;
        }
    }
}
