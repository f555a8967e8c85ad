using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Text;
using System.Data.Common;
using System.Data;
using Pelrovan.Common.Data.SqlClient;
using System.IO;
using Pelrovan.Common.Logging;
using Pelrovan.Common.Compression;
using System.Data.SqlTypes;

namespace Pelrovan.Common.PFS.Deployment
{
    /// <summary>
    /// Handles the model database
    /// </summary>
    public sealed class MetaModelDatabase : SqlDatabase
    {
        /// <summary>
        /// A flag to indicate if the DatabaseVersion property is dirty.
        /// </summary>
        private bool _dbVersionDirty = true;

        /// <summary>
        /// The DatabaseVersion property
        /// </summary>
        private string _dbVersion;

        /// <summary>
        /// Timeout for opening a database connection in the upgrade procedures
        /// </summary>
        private int _connectionTimeout;

        /// <summary>
        /// Timeout for running scripts in the database in the upgrade procedures
        /// </summary>
        private int _executionTimeout;

        /// <summary>
        /// The DatabaseVersion
        /// </summary>
        private DatabaseVersion _version;


        /// <summary>
        /// The curreent error branch
        /// </summary>
        private StandardLogBranch _currentLogBranch;

        public int ConnectionTimeout
        {
            get { return _connectionTimeout; }
            set { _connectionTimeout = value; }
        }
        public int ExecutionTimeout
        {
            get { return _executionTimeout; }
            set { _executionTimeout = value; }
        }

        #region *** Public Events ***

        public static event PfsDatabaseObjectsUpgradedHandler PfsRaiseObjectsUpgradeEvent;
        public static event PfsDatabaseUpgradedHandler PfsRaiseDatabaseUpgradedEvent;

        #endregion

        #region ** Constructor **

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="connectionString">The connection string</param>
        public MetaModelDatabase(string connectionString) : base(connectionString)
        {
            _connectionTimeout = 300;
            _executionTimeout = 600;
        }

        #endregion

        #region ** Properties **

        /// <summary>
        /// Indicates which version the database is updated with
        /// </summary>
        public string DatabaseVersion
        {
            get
            {
                if (String.IsNullOrEmpty(Name))
                {
                    throw new ArgumentNullException("Name", "The Name property has not been initialized.");
                }

                // Read the database version from the database if it's blank or the
                // property is dirty
                if (String.IsNullOrEmpty(_dbVersion) || _dbVersionDirty)
                {
                    _dbVersion = GetDatabaseVersion(Name);

                    // Reset the dirty flag
                    _dbVersionDirty = false;
                }

                return _dbVersion;
            }

        }

        /// <summary>
        /// Get a Version object for the database. 
        /// </summary>
        public DatabaseVersion Version
        {
            get
            {
                // DatabaseVersion reads the database again while it is dirty, and clears the flag
                _version = new DatabaseVersion(DatabaseVersion);

                return _version;
            }
        }

        #endregion

        #region ** Methods **

        public DatabaseVersion RefreshVersion()
        {
            _dbVersionDirty = true;

            return Version;
        }
        
        /// <summary>
        /// Upgrades the database with contents and files from the DBDBUPD.PFS file.
        /// </summary>
        /// <param name="pfsFilePath">Path to the PFS file</param>
        /// <returns></returns>
        public bool UpgradeDatabaseFromPFS(string pfsFilePath , StandardLogBranch logBranch)
        {
            string sSQL;
            string sToVerId;
            string sPfsVerId;

            SqlConnection oCon = null;
            DataTable oTblDBCURVER;
            DataTable oTblDBCURDEF;
            DataTable oTblDBCURDEFDTA;

            // for loop indexer
            int i;

            int errorCounter = 0;

            DataTable dt;

            SqlExecuter sqlExec;

            string thisDatabaseName;
            bool bversionIsUpdated = false;
            bool bForceVersionUpdate = false;

            thisDatabaseName = Name;

            if (String.IsNullOrEmpty(thisDatabaseName))
            {
                throw new System.ArgumentNullException("Name", "The Name property has not been initialized");
            }

            try
            {
                _currentLogBranch = logBranch;
                // ********* Get the PFS file sorted out.

                // Get some paths and file names sorted out
                var localAppData = Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData);
                var pfsFileFolder = localAppData + @"\PFS\";

                // Create PFS Folder in the user's Local AppData folder if it does not exist
                if (!Directory.Exists(pfsFileFolder))
                    Directory.CreateDirectory(pfsFileFolder);

                // Get file name without path
                var pfsFileName = Path.GetFileName(pfsFilePath);

                // copy the PFS file to the PFS folder in the user's local app data folder
                var source = new FileInfo(pfsFilePath);
                source.CopyTo(pfsFileFolder + pfsFileName, true);

                // The PFS file in the AppData\Local\PFS folder is a copy of the source so we
                // remove the ReadOnly attribut
                File.SetAttributes(pfsFileFolder + pfsFileName, FileAttributes.Normal);
                logBranch.Log("I"+ _msgCode + "001" , "Extracting PFS File.", LogType.Information,null,pfsFilePath);

                // Extract PFX contents to the PFS folder (unzip the file)

                try
                {
                    using (ZipFile zip = ZipFile.Read(pfsFileFolder + pfsFileName))
                    {
                        foreach (ZipEntry e in zip)
                        {
                            // Strip any relative path in front of the file name
                            e.FileName = FixFileName(e.FileName);

                            // Extract the file
                            e.Extract(pfsFileFolder, true);
                        }
                    }
                }
                catch (PelroVanException)
                {
                    throw;
                }
                catch (Exception ex)
                {
                    var msg = "Error extracting PFS File.";
                    logBranch.Log("E" + _msgCode + "002", msg , LogType.Error, ex.Message, ex.ToString());
                    throw new PelroVanException(NamespaceName, ClassName, "UpgradeDatabaseFromPFS", msg, ex.Message, ex);
                }

                // ********* Here be the database update SQL.

                // Options for the connection string
                var builder = new SqlConnectionStringBuilder(ConnectionString);
                builder.InitialCatalog = thisDatabaseName;
                builder.ConnectTimeout = _connectionTimeout;
                ConnectionString = builder.ToString();

                // Create a connection
                try
                {
                    logBranch.Log("I" + _msgCode + "003" , "Creating connection to SQL Server.", LogType.Information, null, thisDatabaseName);
                    oCon = new SqlConnection(ConnectionString);
                    oCon.Open();
                }
                catch (PelroVanException ex)
                {
                    logBranch.Log("E" + _msgCode + "004", ex.Message, LogType.Error, null, ex.ToString());
                    throw;
                }
                catch (Exception ex)
                {
                    var msg = "Could not establish connection to the SQL Server";
                    logBranch.Log("E" + _msgCode + "005", msg, LogType.Error, ex.Message, ex.ToString());
                    throw new PelroVanException(NamespaceName, ClassName, "UpgradeDatabaseFromPFS", msg, ex.Message, ex);
                }
                sqlExec = new SqlExecuter(ConnectionString);

                // Get the info from the PFS extracted files

                // Contains top level info for what should be updated in the
                // database (SQL scripts for creating and updating objects)
                oTblDBCURDEF = DbHelper.DeserializeToDataSet(pfsFileFolder + "_pbDBCURDEF.TBL").Tables[0];

                // Contains the version the PFS file will upgrade the database
                // to
                oTblDBCURVER = DbHelper.DeserializeToDataSet(pfsFileFolder + "_pbDBCURVER.TBL").Tables[0];

                // Contains infomation about the content data that will be
                // updated. The fields IsDbStdDtaMod and IsDbStdDta  contain SQL
                // Statements for filter data that will be pre-evaluated
                oTblDBCURDEFDTA = DbHelper.DeserializeToDataSet(pfsFileFolder + "_pbDBCURDEFDTA.TBL").Tables[0];

                // Stored procedures with a name starting with string "_pbPostDataUPG" 
                // will be executed after the data content has been updates
                var sStoredPfsScriptNames = new List<string>();

                sToVerId = "";
                bForceVersionUpdate = false;

                // Start updating the database objects
                using ( var localLogBranch = logBranch.Branch<StandardLogBranch>(_msgCode + "010","Upgrading Database Objects.")) {
                    _currentLogBranch = localLogBranch;
                    if (!CanBeUpgraded(ref oCon, oTblDBCURVER.Rows[0]["VersionID"].ToString()))
                    {
                        localLogBranch.Log("E"+ _msgCode + "011", "Can not upgrade database to a lower db version", LogType.Error, null, "PFS:" + oTblDBCURVER.Rows[0]["VersionID"].ToString());

                        if (oCon != null) oCon.Close();
                        return false;
                    }

                    var toVerIds = new StringBuilder("¤");

                    // Refresh the db version (we need the actual version from db here)
                    var sCurrentDbVersion = "50.000";
                    _dbVersionDirty = true;

                    try
                    {
                        // Find the current version of the database. This is used to identify which
                        // objects that needs update.
                        sCurrentDbVersion = Convert.ToString(SqlExecuter.ExecuteScalar(@"Select VersionID from _pbDBCURVER", oCon));

                        // If there is no version or the version is invalid, 
                        // we will assume that the database is missing base data
                        // and force a base update
                        if (string.IsNullOrEmpty(sCurrentDbVersion))
                            sCurrentDbVersion = "50.000";

                        if (sCurrentDbVersion.ToLower() == "invalid")
                            sCurrentDbVersion = "50.000";
                      
                        if (sCurrentDbVersion.Length > 8)
                            bForceVersionUpdate = true;

                        ///////////////////////////////////////////////////////////////////////////////
                        ///
                        ///  LOGIC FRAGMENT 1
                        ///  
                        ///  Generate a list over version ids in the sCurrentDbVersion that should be 
                        ///  handled from the smallest versionid to the largest
                        ///  
                        ///////////////////////////////////////////////////////////////////////////////

                        var verId = "";

                        if (oTblDBCURDEF.Rows.Count > 0)
                        {
                            var verRows = oTblDBCURDEF.Select("ObjVerID>'" + sCurrentDbVersion + "'", "ObjVerID");
                            verId = "";
                            foreach (var row in verRows)
                                if (!row.IsNull("ObjVerID"))
                                    if (verId != row["ObjVerID"].ToString())
                                    {
                                        verId = row["ObjVerID"].ToString();
                                        toVerIds.Append(verId);
                                        toVerIds.Append("¤");
                                    }
                        }
                        if (oTblDBCURVER.Rows.Count > 0)
                        {
                            var verRows = oTblDBCURVER.Select("VersionID>'" + sCurrentDbVersion + "'", "VersionID");
                            verId = "";
                            foreach (var row in verRows)
                                if (!row.IsNull("VersionID"))
                                {
                                    if (verId != row["VersionID"].ToString())
                                    {
                                        verId = row["VersionID"].ToString();
                                        if (!toVerIds.ToString().Contains("¤" + verId + "¤"))
                                        {
                                            toVerIds.Append(verId);
                                            toVerIds.Append("¤");
                                        }
                                    }
                                    sToVerId = row["VersionID"].ToString();
                                }
                        }
                    }
                    catch (Exception)
                    {
                    }

                    var toVerList = new List<string>();

                    foreach (var s in toVerIds.ToString().Split('¤'))
                        if (!string.IsNullOrEmpty(s))
                            toVerList.Add(s);

                    if (toVerList.Count == 0)
                        toVerList.Add(oTblDBCURVER.Rows[0]["VersionID"].ToString());

                    toVerList.Sort();

                    foreach (var sVerIdProcessing in toVerList)
                    {
                        var filter = "ObjVerID = '" + sVerIdProcessing + "'";

                        /////////////////////////////////////////////////////////////////////////////////
                        ///     PROCESSING A SPECIFIC VERSION 
                        ///  

                        localLogBranch.Log("I"+ _msgCode + "012", "Upgrading database objects to version " + sVerIdProcessing, LogType.Information, sVerIdProcessing, null);

                        var stdUpgradeSpNames = new List<string>();
                        stdUpgradeSpNames.Clear();

                        errorCounter = 0;

                        ///  
                        ///  
                        ///  1) Select the next recordrow in oTblDBCURDEF - order it by objbldseq, objType, objID, objVerID
                        ///  
                        foreach (DataRowView rview in new DataView(oTblDBCURDEF, filter, "objbldseq, objType, objID, objVerID", DataViewRowState.CurrentRows))
                        {
                            DataRow row = rview.Row;

                            // 
                            ///  2) Get the objectid and objecttype from the row
                            ///  
                            var bRunScript = true;
                            var sObjId = row["ObjID"].ToString();
                            var sObjType = row["ObjType"].ToString();

                            // 
                            ///  3) See if the ObjVerID of the record is already recorded in _pbOBJCURVER, in that case
                            ///     we don't need to update the object
                            /// 

                            // Running in the context of the app user so be careful
                            // with Object ID (schema). SQL Server Object Resolution
                            // could cause problems if non existing object_id is
                            // picked
                            sSQL = "SELECT Max (ObjVerID) FROM _pbOBJCURVER WHERE ObjID = '" + sObjId + "'";
                            try
                            {
                                var recordedObjVerId = sqlExec.ExecuteScalar(sSQL, 300);
                                if (recordedObjVerId != null)
                                    if (recordedObjVerId.ToString() == sVerIdProcessing)
                                        bRunScript = false;
                            }
                            catch (Exception)
                            {
                            }

                            // 
                            ///  4) If the value in _pbOBJCURVER for the OBJID is lower we execute 
                            ///     the ObjSqlUpdate script
                            ///     here we run the ObjSqlUpdate script
                            ///     and update _pbOBJCURVER
                            if (bRunScript)
                            {

                                using (SqlTransaction oTrans = oCon.BeginTransaction())
                                {
                                    try
                                    {
                                        // Running in the context of the app user so be careful
                                        // with Object ID (schema). SQL Server Object Resolution
                                        // could cause problems if non existing object_id is
                                        // picked
                                        // * execute ObjSqlUpdate for existing objects
                                        // * execute ObjSqlCreate for non-existing objects
                                        sSQL = "SELECT COUNT(*) FROM sysobjects WHERE Name = '" + sObjId + "'";
                                        if (Convert.ToInt64(sqlExec.ExecuteScalar(sSQL, 300).ToString()) > 0)
                                        {
                                            localLogBranch.Log("I"+ _msgCode + "120", "Updating [" + sObjId + "] of type " + sObjType, LogType.Information, null, sObjId);
                                            if (!UpgradeDbObject(oTrans, row, oCon, sqlExec, sVerIdProcessing, ref errorCounter))
                                            {
                                                localLogBranch.Log("E" + _msgCode + "121", "Error updating object [" + sObjId + "].", LogType.Error, null, null);
                                            }
                                            
                                        }
                                        else
                                        {
                                            localLogBranch.Log("I" + _msgCode + "122", "Creating [" + sObjId + "] of type " + sObjType, LogType.Information, null, sObjId);
                                            if (CreateDbObject(oTrans, row, oCon, sqlExec, sVerIdProcessing, ref errorCounter))
                                            {
                                                if (sObjId.StartsWith("_pbUPG", StringComparison.InvariantCultureIgnoreCase))
                                                    stdUpgradeSpNames.Add(sObjId);

                                                if (sObjId.StartsWith("_pbPostDataUPG", StringComparison.InvariantCultureIgnoreCase))
                                                    sStoredPfsScriptNames.Add(sObjId);

                                            }
                                            else
                                            {
                                                localLogBranch.Log("E" + _msgCode + "123", "Error creating object [" + sObjId + "].", LogType.Error, null, null);
                                            }
                                            
                                        }
                                    }
                                    catch (Exception)
                                    {
                                        oTrans.Rollback();
                                        throw;
                                    }

                                    if (errorCounter <= 0)
                                    {
                                        oTrans.Commit();

                                        // Stored procedures recompiled - reduces or removes
                                        // need for upgrade script to run before data is
                                        // added to the database
                                        if (sObjType.Equals("3SP", StringComparison.InvariantCultureIgnoreCase))
                                        {
                                            try
                                            {
                                                localLogBranch.Log("I" + _msgCode + "124", "Recompiling [" + sObjId + "]" + sObjType, LogType.Information, null, sObjId);

                                                using (var recompCommand = new SqlCommand())
                                                {
                                                    recompCommand.Connection = oCon;
                                                    recompCommand.CommandTimeout = _executionTimeout;
                                                    recompCommand.CommandText = "EXEC sp_recompile '" + sObjId + "'";
                                                    recompCommand.ExecuteNonQuery();
                                                }
                                            }
                                            catch (Exception ex)
                                            {
                                                localLogBranch.Log("E" + _msgCode + "125", "Error recompiling stored procedure " + sObjId, LogType.Error, sObjId, ex.ToString());
                                            }
                                        }
                                    }
                                    else
                                    {
                                        oTrans.Rollback();
                                    }
                                }

                                if (errorCounter > 0)
                                    break;

                            }
                        }

                        ///  5) If any errors exit function
                        ///     Return False
                        if (errorCounter > 0)
                        {
                            localLogBranch.Log("E" + _msgCode + "013", "Exiting upgrade due to errors.", LogType.Error, null, null);
                            break;
                        }

                        if (stdUpgradeSpNames.Count > 0)
                        {
                            var sCurrentUpdSpName = "";
                            try
                            {
                                using (var exeCmd = new SqlCommand())
                                {
                                    exeCmd.Connection = oCon;
                                    exeCmd.CommandTimeout = _executionTimeout;

                                    foreach (string sUpdSpName in stdUpgradeSpNames)
                                    {
                                        localLogBranch.Log("I" + _msgCode + "014", "Running Upgrade Script: [" + sUpdSpName + "]", LogType.Information, null, sUpdSpName);
                                        sCurrentUpdSpName = sUpdSpName;
                                        exeCmd.CommandText = "EXEC " + sUpdSpName;
                                        exeCmd.ExecuteNonQuery();

                                    }
                                }
                            }
                            catch (Exception ex)
                            {
                                localLogBranch.Log("E"+ _msgCode + "015", "Error running upgrade script: [" + sCurrentUpdSpName + "]", LogType.Error, ex.Message, ex.ToString());
                                errorCounter++;

                                return false;
                            }
                        }
                        // Break one time too many so that we handle this outside the "for loop"
                        if (errorCounter > 0)
                            break;

                        // If no errors we set the database as upgraded (_pbDBCURVER)
                        if (errorCounter == 0)
                        {
                            SetDBVersion(oCon, sVerIdProcessing, oTblDBCURVER, sqlExec);
                            bversionIsUpdated = true;

                            // Here we alert that the objects have been updated to new version
                            // There can still be some files to update in the database
                            if (PfsRaiseObjectsUpgradeEvent != null)
                            {
                                // Invoke the event and check if an error occurred in the eventhandler
                                var eventArgs = new PfsUpgradeEventArgs(thisDatabaseName, sVerIdProcessing, true);
                                PfsRaiseObjectsUpgradeEvent(this, eventArgs);

                                if (eventArgs.ErrorInHandler)
                                {
                                    errorCounter = 1;

                                    if (!String.IsNullOrEmpty(eventArgs.ErrorHandlerMessage))
                                    {
                                        localLogBranch.Log("E" + _msgCode + "015", eventArgs.ErrorHandlerMessage, LogType.Error, null, null);
                                    }
                                }
                            }

                        }

                        // break the (Database update objects) for-loop
                        if (errorCounter != 0)
                            break;
                    }
                }

                // Save the log branch
                _currentLogBranch = logBranch;

                // Check if any parts of the database upgrade has failed
                if (errorCounter <= 0)
                {

                    ///  7) Update data content
                    ///  
                    ///  
                    DataView selectVersionDataView = new DataView(oTblDBCURDEFDTA);
                    try
                    {
                        // Query objTabNo in selectVersionDataView sort criteria
                        selectVersionDataView.Sort = "ObjTabNo";

                        ///  
                        ///  2. Read the _pbDBCURVER.VersionID field to sPfsVerId
                        ///  
                        sPfsVerId = oTblDBCURVER.Rows[0]["VersionID"].ToString();

                        // Count the rows in _pbUPGTBLCONTENTS
                        if (selectVersionDataView.Count > 0)
                        {
                            // 3) Select the next record from _pbUPGTBLCONTENTS
                            logBranch.Log("I" + _msgCode + "020" , "Updating data content.", LogType.Information, null,null);

                            foreach (DataRowView rview in selectVersionDataView)
                            {
                                var row = rview.Row;
                                DataTable oTblSrc = null;

                                // 5) Read the data content of [ID]_pbUPGTBLCONTENTS_[TABLENO].TBL file into SQL Datatable oTblSrc
                                if (row.IsNull("IsDbStdDtaMod"))
                                    row["IsDbStdDtaMod"] = "";
                                if (row.IsNull("IsDbStdDta"))
                                    row["IsDbStdDta"] = "";

                                // Handles multiple packaging options

                                // Currently supported values
                                //      "*REPLACE", read the data content file
                                //      "*BASEUPD", read the data content file
                                //      "*BASEADD", read the data content file
                                //      "*UPDADD",  read the data content file
                                //      "*ADD",     read the data content file
                                //      "*ADDIFEMPTY", read the data content file

                                // Unsupported values may damage your database. 

                                string sPackId = row["ObjPackID"].ToString().ToUpper();
                                
                                if (sPackId == "*REPLACE" || sPackId == "*BASEUPD" || sPackId == "*BASEADD" || sPackId == "*UPDADD" || sPackId == "*ADD" || sPackId == "*ADDIFEMPTY")
                                    oTblSrc = DbHelper.DeserializeToDataSet(pfsFileFolder + "_pbDBCURDTA" + row["ObjTabNo"].ToString() + ".TBL").Tables[0];

                                // 6) Update the the database content content using the PFS content file
                                UpdateDbData(oTblSrc, row, ConnectionString, oCon, sqlExec, sPfsVerId, ref errorCounter);
                            }
                        }
                    }
                    finally
                    {
                        if (selectVersionDataView != null)
                            selectVersionDataView.Dispose();
                        
                    }

                    try {
                        var spNames = "";
                        foreach (string spName in sStoredPfsScriptNames)
                        {
                            if (!string.IsNullOrEmpty(spName))
                            {
                                if (!string.IsNullOrEmpty(spNames))
                                    spNames += ",";
                                spNames += "'" + spName + "'";
                            }
                        }

                        if (!String.IsNullOrEmpty(spNames))
                            RunPostUpgScript(oCon, sqlExec, spNames.Split(','));
                    } catch (Exception ex)
                    {
                        logBranch.Log("E" + _msgCode + "030", "Error running Post Upgrade Script.", LogType.Error, null, ex.ToString());
                        errorCounter = 1;
                    }

                    // Check if the database version has been updated
                    // If not we update it!
                    if (!bversionIsUpdated & bForceVersionUpdate)
                    {
                        SetDBVersion(oCon, sToVerId, oTblDBCURVER, sqlExec);
                        bversionIsUpdated = true;
                    }
                }

                ///  12) Delete all files from PFS folder in AppData\Local\PFS
                var tmppath = new DirectoryInfo(pfsFileFolder);
                tmppath.Delete(true);

                if (errorCounter == 0)
                {
                    // Refresh all views
                    sSQL = "select name from dbo.sysobjects where type in('V') ";
                    sSQL = sSQL + "and not name like 'sys%' and type='V'  order by name";
                    dt = sqlExec.ExecuteStatement(sSQL, 300, CommandBehavior.Default);
                    for (i = 0; i < dt.Rows.Count; i++)
                    {
                        try
                        {
                            sSQL = "EXEC sp_refreshview  '" + dt.Rows[i]["Name"].ToString() + "'";
                            sqlExec.ExecuteNonQuery(sSQL, 300);
                        }
                        catch (Exception)
                        {
                        }
                    }

                }

                if (PfsRaiseDatabaseUpgradedEvent != null)
                {
                    // Invoke the event and check if an error occurred in the eventhandler
                    var eventArgs = new PfsUpgradeEventArgs(thisDatabaseName, sToVerId, (errorCounter == 0));
                    PfsRaiseDatabaseUpgradedEvent(this, eventArgs);

                    if (eventArgs.ErrorInHandler)
                    {
                        errorCounter = 1;
                        if (!String.IsNullOrEmpty(eventArgs.ErrorHandlerMessage))
                        {
                            logBranch.Log("E" + _msgCode + "040" , eventArgs.ErrorHandlerMessage, LogType.Error, null, null);
                        }
                    }
                }

                if (errorCounter != 0)
                {
                    logBranch.Log("E" + _msgCode + "050", "Completed with errors.", LogType.Error, null, null);
                    logBranch.Message = "Completed with errors.";
                    logBranch.SubmitChanges();
                    return false;
                }
                else
                {
                    logBranch.Log("I" + _msgCode + "051", "Completed with success.", LogType.Information, null, null);
                    logBranch.Message = "Completed with success.";
                    logBranch.SubmitChanges();
                    return true;
                }
            }
            catch (PelroVanException)
            {
                throw;
            }
            catch (Exception ex)
            {
                var errMsg = string.Format("Unable to upgrade the database {0} from file {1}", thisDatabaseName, pfsFilePath);
                throw new PelroVanException(NamespaceName, ClassName, "UpgradeDatabaseFromPFS", errMsg, ex.Message, ex);
            }
            finally
            {
                if (oCon != null) oCon.Close();
            }
        }

        /// <summary>
        /// Does a basic cleanup of the file name (removes the relative path in front of the filename, if any)
        /// </summary>
        /// <param name="name">FileName to fix</param>
        /// <returns>Fixed filename</returns>
        private string FixFileName(string name)
        {
            try
            {
                if (String.IsNullOrEmpty(name))
                    return "";

                var p = name.LastIndexOfAny(new[] { '/', '\\', ':' });

                if (p >= 0)
                    return (name.Substring(p + 1));
            }
            catch (Exception)
            {
                throw;
            }

            return name;
        }

        /// <summary>
        /// Escapes single quotes in a value that is placed inside a SQL string literal
        /// </summary>
        /// <param name="value">Value to escape</param>
        /// <returns>Escaped value</returns>
        private static string EscapeSqlString(string value)
        {
            if (value == null)
                return null;

            return value.Replace("'", "''");
        }


        /// <summary>
        /// Updates database version table
        /// </summary>
        /// <param name="con">SQL connection</param>
        /// <param name="verID">ID of the PFS file version used to upgrade the database</param>
        /// <param name="oTblDBCURVER">Version data table</param>
        /// <param name="sqlExec">SqlExecuter</param>
        private void SetDBVersion(SqlConnection con , string verID, DataTable oTblDBCURVER , SqlExecuter sqlExec)
        {
            var sql = "SELECT count(*) FROM _pbDBCURVER";

            int result;
            var sVerDescr = oTblDBCURVER.Rows[0]["VersionDescription"].ToString();

            if (int.TryParse(SqlExecuter.ExecuteScalar(sql, con).ToString(), out result))
                sql = result != 0 ? @"UPDATE _pbDBCURVER SET VersionID = '{0}' , VersionDescription = '{1}', VersionDate = GetDate()" : @"INSERT INTO _pbDBCURVER VALUES ( '{0}', GetDate(), '{1}')";


            foreach (DataRow row in oTblDBCURVER.Rows)
            {
                if (row["VersionID"].ToString() == verID)
                {
                    sVerDescr = row["VersionDescription"].ToString();
                    break;
                }
            }

            sql = String.Format(sql, EscapeSqlString(verID), EscapeSqlString(sVerDescr));
            sqlExec.ExecuteNonQuery(sql, 300);
        }

        /// <summary>
        /// Updates a database object.
        /// </summary>
        /// <param name="oTrans">Transasction</param>
        /// <param name="row">Datarow in _pbDBCURDEF.TBL with a definition that needs update</param>
        /// <param name="oCon">Sql connection</param>
        /// <param name="sqlExec">Sql executer</param>
        /// <param name="toVer">Version that is updated</param>
        /// <param name="iErr">Error counting</param>
        /// <returns></returns>
        private bool UpgradeDbObject(SqlTransaction oTrans, DataRow row, SqlConnection oCon, SqlExecuter sqlExec, string toVer, ref int iErr)
        {
            try
            {
                using (var cmdUpgradeDbObject = new SqlCommand())
                {

                    cmdUpgradeDbObject.Connection = oCon;
                    cmdUpgradeDbObject.Transaction = oTrans;
                    cmdUpgradeDbObject.CommandTimeout = _executionTimeout;
                    try
                    {
                        // Running in the context of the app user so be careful
                        // with Object ID (schema). SQL Server Object Resolution
                        // could cause problems if non existing object_id is
                        // picked
                        var sql = "SELECT COUNT(*) FROM _pbOBJCURVER WHERE ObjID = '{0}' AND ObjVerID = '{1}'";
                        sql = String.Format(sql, row["ObjID"].ToString(), row["ObjVerID"].ToString());
                        if (Convert.ToInt64(sqlExec.ExecuteScalar(sql, 300).ToString()) == 0)
                        {
                            sql = row["ObjSqlUpdate"].ToString();
                            sql += "\r\n";

                            if (string.IsNullOrEmpty(sql))
                                sql = "";

                            // Sql server strips any last empty line when calling
                            // "execute" so we need to correct this by ading an empty
                            // line

                            sql = sql.Replace("\nGO\n", "\n¤\n");
                            sql = sql.Replace("\rGO\r", "\r¤\r");
                            sql = sql.Replace("\r\nGO\r\n", "\r\n¤\r\n");

                            // Sql statements will be wrong if there is
                            // extra row breaks for example in sql command
                            // execution of sp statements
                            var statements = sql.Split('¤');
                            for (var i = 0; i < statements.Length; i++)
                            {
                                if (!string.IsNullOrEmpty(statements[i]))
                                {
                                    cmdUpgradeDbObject.CommandText = statements[i];
                                    cmdUpgradeDbObject.ExecuteNonQuery();
                                }
                            }
                        }

                        // Running in the context of the app user so be careful with
                        // Object ID (schema). SQL Server Object Resolution could
                        // cause problems if non existing object_id is picked
                        sql = "SELECT COUNT(*) FROM _pbOBJCURVER WHERE ObjID = '" + row["ObjID"].ToString() + "'";
                        if (Convert.ToInt64(sqlExec.ExecuteScalar(sql, 300).ToString()) == 0)
                        {
                            if (row["ObjSqlCreate"] != null && !string.IsNullOrEmpty(row["ObjSqlCreate"].ToString()))
                            {
                                sql = "INSERT INTO _pbOBJCURVER VALUES('{0}','{1}','{2}',null)";
                                sql = String.Format(sql, row["ObjID"].ToString(), row["ObjVerID"].ToString(), toVer);
                            }
                            else
                                sql = "";
                        }
                        else
                        {
                            if (row["ObjSqlCreate"] != null && !string.IsNullOrEmpty(row["ObjSqlCreate"].ToString()))
                            {
                                sql = "UPDATE _pbOBJCURVER SET ObjVerID = '{0}', DBVerID = '{1}' WHERE ObjID = '{2}' AND ObjVerID < '{3}'";
                               
                                sql = String.Format(sql, row["ObjVerID"].ToString(), toVer, row["ObjID"].ToString(), toVer);
                            }
                            else
                            {
                                sql = "DELETE _pbOBJCURVER WHERE ObjID = '{0}'";
                                sql = String.Format(sql, row["ObjID"].ToString());
                            }
                        }

                        if (!String.IsNullOrEmpty(sql))
                        {
                            cmdUpgradeDbObject.CommandText = sql;
                            cmdUpgradeDbObject.ExecuteNonQuery();
                        }
                    }
                    catch (Exception ex)
                    {
                        var sMessage = "Error upgrading object: " + row["ObjID"].ToString();
                        _currentLogBranch.Log("E"+ _msgCode + "200" , sMessage, LogType.Error, row["ObjID"].ToString(), ex.ToString());
                       
                        iErr += 1;

                        return false;
                    }
                }

                return true;
            }
            catch (Exception)
            {
                throw;
            }
        }

        /// <summary>
        /// Create a database object
        /// </summary>
        /// <param name="oTrans">Transasction</param>
        /// <param name="row">Datarow in _pbDBCURDEF.TBL with a definition that needs update</param>
        /// <param name="oCon">Sql connection</param>
        /// <param name="sqlExec">Sql executer</param>
        /// <param name="pfsVer">Version that is updated</param>
        /// <param name="iErr">Error counting</param>
        /// <returns></returns>
        private bool CreateDbObject(SqlTransaction oTrans, DataRow row, SqlConnection oCon, SqlExecuter sqlExec, string pfsVer, ref int iErr)
        {
            var commandExecuting = "";
            try
            {
                var sql = row["ObjSqlCreate"].ToString();

                sql += "\r\n";

                // Sql server strips any last empty line when calling "execute" so
                // we need to correct this by ading an empty line
                sql = sql.Replace("\nGO\n", "\n¤\n");
                sql = sql.Replace("\rGO\r", "\r¤\r");
                sql = sql.Replace("\r\nGO\r\n", "\r\n¤\r\n");

                ///Take the list of the actual sql that will be executed
                if (String.IsNullOrEmpty(sql))
                    sql = "";

                using (var cmdCreateDbObj = new SqlCommand())
                {
                    cmdCreateDbObj.Connection = oCon;
                    cmdCreateDbObj.Transaction = oTrans;
                    cmdCreateDbObj.CommandTimeout = _executionTimeout;
                    try
                    {
                        foreach (var s in sql.Split('¤'))
                        {
                            if (!String.IsNullOrEmpty(s))
                            {
                                commandExecuting = s;
                                cmdCreateDbObj.CommandText = s;
                                cmdCreateDbObj.ExecuteNonQuery();
                            }
                        }

                        commandExecuting = null;
                        
                        sql = "SELECT * FROM _pbOBJCURVER WHERE ObjID = '" + row["ObjID"].ToString() + "'";

                        // We don't want to register _pbOBJCURVER in _pbOBJCURVER
                        // because the first entry then is wrongly registered as
                        // 99.999 during first initial update

                        // This should be done AFTER execute of the non-registerd
                        // object
                        if (row["ObjID"].ToString().ToUpper() != "_pbOBJCURVER".ToUpper())
                        {
                            // Check if the sqlObjCreate has any data in it else
                            // update objcurver
                            if (row["ObjSqlCreate"] != null && !string.IsNullOrEmpty(row["ObjSqlCreate"].ToString()))
                            {
                                sql = "SELECT COUNT(*) FROM _pbOBJCURVER WHERE ObjID = '" + row["ObjID"].ToString() + "'";
                                if (Convert.ToInt64(sqlExec.ExecuteScalar(sql, 300).ToString()) == 0)
                                {
                                    sql = "INSERT INTO _pbOBJCURVER VALUES('{0}','{1}','{2}',null)";
                                    sql = String.Format(sql, row["ObjID"].ToString(), row["ObjVerID"].ToString(), pfsVer);
                                }
                                else
                                {
                                    sql = "UPDATE _pbOBJCURVER SET ObjVerID = '{0}', DBVerID = '{1}' WHERE ObjID = '{2}' AND ObjVerID < '{3}'";
                                    sql = String.Format(sql, row["ObjVerID"].ToString(), pfsVer, row["ObjID"].ToString(), pfsVer);
                                }
                            }
                            else
                            {
                                sql = "DELETE _pbOBJCURVER WHERE ObjID = '{0}'";
                                sql = String.Format(sql, row["ObjID"].ToString());
                            }
                        }
                        else
                        {
                            sql = "INSERT INTO _pbOBJCURVER VALUES('{0}','{1}','{2}',null)";
                            sql = String.Format(sql, row["ObjID"].ToString(), row["ObjVerID"].ToString(), pfsVer);
                        }

                        if (!string.IsNullOrEmpty(sql))
                        {
                            commandExecuting = sql;
                            cmdCreateDbObj.CommandText = sql;
                            cmdCreateDbObj.ExecuteNonQuery();
                        }
                    }
                    catch (Exception ex)
                    {
                        var sMessage = "Error upgrading object: " + row["ObjID"].ToString();
                        _currentLogBranch.Log("E"+ _msgCode + "201" , sMessage, LogType.Error, row["ObjID"].ToString() + Environment.NewLine + ex.ToString(), commandExecuting);
                        iErr += 1;
                        return false;
                    }
                }
                return true;
            }
            catch (Exception)
            {
                throw;
            }
        }

        /// <summary>
        /// Updates database data content
        /// </summary>
        /// <param name="oTblSrc">Datatable with source data</param>
        /// <param name="rowCurDefDta">Datarow from _pbDBCURDEFDTA.TBL</param>
        /// <param name="fullConnectionString">Sql connection string</param>
        /// <param name="oCon">Sql connection</param>
        /// <param name="sqlExec">Sql executer</param>
        /// <param name="pfsVer">ID of the PFS version used to update database</param>
        /// <param name="iErr">Error counting</param>
        /// <returns></returns>
        private bool UpdateDbData(DataTable oTblSrc, DataRow rowCurDefDta, string fullConnectionString, SqlConnection oCon, SqlExecuter sqlExec, string pfsVer, ref int iErr)
        {
            var debugMsg = "";
            try
            {
                var sTabId = rowCurDefDta["ObjID"].ToString();
                string sql;
                SqlTransaction oTran = null;

                ///  
                ///  2. read the first column for 
                ///  
                var sAddTableFields = "";
                if (oTblSrc != null)
                {
                    // Construct sqlstatement with the right columns
                    foreach (DataColumn col in oTblSrc.Columns)
                    {
                        if (sAddTableFields.Length > 0)
                            sAddTableFields += ", ";
                        sAddTableFields += "[" + col.ColumnName + "]";
                    }
                }
                else
                    sAddTableFields = "*";

                try
                {
                    if (rowCurDefDta["ObjPackID"].ToString().ToUpper() == "*REPLACE")
                    {
                        ///  **************************************** START *********************************
                        debugMsg = "*REPLACE";
                        ///  
                        ///  2.8    The data content will replace the existing data content Only data that belongs  to the the Pelrovan base will be deleted
                        ///         Pelrovan base items will be identified on the following rule (or manually registrered items):
                        ///  
                        ///         NOT ( pbDbCurDefDta.IsDbStdDtaMod ) AND pbDbCurDefDta.IsDbStdDta    
                        ///  
                        ///         Where the filtering criteria will be extended and registered manually below for those
                        ///         tables that has filtering columns that are not covered by generic sql)
                        if (oTblSrc.Rows.Count > 0)
                        {
                            var filter = "";
                            if (!String.IsNullOrEmpty(rowCurDefDta["IsDbStdDtaMod"].ToString()))
                            {
                                filter += " AND (NOT " + rowCurDefDta["IsDbStdDtaMod"];
                                if (!String.IsNullOrEmpty(rowCurDefDta["IsDbStdDta"].ToString()))
                                    filter += " AND " + rowCurDefDta["IsDbStdDta"];
                                filter += ")";
                            }

                            ///  get rid of data first - use transaction in case data deletion fails
                            oTran = oCon.BeginTransaction();
                            SqlDataAdapter oBase_Da = null;

                            ///  * Delete rows with primary key that already exists in table to be update in Db
                            sql = "SELECT * FROM " + sTabId + " WHERE 1=2";

                            DataTable oBase_Tbl = GetDataTableWithSchema(ref oCon, ref oBase_Da, sql, 300, oTran);

                            // Connection string is used to create a new connection as
                            // we don't want to reuse the connection in use for current
                            // transaction
                            // Puting the sqlExecuter in using statement also ensures
                            // that sqlConnection and Command is Disposed and not locked
                            using (var sqlExecuter = new SqlExecuter(fullConnectionString))
                            {
                                for (var i = oTblSrc.Rows.Count - 1; i >= 0; i += -1)
                                {
                                    ///  check if this table fill need to use filter in delete				
                                    var row = oTblSrc.Rows[i];
                                    var searchCriteria = "";
                                    foreach (DataColumn col in oBase_Tbl.PrimaryKey)
                                    {
                                        if (!String.IsNullOrEmpty(searchCriteria)) searchCriteria += " AND ";

                                        searchCriteria += col.ColumnName + "=";
                                        if (col.DataType.Name.StartsWith("int", StringComparison.InvariantCultureIgnoreCase))
                                            searchCriteria +=  row[col.ColumnName].ToString();
                                        else
                                            searchCriteria += "'" + EscapeSqlString(row[col.ColumnName].ToString()) + "'";
                                    }

                                    sql = "SELECT *  FROM " + sTabId + " WHERE " + searchCriteria;
                                    using (var oSqlTmpTbl = sqlExecuter.ExecuteStatement(sql, CommandBehavior.Default))
                                    {
                                        if (oSqlTmpTbl.Rows.Count > 0)
                                        {
                                            sql = "DELETE FROM " + sTabId + " WHERE " + searchCriteria + filter;
                                            using (var deleteCommand = new SqlCommand(sql, oCon))
                                            {
                                                deleteCommand.Transaction = oTran;
                                                // a row the client changed stays, so the package's row for its key is not loaded
                                                if (deleteCommand.ExecuteNonQuery() == 0)
                                                    oTblSrc.Rows.RemoveAt(i);
                                            }
                                        }
                                    }
                                }
                            }

                            ///  * Insert rows into db to which they were just been prevously been deleted.
                            ///  
                            sql = "SELECT " + sAddTableFields + " FROM " + sTabId + " WHERE 1=2";

                            oBase_Da = null;
                            oBase_Tbl = GetDataTableWithSchema(ref oCon, ref oBase_Da, sql, 300, oTran);
                            foreach (DataRow row in oTblSrc.Rows)
                                oBase_Tbl.LoadDataRow(row.ItemArray, false);
                            oBase_Da.Update(oBase_Tbl);
                            oBase_Tbl.AcceptChanges();
                            oTran.Commit();
                        }
                        else
                            return true;
                        
                        ///  **************************************** END **********************************
                        ///  
                    }
                    else if (rowCurDefDta["ObjPackID"].ToString().ToUpper() == "*BASEUPD")
                    {
                        ///  *****************************START**************************
                        ///  
                        /// 
                        debugMsg = "*BASEUPD";

                        ///  2.2    Pelrovan base data separately from data added by client This will be done by filtering and check that the filtering criteria has been set manually which means that the text value in pbDbCurDefDta.IsDbStdDta has been set (Not empty)
                        ///  
                       
                        ///  2.1.1  delete all data in the existing tables that belongs to the Pelrovan base
                        ///         WARNING  : When the filter on pbDbCurDefDta.IsDbStdDta is empty the table is cleared and the 
                        ///                    data transported with filter on the table will be transported
                        oTran = oCon.BeginTransaction();

                        ///  in case the deletion fails
                        sql = "DELETE FROM " + sTabId;

                        // Only take data that was created by standard DB
                        if (!String.IsNullOrEmpty(rowCurDefDta["IsDbStdDtaMod"].ToString()))
                        {
                            // We don't wan't to delete the rows modified by the client ( check based on the filter)
                            sql = sql + " WHERE NOT " + rowCurDefDta["IsDbStdDtaMod"];
                            if (!String.IsNullOrEmpty(rowCurDefDta["IsDbStdDta"].ToString()))
                                sql = sql + " AND " + rowCurDefDta["IsDbStdDta"];

                        }
                        else if (!String.IsNullOrEmpty(rowCurDefDta["IsDbStdDta"].ToString()))
                            sql = sql + " WHERE " + rowCurDefDta["IsDbStdDta"];

                        using (var deleteCommand = new SqlCommand(sql, oCon))
                        {
                            deleteCommand.Transaction = oTran;
                            deleteCommand.ExecuteNonQuery();

                            /// * Insert rows into db to which they were just been deleted.
                            sql = "SELECT " + sAddTableFields + " FROM " + sTabId;
                            if (!String.IsNullOrEmpty(rowCurDefDta["IsDbStdDta"].ToString()))
                                sql = sql + " WHERE " + rowCurDefDta["IsDbStdDta"];

                            SqlDataAdapter oBase_Da = null;
                            DataTable oBase_Tbl = GetDataTableWithSchema(ref oCon, ref oBase_Da, sql, 300, oTran);

                            foreach (DataRow row in oTblSrc.Rows)
                            {
                                var sRowKeys = "";

                                foreach (DataColumn col in oBase_Tbl.PrimaryKey)
                                {
                                    if (String.IsNullOrEmpty(sRowKeys))
                                        sRowKeys = col.ColumnName + "= ";
                                    else
                                        sRowKeys = sRowKeys + " AND " + col.ColumnName + "= ";

                                    if (col.DataType.Name.StartsWith("int", StringComparison.InvariantCultureIgnoreCase))
                                        sRowKeys += row[col.ColumnName].ToString();
                                    else
                                        sRowKeys = sRowKeys + "'" + row[col.ColumnName].ToString() + "'";
                                }

                                if (String.IsNullOrEmpty(sRowKeys))
                                {
                                    // If we can't query the data table to be updated by using the supplied search criteria all rows will be loaded
                                    oBase_Tbl.LoadDataRow(row.ItemArray, false);
                                }
                                else
                                {
                                    if (oBase_Tbl.Select(sRowKeys).Length == 0)
                                        // Only rows that are not already in the table are loaded
                                        oBase_Tbl.LoadDataRow(row.ItemArray, false);
                                }
                            }
                            oBase_Da.Update(oBase_Tbl);
                            oBase_Tbl.AcceptChanges();
                            oTran.Commit();
                        }
                    }
                    else if (rowCurDefDta["ObjPackID"].ToString().ToUpper() == "*BASEADD")
                    {
                        ///  ************************START************************
                        ///  
                        /// 
                        ///   Pelrovan base transports every row that is not already 
                        ///   registered in the database.
                        debugMsg = "*BASEADD";

                        DataTable tblCurDef = null;
                        var bSourceOK = false;
                        sql = "SELECT " + sAddTableFields + " FROM " + sTabId;

                        if (!String.IsNullOrEmpty(rowCurDefDta["IsDbStdDta"].ToString()))
                        {
                            // Get IDs from db
                            var vsql = sql;
                            vsql += " WHERE NOT(" + rowCurDefDta["IsDbStdDta"] + ")";
                            SqlDataAdapter vDA = null;
                            SqlTransaction vTrans = null;
                            tblCurDef = GetDataTable(ref oCon, ref vDA, vsql, 300, ref vTrans);
                            if (tblCurDef.Rows.Count > 0) // Only if data
                                bSourceOK = true;
                            sql = sql + " WHERE " + rowCurDefDta["IsDbStdDta"];
                        }

                        oTran = oCon.BeginTransaction();
                        SqlDataAdapter oBase_Da = null;
                        var oBase_Tbl = GetDataTableWithSchema(ref oCon, ref oBase_Da, sql, 300, oTran);

                        var sWhere = "";
                        var iKeyColNo = 0;
                        // For updating, we will assume that all primary keys are set in the search
                        if (bSourceOK)
                        {
                            foreach (DataColumn keyColumn in oBase_Tbl.PrimaryKey)
                            {
                                if (String.IsNullOrEmpty(sWhere))
                                    sWhere = keyColumn.ColumnName + "= '{" + iKeyColNo + "}'";
                                else
                                    sWhere = sWhere + " AND " + keyColumn.ColumnName + "= '{" + iKeyColNo + "}'";
                                iKeyColNo++;
                            }
                        }

                        foreach (DataRow row in oTblSrc.Rows)
                        {
                            var bPfsOK = true;
                            if (bSourceOK)
                            {
                                //// compare all keys
                                var sRowkeys = "";
                                foreach (DataColumn col in oBase_Tbl.PrimaryKey)
                                {
                                    if (String.IsNullOrEmpty(sRowkeys))
                                        sRowkeys = row[col.ColumnName].ToString();
                                    else
                                        sRowkeys = sRowkeys + "¤" + row[col.ColumnName];
                                }
                                bPfsOK = tblCurDef.Select(String.Format(sWhere, sRowkeys.Split('¤'))).Length == 0;
                            }

                            if (bPfsOK) oBase_Tbl.LoadDataRow(row.ItemArray, LoadOption.Upsert);
                        }
                        oBase_Da.Update(oBase_Tbl);
                        oBase_Tbl.AcceptChanges();
                        oTran.Commit();
                    }
                    else if (rowCurDefDta["ObjPackID"].ToString().ToUpper() == "*UPDADD")
                    {
                        ///  **********************START********************
                        ///  
                        ///  
                        debugMsg = "*UPDADD";

                        ///  2.4    Pelrovan base data and data added by client INSERT AND UPDATES data content database table WITHOUT REMOVING OLD DATA
                        ///  This is most common in the standard database update script where the Pelrovan base updates and inserts
                        ///  data to an already existing table (existing informationproducts) using the following rule:
                        ///         Select the element where:                                       *UpdAdd
                        ///         1.  IsBdStdDtaMod is false          and                      Update
                        ///         2.  IsBdStdDta is true                                          
                        ///  
                        ///  After that the data will be updated with informationproducts present in the portalupgrade table and 
                        ///  with the following logic:
                        ///         If an informationproduct in the portalupgradetable already exist in the db table an update will be made.
                        ///         Else, the informationproduct will be added to the table.

                        if (!String.IsNullOrEmpty(rowCurDefDta["IsDbStdDta"].ToString()) & !String.IsNullOrEmpty(rowCurDefDta["IsDbStdDtaMod"].ToString()))
                        {
                            using (var vTrans = oCon.BeginTransaction())
                            {
                                try
                                {
                                    sql = "SELECT * FROM " + sTabId + " WHERE NOT " + rowCurDefDta["IsDbStdDtaMod"] + " AND " + rowCurDefDta["IsDbStdDta"];
                                    SqlDataAdapter vBase_Da = null;
                                    {
                                        var vBase_Tbl = GetDataTableWithSchema(ref oCon, ref vBase_Da, sql, 300, vTrans);
                                        var bDataUpdated = false;

                                        for (var i = oTblSrc.Rows.Count - 1; i >= 0; i--)
                                        {
                                            var pfsRow = oTblSrc.Rows[i];
                                            var RowRemoved = false;

                                            var searchCriteria = "";
                                            foreach (DataColumn col in vBase_Tbl.PrimaryKey)
                                            {
                                                if (!String.IsNullOrEmpty(searchCriteria)) searchCriteria += " AND ";
                                                if (!pfsRow.IsNull(col.ColumnName))
                                                {
                                                    var sType = col.DataType.Name;
                                                    if (sType == "String")
                                                        searchCriteria += col.ColumnName + "= '" + pfsRow[col.ColumnName] + "'";
                                                    else
                                                        searchCriteria += col.ColumnName + "= '" + pfsRow[col.ColumnName] + "'";
                                                }
                                                else
                                                {
                                                    searchCriteria += col.ColumnName + "=null";
                                                }
                                            }

                                            debugMsg = searchCriteria;

                                            if (!String.IsNullOrEmpty(searchCriteria))
                                            {
                                                // Update data
                                                foreach (var dbRow in vBase_Tbl.Select(searchCriteria))
                                                {
                                                    RowRemoved = true;
                                                    foreach (DataColumn col in vBase_Tbl.Columns)
                                                    {
                                                        // Don't update primary keys
                                                        if (IsColumnInArray(col, vBase_Tbl.PrimaryKey) == false)
                                                        {
                                                            // Update properties like LngText, AttrFormat etc
                                                            if (CheckAndUpdateColumnIfValueDiffers(col, dbRow, pfsRow))
                                                            {
                                                                dbRow[col.ColumnName] = pfsRow[col.ColumnName];
                                                                bDataUpdated = true;
                                                            }
                                                        }
                                                    }
                                                }
                                            }

                                            if (RowRemoved == true) oTblSrc.Rows.RemoveAt(i);
                                        }

                                        if (bDataUpdated == true)
                                        {
                                            debugMsg = "*UPDADD.update";
                                            foreach (DataRow vRow in vBase_Tbl.Rows)
                                            {
                                                if (!vRow.IsNull(0))
                                                    debugMsg = debugMsg + "|" + vRow[0].ToString();
                                            }
                                            vBase_Da.Update(vBase_Tbl);
                                            vBase_Tbl.AcceptChanges();
                                            vTrans.Commit();
                                        }
                                        else
                                        {
                                            vTrans.Rollback();
                                        }
                                    }
                                }
                                finally
                                {
                                    if (vTrans != null)
                                        vTrans.Dispose();
                                }
                            }
                        }

                        if (oTblSrc.Rows.Count > 0)
                        {
                            // Add data that is not in database
                            debugMsg = "*UPDADD/Add";
                            using (var newTrans = oCon.BeginTransaction())
                            {
                                try
                                {
                                    sql = "SELECT " + sAddTableFields + " FROM " + sTabId;
                                    SqlDataAdapter oBase_Da = null;
                                    var oBase_Tbl = GetDataTableWithSchema(ref oCon, ref oBase_Da, sql, 300, newTrans);

                                    var bDataWasAdded = false;

                                    foreach (DataRow row in oTblSrc.Rows)
                                    {
                                        var searchCriteria = "";
                                        ///  Check if primary keys exist already to each entry     
                                        foreach (DataColumn col in oBase_Tbl.PrimaryKey)
                                        {
                                            if (!String.IsNullOrEmpty(searchCriteria)) searchCriteria += " and ";
                                            searchCriteria = searchCriteria + col.ColumnName + "='" + row[col.ColumnName] + "'";
                                        }

                                        if (oBase_Tbl.Select(searchCriteria).Length == 0)
                                        {
                                            oBase_Tbl.LoadDataRow(row.ItemArray, LoadOption.Upsert);
                                            bDataWasAdded = true;
                                        }
                                    }

                                    if (bDataWasAdded)
                                    {
                                        debugMsg = "*UPDADD.Add";
                                        foreach (DataRow baseRow in oBase_Tbl.Rows)
                                        {
                                            if (!baseRow.IsNull(0))
                                                debugMsg = debugMsg + "|" + baseRow[0].ToString();
                                        }
                                        oBase_Da.Update(oBase_Tbl);
                                        oBase_Tbl.AcceptChanges();
                                        newTrans.Commit();
                                    }
                                    else
                                    {
                                        newTrans.Rollback();
                                    }
                                }
                                finally
                                {
                                    if (newTrans != null)
                                        newTrans.Dispose();
                                }
                            }
                        }
                        /////  **********************END********************
                        /////  
                    }
                    else if (rowCurDefDta["ObjPackID"].ToString().ToUpper() == "*ADDIFEMPTY")
                    {
                        debugMsg = "*ADDIFEMPTY";
                        ///   Return if there is any data in existing table
                        sql = "SELECT  COUNT(*) FROM " + sTabId;
                        using (var countCommand = new SqlCommand(sql, oCon) )
                        {
                            var o = countCommand.ExecuteScalar();
                            if (o != null)
                            {
                                try
                                {
                                    int chk = 0;
                                    if (int.TryParse(o.ToString(), out chk))
                                    {
                                        if (chk > 0) return true;       // returning because we found data in the table
                                    }
                                }
                                catch (Exception)
                                {
                                }
                            }
                        }
                            
                        using (var vTrans = oCon.BeginTransaction())
                        {
                            try
                            {
                                // Go and insert the missing pfs file
                                sql = "SELECT  * FROM " + sTabId + " WHERE 1=2";
                                SqlDataAdapter vBase_Da = null;
                                using (var vBase_Tbl = GetDataTableWithSchema(ref oCon, ref vBase_Da, sql, 300, vTrans))
                                {
                                    foreach (DataRow pfsRow in oTblSrc.Rows)
                                    {
                                        vBase_Tbl.LoadDataRow(pfsRow.ItemArray, LoadOption.Upsert);
                                    }
                                    vBase_Da.Update(vBase_Tbl);
                                    vBase_Tbl.AcceptChanges();
                                    vTrans.Commit();
                                }
                            }
                            finally
                            {
                                if (vTrans != null)
                                    vTrans.Dispose();
                            }
                        }
                    }
                    else if (rowCurDefDta["ObjPackID"].ToString().ToUpper() == "*ADD")
                    {
                        ///  *********************START***********************
                        ///  
                        ///  2.1    Pelrovan base data and data added by client INSERT DATA CONTENT WITHOUT REMOVING OLD DATA.
                        ///         Transports every row that is not already 
                        ///         registered in the database
                        debugMsg = "*ADD/remove pfs";
                        ///  
                        /// 
                        sql = "SELECT * FROM " + sTabId;
                        SqlDataAdapter vBase_Da = null;
                        var vBase_Tbl = GetDataTableWithSchema(ref oCon, ref vBase_Da, sql, 300, oTran);

                        /// iterate oTblSrc backwards 
                        for (var i = oTblSrc.Rows.Count - 1; i >= 0; i--)
                        {
                            var pfsRow = oTblSrc.Rows[i];
                            var rowAlreadyExists = false;

                            var searchCriteria = "";
                            ///  Check if primary keys exist already to each entry     
                            foreach (DataColumn col in vBase_Tbl.PrimaryKey)
                            {
                                if (!String.IsNullOrEmpty(searchCriteria)) searchCriteria += " AND ";
                                if (!pfsRow.IsNull(col.ColumnName))
                                {
                                    var sType = col.DataType.Name;
                                    if (sType == "String")
                                        searchCriteria += col.ColumnName + "= '" + pfsRow[col.ColumnName] + "'";
                                    else
                                        searchCriteria += col.ColumnName + "= '" + pfsRow[col.ColumnName] + "'";
                                }
                                else
                                {
                                    searchCriteria += col.ColumnName + "=null";
                                }
                            }

                            debugMsg = searchCriteria;

                            if (!String.IsNullOrEmpty(searchCriteria))
                            {
                                ///  
                                ///  -> If row is not in database - add it
                                ///  

                                // For each row already found, we remove the row from tmp datatable
                                foreach (DataRow existingRow in vBase_Tbl.Select(searchCriteria))
                                    rowAlreadyExists = true;
                            }

                            if (rowAlreadyExists == true) oTblSrc.Rows.RemoveAt(i);
                        }

                        if (oTblSrc.Rows.Count > 0)
                        {
                            debugMsg = "*ADD/add from pfs";
                            using (var newTrans = oCon.BeginTransaction())
                            {
                                try
                                {
                                    ///         -> If Row does not exist the insert it into the database
                                    ///  
                                    sql = "SELECT " + sAddTableFields + " FROM " + sTabId;
                                    SqlDataAdapter oBase_Da = null;
                                    var oBase_Tbl = GetDataTableWithSchema(ref oCon, ref oBase_Da, sql, 300, newTrans);

                                    var bDataWasAdded = false;

                                    foreach (DataRow row in oTblSrc.Rows)
                                    {
                                        var searchCriteria = "";
                                        ///  Check if primary keys exist already to each entry     
                                        foreach (DataColumn col in oBase_Tbl.PrimaryKey)
                                        {
                                            if (!String.IsNullOrEmpty(searchCriteria)) searchCriteria += " and ";
                                            searchCriteria = searchCriteria + col.ColumnName + "='" + row[col.ColumnName] + "'";
                                        }

                                        if (oBase_Tbl.Select(searchCriteria).Length == 0)
                                        {
                                            oBase_Tbl.LoadDataRow(row.ItemArray, LoadOption.Upsert);
                                            bDataWasAdded = true;
                                        }
                                    }

                                    if (bDataWasAdded)
                                    {
                                        debugMsg = "*ADD.Add";
                                        foreach (DataRow baseRow in oBase_Tbl.Rows)
                                        {
                                            if (!baseRow.IsNull(0))
                                                debugMsg = debugMsg + "|" + baseRow[0].ToString();
                                        }
                                        oBase_Da.Update(oBase_Tbl);
                                        oBase_Tbl.AcceptChanges();
                                        newTrans.Commit();
                                    }
                                    else
                                    {
                                        newTrans.Rollback();
                                    }
                                }
                                finally
                                {
                                    if (newTrans != null)
                                        newTrans.Dispose();
                                }
                            }
                        }
                        /////  ***********************END**************************
                    }
                }
                catch (Exception ex)
                {
                    var sMessage = "Error updating data in table: " + rowCurDefDta["ObjID"].ToString();
                    _currentLogBranch.Log("E" + _msgCode + "202",  sMessage, LogType.Error, rowCurDefDta["ObjID"].ToString(), ex.ToString());
                    iErr += 1;
                    if (oTran != null)
                        oTran.Rollback();
                    return false;
                }

                if (sTabId.Equals("pbNameDefinitions", StringComparison.OrdinalIgnoreCase))
                {
                    try
                    {
                        DataRow[] arrDataRows = oTblSrc.Select("CategoryID = 67");
                        if (arrDataRows != null && arrDataRows.Length != 0)
                        {
                            var sIds = "";
                            foreach (DataRow pfsRow in arrDataRows)
                            {
                                var sId = pfsRow["NameDefinitionID"].ToString();
                                if (!String.IsNullOrEmpty(sId))
                                {
                                    if (!String.IsNullOrEmpty(sIds)) sIds += ",";
                                    sIds += String.Format("'{0}'", EscapeSqlString(sId));
                                }
                            }
                            sql = String.Format("SELECT * FROM {0} WHERE NameDefinitionID in ({1})", sTabId, sIds);
                            using (var nameTrans = oCon.BeginTransaction())
                            {
                                SqlDataAdapter oBase_Da = null;
                                var oBase_Tbl = GetDataTableWithSchema(ref oCon, ref oBase_Da, sql, 300, nameTrans);
                                foreach (DataRow dbRow in oBase_Tbl.Rows)
                                {
                                    foreach (DataRow pfsRow in arrDataRows)
                                    {
                                        if (dbRow.Field<string>("NameDefinitionID").Equals(pfsRow.Field<string>("NameDefinitionID"), StringComparison.OrdinalIgnoreCase))
                                        {
                                            foreach (DataColumn col in oBase_Tbl.Columns)
                                            {
                                                if (oTblSrc.Columns.Contains(col.ColumnName))
                                                {
                                                    dbRow[col.ColumnName] = pfsRow[col.ColumnName];
                                                }
                                            }
                                            if (dbRow.RowState != DataRowState.Unchanged) break; //  we have updated with pfs values
                                            dbRow.SetModified(); // here we have to set the updated status to pfs for data to be updated
                                            break; // data updated.. break foreach.. 
                                        }
                                    }
                                }
                                oBase_Da.Update(oBase_Tbl);
                                oBase_Tbl.AcceptChanges();
                                nameTrans.Commit();
                            }
                        }
                    }
                    catch (Exception ex2)
                    {
                        _currentLogBranch.Log("E" + _msgCode + "203", "Error overriding reserved items in pbNameDefinitions..", LogType.Error, rowCurDefDta["ObjID"].ToString(), ex2.ToString());
                    }
                }
                return true;
            }
            catch(Exception)
            {
  
                throw;
            }

        }

        /// <summary>
        /// Checks if a column is in given array of columns
        /// </summary>
        /// <param name="col">Datacolumn object</param>
        /// <param name="cols">Array of columns</param>
        /// <returns>True if array contains data column object</returns>
        private bool IsColumnInArray(DataColumn col, DataColumn[] cols)
        {
            if (cols == null) return false;
            if (col == null) return false;

            foreach(var c in cols)
            {
                if (c.ColumnName.Equals(col.ColumnName))
                    return true;
            }
            return false;
        }

        /// <summary>
        /// Test if the supplied column and dataset has the same value
        /// </summary>
        /// <param name="col">Column with the data</param>
        /// <param name="rwDb">Database row</param>
        /// <param name="rwPFS">PFS row</param>
        /// <returns>True if value is different</returns>
        private bool CheckAndUpdateColumnIfValueDiffers(DataColumn col, DataRow rwDb, DataRow rwPFS)
        {
            try
            {
                if (rwDb.IsNull(col.ColumnName) & rwPFS.IsNull(col.ColumnName)) return false;

                if (rwDb.IsNull(col.ColumnName)) return true;
                if (rwPFS.IsNull(col.ColumnName)) return true;

                if (rwDb[col.ColumnName].ToString() == rwPFS[col.ColumnName].ToString()) return false; else return true;

            }
            catch (Exception)
            {
                throw;
            }
        }

        /// <summary>
        /// Runs stored procedures starting with "_pbPostDataUpg". These stored
        /// procedures will recreate some index and do other stuff. 
        /// </summary>
        /// <param name="oCon">Sql connection</param>
        /// <param name="sqlExec">Sql Executer</param>
        /// <returns>True if procedures executed without errors</returns>
        private bool RunPostUpgScript(SqlConnection oCon, SqlExecuter sqlExec)
        {
            var debugMsg = "";
            try
            {
                debugMsg = "SELECT 'EXEC ' + ROUTINE_SCHEMA + '.' + ROUTINE_NAME AS CMD FROM INFORMATION_SCHEMA.ROUTINES WHERE (ROUTINE_NAME LIKE '_pbPostDataUPG%')";
                using (var spList = sqlExec.ExecuteStatement(debugMsg, CommandBehavior.Default)) 
                {
                    if (spList == null)
                        return false;

                    if (spList.Rows.Count <= 0)
                        return false;

                    _currentLogBranch.Log("I"+ _msgCode + "210" , "Running Post Upgrade Scripts.", LogType.Information, null, null);
                    
                    using (var sqlComm = new SqlCommand())
                    {
                        sqlComm.Connection = oCon;
                        sqlComm.CommandTimeout = _executionTimeout;

                        foreach (DataRow row in spList.Rows)
                        {
                            if (!row.IsNull(0))
                            {
                                debugMsg = row[0].ToString();
                                if (!debugMsg.Contains("52006_DSConnection"))
                                {
                                    sqlComm.CommandText = debugMsg;
                                    sqlComm.ExecuteNonQuery();
                                }
                            }
                        }

                    }
                }
                return true;
            }
            catch (PelroVanException)
            {
                throw;
            }
            catch (Exception ex)
            {
                var sMessage = string.Format("Unable to run Post Data Update Script {0}", debugMsg);
                throw new PelroVanException(NamespaceName, ClassName, "RunPostUpgScript", sMessage, ex.Message, ex);
            }

        }


        private bool RunPostUpgScript(SqlConnection oCon, SqlExecuter sqlExec, string [] names)
        {
            var debugMsg = "";
            try
            {
                if (names == null)
                    return true;

                var spNames = "";
                foreach (string spName in names)
                {
                    if (!string.IsNullOrEmpty(spName))
                    {
                        if (!string.IsNullOrEmpty(spNames))
                            spNames += ",";
                        spNames += spName;
                    }
                }

                if (string.IsNullOrEmpty(spNames))
                    return true;

                debugMsg = "SELECT 'EXEC ' + ROUTINE_SCHEMA + '.' + ROUTINE_NAME AS CMD FROM INFORMATION_SCHEMA.ROUTINES WHERE (ROUTINE_NAME in (" + spNames + "))";
                using (var spList = sqlExec.ExecuteStatement(debugMsg, CommandBehavior.Default))
                {
                    if (spList == null)
                        return false;

                    if (spList.Rows.Count <= 0)
                        return false;

                    _currentLogBranch.Log("I" + _msgCode + "211", "Running Post Upgrade Scripts.", LogType.Information, null, null);

                    using (var sqlComm = new SqlCommand())
                    {
                        sqlComm.Connection = oCon;
                        sqlComm.CommandTimeout = _executionTimeout;

                        foreach (DataRow row in spList.Rows)
                        {
                            if (!row.IsNull(0))
                            {
                                debugMsg = row[0].ToString();
                                if (!debugMsg.Contains("52006_DSConnection"))
                                {
                                    sqlComm.CommandText = debugMsg;
                                    sqlComm.ExecuteNonQuery();
                                }
                            }
                        }

                    }
                }
                return true;
            }
            catch (PelroVanException)
            {
                throw;
            }
            catch (Exception ex)
            {
                var sMessage = string.Format("Unable to run Post Data Update Script {0}", debugMsg);
                throw new PelroVanException(NamespaceName, ClassName, "RunPostUpgScript", sMessage, ex.Message, ex);
            }

        }

        /// <summary>
        /// Returns false if the database cannot be upgraded because it already
        /// holds a newer version than the one used to upgrade.
        /// </summary>
        /// <param name="oCon">Sql connection</param>
        /// <param name="sUpgradeToVer">Version used to upgrade</param>
        /// <returns>True if OK to upgrade</returns>
        private bool CanBeUpgraded(ref SqlConnection oCon, string sUpgradeToVer)
        {
            try
            {
                var sql = "";
                try
                {
                    sql = SqlExecuter.ExecuteScalar(@"Select VersionID from _pbDBCURVER", oCon) as string;
                    if (string.IsNullOrEmpty(sql))
                        sql = "Invalid";
                }
                catch (Exception)
                {
                    sql = "Invalid";
                }

                if (sql == "Invalid")
                {
                    return true;
                }

                if (Convert.ToInt64(sql.Replace(".", "")) > Convert.ToInt64(sUpgradeToVer.Replace(".", "")))
                    return false;

                return true;

            }
            catch (PelroVanException)
            {
                throw;
            }
            catch (Exception ex)
            {
                var msg = "An error occurred in CanBeUpgraded";
                throw new PelroVanException(NamespaceName, ClassName, "CanBeUpgraded", msg, ex.Message, ex);
            }

        }

        /// <summary>
        /// Gets the database version from the _pbDBCURVER table
        /// </summary>
        /// <param name="databaseName">Database to query</param>
        /// <returns>Database version</returns>
        private string GetDatabaseVersion(string databaseName)
        {
            try
            {
                var builder = new SqlConnectionStringBuilder(ConnectionString);
                builder.InitialCatalog = databaseName;
                using (var oCon = new SqlConnection(builder.ConnectionString))
                {
                    try
                    {
                        oCon.Open();
                    }
                    catch (PelroVanException)
                    {
                        throw;
                    }
                    catch (Exception ex)
                    {
                        var msg = "Could not establish connection to the SQL Server";
                        throw new PelroVanException(NamespaceName, ClassName, "GetDatabaseVersion", msg, ex.Message, ex);
                    }
                    try
                    {
                        var versionId = Convert.ToString(SqlExecuter.ExecuteScalar(@"Select VersionID from _pbDBCURVER", oCon));
                        if (String.IsNullOrEmpty(versionId))
                            versionId = "??.??";
                        
                        return versionId;
                    }
                    catch (PelroVanException)
                    {
                        throw;
                    }
                    catch (Exception ex)
                    {
                        var msg = "Could not get version to the SQL Server";
                        throw new PelroVanException(NamespaceName, ClassName, "GetDatabaseVersion", msg, ex.Message, ex);
                    }
                }
            }
            catch (Exception)
            {
                throw;
            }
        }

        #endregion

        #region ** Private Static Fields **
        static private string NamespaceName = "Pelrovan.Common.PFS.Deployment";
        static private string ClassName = "ModelDatabase";
        static private string _msgCode = "PCPFSm";
        #endregion
    }
}
