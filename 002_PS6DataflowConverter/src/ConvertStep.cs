/*
 * Rewrites the serialized server command stored in a BatchStep into newer command types, and
 * re-points existing steps at a given solution database and id. Convert routes a step by its
 * CLRType to a family dispatcher and then to one converter. That converter deserializes
 * bs.Expression, in some cases resolves module groups in the solution database through conSb, and
 * writes bs.NewCLRType, bs.NewExpression and bs.Message. When one old step yields several
 * commands, the first replaces the step and the rest are returned serialized in
 * additionalCommands. CheckStepConnection instead edits bs.Expression in place. Shared helpers
 * build quoted IN lists, the solution database string and XML lookups.
 */
using Pelrovan.Studio.Common.Server;
using Pelrovan.Studio.ServerCommand.CommandPropertyTypes;
using Pelrovan.Studio.ServerCommand.ServerCommands;
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.IO;
using System.Xml;
using System.Xml.Serialization;

namespace PS6DataflowConverter
{
    /// <summary>
    /// Every member is static and works only on its arguments and on the database reached through
    /// the connection builder, so the converters share no state and can be called in any order.
    /// Each call that needs the database opens and disposes its own connection.
    /// </summary>
    internal class ConvertStep
    {
        #region BSSRVTools Converter
        /// <summary>
        /// Returns true when the step was rewritten and false when the chosen converter found
        /// nothing to convert; an unrecognized CLRType throws instead of returning false. The case
        /// labels repeat the names handled by the three family dispatchers below, so a name added
        /// here must also be added there. Otherwise CreateSSASCommand and CreateModuleCommand
        /// return false for it, while CreateDataSourceCommands throws. additionalCommands is null
        /// unless one old step became more than one new command.
        /// </summary>
        public static bool Convert(BatchStep bs, SqlConnectionStringBuilder conSb, 
                                    out List<string> additionalCommands)
        {
            try
            {
                switch (bs.CLRType)
                {
                    // The seven OLAP step types go to CreateSSASCommand, which switches on the
                    // same names again to pick the converter.
                    case "BuildCubeCommand":
                    case "RemoveDimensionsFromOLAPCommand":
                    case "ProcessCubeCommand":
                    case "ProcessOLAPDBCommand":
                    case "DeleteOLAPDBCommand":
                    case "BackupOLAPDBCommand":
                    case "RestoreOLAPDBCommand":
                        return CreateSSASCommand(bs, conSb, out additionalCommands);
                    // Module fact and dimension step types; two of these names share a converter
                    // with another name, as CreateModuleCommand shows.
                    case "AggregateModuleFactsCommand":
                    case "LoadModuleDefinitionFactsCommand":
                    case "LoadCubeFactDataCommand":
                    case "LoadCubeTreesCollectedDataCommand":
                    case "LoadModuleDimensionsCommand":
                    case "LoadModuleDimensionViewsCommand":
                        return CreateModuleCommand(bs, conSb, out additionalCommands);
                    // Source-data loads become reload commands, either as the whole step or inside
                    // a parallel command.
                    case "LoadSourceDataCommand":
                    case "ParallelProcessingCommand":
                        return CreateDataSourceCommands(bs, conSb, out additionalCommands);
                    default:
                        // The message carries the unrecognized type name; the bare throw in the
                        // catch below passes this and any converter exception on with its original
                        // stack trace.
                        throw new Exception("CLR Type " + bs.CLRType + " is not recognized for conversion.");
                }
            }
            catch
            {
                throw;
            }
        }

        /// <summary>
        /// Second-level dispatch for the OLAP step types. Each converter it calls turns one old
        /// command into one or more OlapCommand steps whose items are delete-and-rebuild, dimension
        /// delete, process, database delete, backup or restore actions.
        /// </summary>
        private static bool CreateSSASCommand(BatchStep bs, SqlConnectionStringBuilder conSb, 
                                                out List<string> additionalCommands)
        {
            try
            {
                ///Clear for any additional commands
                additionalCommands = null;

                switch (bs.CLRType)
                {
                    case "BuildCubeCommand":
                        return ConvertBuildCube(bs, conSb, out additionalCommands);
                    case "RemoveDimensionsFromOLAPCommand":
                        return ConvertRemoveDimFromOLAP(bs, conSb, out additionalCommands);
                    case "ProcessCubeCommand":
                        return ConvertProcessCubeCommand(bs, conSb, out additionalCommands);
                    case "ProcessOLAPDBCommand":
                        return ConvertProcessDbCommand(bs, conSb, out additionalCommands);
                    case "DeleteOLAPDBCommand":
                        return ConvertDeleteDbCommand(bs, conSb, out additionalCommands);
                    case "BackupOLAPDBCommand":
                        return ConvertBackupDbCommand(bs, conSb, out additionalCommands);
                    case "RestoreOLAPDBCommand":
                        return ConvertRestoreDbCommand(bs, conSb, out additionalCommands);
                    default:
                        // Returns false rather than throwing, unlike the default branch in
                        // Convert.
                        return false;
                }
            }
            catch (Exception)
            {
                throw;
            }
        }

        /// <summary>
        /// Turns a BuildCubeCommand into one OlapCommand per module group that owns any of its
        /// cubes, each with a single DeleteAndRebuild item on that group's OLAP database. Cube ids
        /// are treated as ModuleDefinitionIDs and resolved to groups through pbModuleDefinition and
        /// pbSolutionContentList. Returns false, leaving the step untouched, when the expression
        /// cannot be deserialized, has no cubes, or no group is found. Example: cubes A and B in
        /// group G1 and cube C in G2 give two commands; the first group read replaces the step, the
        /// other goes to additionalCommands.
        /// </summary>
        private static bool ConvertBuildCube(BatchStep bs, SqlConnectionStringBuilder conSb, out List<string> additionalCommands)
        {
            ///Clear for any additional commands
            additionalCommands = null;

            string solutionId = null;
            string solutionDb = null;
            BuildCubeCommand bCube = null;
            List<string> cubeIds = null;

            try
            {
                // Any exception while deserializing or walking Cubes is swallowed by the catch
                // below and ends in a false return, so a malformed expression is reported as not
                // converted rather than as an error. A result that is not a BuildCubeCommand
                // leaves cubeIds null, with the same outcome.
                bCube = ServerCommandSerializer.Deserialize(bs.CLRType, bs.Expression) as BuildCubeCommand;
                if (bCube != null)
                {
                    // Both values come from the old command and may be replaced below: the id by
                    // SolutionID values read from the database, the connection string by
                    // CheckSolutionDbName.
                    solutionId = bCube.SolutionId;
                    solutionDb = bCube.SolutionDb;
                    foreach (CompositeProperty cp in bCube.Cubes)
                    {
                        if (cubeIds == null)
                            cubeIds = new List<string>();
                        // Ids are added as they stand, empty ones included; GetWhereFromList drops
                        // null or empty ids when the IN list is built.
                        cubeIds.Add(cp.Id);
                    }
                }
            }
            catch (Exception)
            {
                cubeIds = null;
            }

            /// No Cubes to convert?
            if ((cubeIds == null) || (cubeIds.Count == 0))
                return false;
   
            /// Get the ModuleGroupId(s) used int the the Cubes
            List<KeyValuePair<string, string>> moduleIds = new List<KeyValuePair<string, string>>();
            // The early return for an empty result sits inside this using block, so the connection
            // is disposed on that path as well.
            using (SqlConnection conn = new SqlConnection(conSb.ConnectionString))
            {
                conn.Open();
                // Cube ids go in as quoted literals built by GetWhereFromList, which doubles
                // embedded quotes. DISTINCT collapses the rows of several cubes of the same group
                // into one row when they share group id, name and solution id, so such a group
                // gets one command rather than one per cube.
                using (SqlCommand cmd = new SqlCommand("SELECT DISTINCT t.ModuleGroupID, c.Name, c.SolutionID from pbModuleDefinition t JOIN pbSolutionContentList c ON c.ContentID = t.ModuleGroupID WHERE ModuleDefinitionID in (" + GetWhereFromList(cubeIds) + ")", conn))
                {
                    using (SqlDataReader reader = cmd.ExecuteReader())
                    {
                        if (reader.HasRows)
                        {
                            while (reader.Read())
                            {
                                // A row with an empty group id adds no command, but its SolutionID
                                // column is still read below.
                                string mgid = reader.GetString(0);
                                if (!string.IsNullOrEmpty(mgid))
                                {
                                    string moduleGroupName = reader.GetString(1);
                                    moduleIds.Add(new KeyValuePair<string, string>(mgid, moduleGroupName));
                                }
                                // The command's own SolutionId is overwritten by every row that
                                // carries one, so after the loop it holds the last non-null value
                                // read. With no such row the value from the old command stays.
                                if (!reader.IsDBNull(2))
                                    solutionId = reader.GetString(2);
                            }
                        }
                    }
                }
                /// Connection open so need to close it
                if (moduleIds.Count == 0)
                    return false;
            }
                                   
            /// Ensure corrrect connecton in solutionDb string
            solutionDb = CheckSolutionDbName(solutionDb, conSb);

            bool firstStep = false;
            bs.Message = "Converting step " + bs.Name + " - " + bCube.CommandName;
            // With three groups the second message line reads "From BuildCubeCommand to 3
            // OlapCommand(s).DeleteAndRebuild"; the count is of module groups, not cubes.
            bs.Message += Environment.NewLine + "From BuildCubeCommand to " + moduleIds.Count.ToString() + " OlapCommand(s).DeleteAndRebuild";

            // firstStep is true only on the loop's first pass, whose command overwrites the step;
            // every later pass appends to additionalCommands, so for a single group
            // additionalCommands stays null.
            firstStep = true;
            foreach (KeyValuePair<string, string> kvp in moduleIds)
            {
                OlapCommand oCmd = new OlapCommand();

                //Commadn descriptores
                oCmd.SolutionId = solutionId;
                oCmd.SolutionDb = solutionDb;
                // The group id and name fill the command and are passed again to the item below as
                // its target, so one command addresses exactly one group's database.
                oCmd.ModuleGroupId = kvp.Key;
                oCmd.ModuleName = kvp.Value;
                if (bCube != null)
                {
                    oCmd.CommandTimeout = bCube.CommandTimeout;
                    oCmd.ExecutionCredentials = bCube.ExecutionCredentials;
                    // CommandName gets the "Converted: " prefix, so every command split from one
                    // step carries the same name.
                    oCmd.CommandName = "Converted: " + bCube.CommandName;
                }
                                           
                //OlapCommandItem -- one for each item, only one here
                OlapCommandItem oItem = new OlapCommandItem(0, "Delete and Rebuild the SSAS database", kvp.Key, OLAPCommandType.OlapDatabase, "DeleteAndRebuild", kvp.Key, kvp.Value);   // olapCommand -> OlapDatabase
                // Each item is stored in the command as its own XmlSerializer output string, so
                // OlapCommand.Commands holds serialized items rather than objects. The first
                // constructor argument, 0 here, is the running index that the multi-item
                // converters increment per item.
                using (StringWriter sw = new StringWriter())
                {                   
                    XmlSerializer serializer = new XmlSerializer(oItem.GetType());
                    serializer.Serialize(sw, oItem);
			        string xml = sw.ToString();

                    if (oCmd.Commands == null)
                        oCmd.Commands = new List<string>();
                    oCmd.Commands.Add(xml);                    
                }

                /// The first one replace the input BatchStep
                if (firstStep)
                {
                    bs.NewCLRType = "OlapCommand";
                    // Serialize runs after Commands has been filled, so the stored expression
                    // includes the item built above.
                    bs.NewExpression = oCmd.Serialize();
                    firstStep = false;
                }
                else
                {
                    /// add to the list and the Converter will add newBatchSteps and correct the 
                    /// BatchSteps in this batch.
                    if (additionalCommands == null)
                        additionalCommands = new List<string>();
                    additionalCommands.Add(oCmd.Serialize());
                }
            }

            return true;
        }

        /// <summary>
        /// Turns a RemoveDimensionsFromOLAPCommand into one OlapCommand per module group, each
        /// holding a Delete item for every dimension link of that group found in
        /// pbModuleGroupDimLink. Each CubeTrees entry supplies a pair whose Key id is matched as a
        /// ModuleGroupID and whose Value id as the link's SourceContentID. Returns false when
        /// deserialization fails, there are no cube trees, or no dimension link matches.
        /// </summary>
        private static bool ConvertRemoveDimFromOLAP(BatchStep bs, SqlConnectionStringBuilder conSb, out List<string> additionalCommands)
        {
            ///Clear for any additional commands
            additionalCommands = null;

            string solutionId = null;
            string solutionDb = null;
            RemoveDimensionsFromOLAPCommand rdOLAP = null;
            List<KeyValuePair<string, string>> cubeTrees = null;

            try
            {
                rdOLAP = ServerCommandSerializer.Deserialize(bs.CLRType, bs.Expression) as RemoveDimensionsFromOLAPCommand;
                // This return bypasses the catch; both it and a thrown exception end in a false
                // result without touching the step.
                if (rdOLAP == null) 
                    return false;

                foreach (ExtendedCompositeProperty ecp in rdOLAP.CubeTrees)
                {
                    if (cubeTrees == null)
                        cubeTrees = new List<KeyValuePair<string, string>>();
                    // The Key id is kept as the module group and the Value id as the cube tree;
                    // the two sides are split into separate IN lists below.
                    cubeTrees.Add(new KeyValuePair<string, string>(ecp.Key.Id, ecp.Value.Id));
                }
            }
            catch (Exception)
            {
                cubeTrees = null;
            }

            /// No CubeTrees to convert?
            if ((cubeTrees == null) || (cubeTrees.Count == 0))
                return false;

            // rdOLAP is non-null here, because cubeTrees can only hold entries after a successful
            // cast.
            solutionId = rdOLAP.SolutionId;

            /// Ensure corrrect connecton in solutionDb string
            solutionDb = CheckSolutionDbName(rdOLAP.SolutionDb, conSb);

            // The two lists filter independently, so a link matches when its group is any listed
            // key and its source is any listed value, not only the value paired with that key.
            // With pairs (G1,T1) and (G2,T2), a G1 link whose source is T2 is also selected.
            string moduleIds = GetWhereFromKvpListByKey(cubeTrees);
            string cubetreeIds = GetWhereFromKvpListByValue(cubeTrees);

            ///
            /// Locate the moudle group dimensions
            /// 
            List<ModuleItem> moduleGroups = new List<ModuleItem>();

            using (SqlConnection conn = new SqlConnection(conSb.ConnectionString))
            {
                conn.Open();
                // Both joins go to pbSolutionContentList, once for the group name and once for the
                // dimension name, so a link whose group or dimension has no content row is not
                // returned.
                using (SqlCommand cmd = new SqlCommand("SELECT d.ModuleGroupID, cM.Name as ModuleName, d.DimLinkID, cD.Name as DimName FROM pbModuleGroupDimLink d JOIN pbSolutionContentList cM ON cM.ContentID = d.ModuleGroupID JOIN pbSolutionContentList cD ON cD.ContentID = d.DimLinkID WHERE SourceContentID IN (" + cubetreeIds + ") AND ModuleGroupID IN (" + moduleIds + ")", conn))
                {
                    using (SqlDataReader reader = cmd.ExecuteReader())
                    {
                        if (reader.HasRows)
                        {
                            while (reader.Read())
                            {
                                string mgid = reader.GetString(0);
                                if (!string.IsNullOrEmpty(mgid))
                                {
                                    /// Collect the data
                                    ModuleItem mItem = moduleGroups.Find(delegate (ModuleItem m) { return m.ModuleGroupId.Equals(mgid, StringComparison.OrdinalIgnoreCase); });
                                    // Rows are gathered per module group id, compared ignoring
                                    // case, into one ModuleItem each; the group name is taken from
                                    // the first row seen for that group. Rows need not arrive
                                    // sorted by group.
                                    if (mItem == null)
                                    {
                                        mItem = new ModuleItem();
                                        mItem.ModuleGroupId = mgid;
                                        mItem.ModuleGroupName = reader.GetString(1);
                                        moduleGroups.Add(mItem);
                                    }

                                    // Each row adds a (DimLinkID, dimension name) pair; the query
                                    // has no DISTINCT, so repeated rows give repeated delete
                                    // items.
                                    mItem.SubIds.Add(new KeyValuePair<string, string>(reader.GetString(2), reader.GetString(3)));
                                }                                
                            }
                        }
                    }
                }
            }

            /// No Dimessions to convert?
            if ((moduleGroups == null) || (moduleGroups.Count == 0))
                return false;

            bool firstStep = false;
            bs.Message = "Converting step " + bs.Name + " - " + rdOLAP.CommandName;
            // The count in the message is of module groups, each of which may hold several
            // dimension deletes.
            bs.Message += Environment.NewLine + "From RemoveDimensionsFromOLAPCommand to " + moduleGroups.Count.ToString() + " OlapCommand(s).Delete";

            firstStep = true;
            foreach (ModuleItem mItem in moduleGroups)
            {
                OlapCommand oCmd = new OlapCommand();

                //Commadn descriptores
                oCmd.SolutionId = solutionId;
                oCmd.SolutionDb = solutionDb;
                oCmd.ModuleGroupId = mItem.ModuleGroupId;
                oCmd.ModuleName = mItem.ModuleGroupName;
                if (rdOLAP != null)
                {
                    oCmd.CommandTimeout = rdOLAP.CommandTimeout;
                    oCmd.ExecutionCredentials = rdOLAP.ExecutionCredentials;
                    oCmd.CommandName = "Converted: " + rdOLAP.CommandName;
                }

                //OlapCommandItem -- list has one for each item
                int i = 0;
                // i numbers the items 0, 1, 2 and so on within one command and restarts at 0 for
                // the next group. Example: a group with links D1 and D2 gets item 0 deleting D1
                // and item 1 deleting D2.
                foreach (KeyValuePair<string, string> kvp in mItem.SubIds)
                {
                    // The items are Dimension-type deletes aimed at the link id and name, while
                    // the command-level ModuleGroupId still names the owning group.
                    OlapCommandItem oItem = new OlapCommandItem(i, "Delete the dimension", mItem.ModuleGroupId, OLAPCommandType.Dimension, "Delete", kvp.Key, kvp.Value);
                    using (StringWriter sw = new StringWriter())
                    {
                        XmlSerializer serializer = new XmlSerializer(oItem.GetType());
                        serializer.Serialize(sw, oItem);
                        string xml = sw.ToString();

                        if (oCmd.Commands == null)
                            oCmd.Commands = new List<string>();
                        oCmd.Commands.Add(xml);
                    }
                    i++;
                }

                /// The first one replace the input BatchStep
                if (firstStep)
                {
                    bs.NewCLRType = "OlapCommand";
                    bs.NewExpression = oCmd.Serialize();
                    firstStep = false;
                }
                else
                {
                    /// add to the list and the Converter will add newBatchSteps and correct the 
                    /// BatchSteps in this batch.
                    if (additionalCommands == null)
                        additionalCommands = new List<string>();
                    additionalCommands.Add(oCmd.Serialize());
                }
            }

            return true;
        }

        /// <summary>
        /// Turns a ProcessCubeCommand into OlapCommands that process measure groups. Each cube
        /// becomes a module-definition item with its selected partitions as children, the database
        /// maps definitions to module groups, and each group item gets one command with one process
        /// item per definition. A definition with partitions is processed for those partitions
        /// only; one without is processed whole. Returns false when deserialization fails, there
        /// are no cubes, or no definition is found in pbModuleDefinition.
        /// </summary>
        private static bool ConvertProcessCubeCommand(BatchStep bs, SqlConnectionStringBuilder conSb, out List<string> additionalCommands)
        {
            ///Clear for any additional commands
            additionalCommands = null;

            string solutionId = null;
            string solutionDb = null;
            ProcessCubeCommand pCube = null;
            List<ModuleProcessItem> items = null;

            try
            {
                pCube = ServerCommandSerializer.Deserialize(bs.CLRType, bs.Expression) as ProcessCubeCommand;
                if (pCube == null)
                    return false;

                foreach (CompositeDescendantListProperty cList in pCube.Cubes)
                {
                    if (items == null)
                        items = new List<ModuleProcessItem>();

                    ModuleProcessItem item = new ModuleProcessItem();
                    // Cube entries are module definitions; the group level above them is only
                    // known after the database lookup below.
                    item.IsModuleDefinition = true;
                    item.Id = cList.ParentId;
                    item.Name = cList.ParentDisplayValue;
                    // Descendants may be null; the cube then has no Children and is later
                    // processed as a whole measure group.
                    if (cList.Descendants != null)
                    {
                        foreach (CompositeProperty cp in cList.Descendants)
                        {
                            ModuleProcessItem partitionItem = new ModuleProcessItem();
                            partitionItem.IsPartition = true;
                            partitionItem.Id = cp.Id;
                            partitionItem.Name = cp.DisplayValue;

                            if (item.Children == null)
                                item.Children = new List<ModuleProcessItem>();
                            item.Children.Add(partitionItem);
                        }
                    }

                    // items is a flat list of cubes; partitions live only in each cube's Children.
                    items.Add(item);
                }
            }
            catch (Exception)
            {
                items = null;
            }

            /// No Cubes to convert?
            if ((items == null) || (items.Count == 0))
                return false;

            // pCube is non-null here, because items can only hold entries after a successful cast.
            solutionId = pCube.SolutionId;

            /// Ensure corrrect connecton in solutionDb string
            solutionDb = CheckSolutionDbName(pCube.SolutionDb, conSb);
            // Only cube ids enter the IN list; partition ids are not sent to the database.
            string moduleDefIds = GetWhereFromModuleList(items);

            /// 
            /// Locate the moudle group process items
            /// 
            List<ModuleProcessItem> moduleGroupItems = new List<ModuleProcessItem>();

            using (SqlConnection conn = new SqlConnection(conSb.ConnectionString))
            {
                conn.Open();
                // Each returned row pairs one module definition with its module group id and name.
                using (SqlCommand cmd = new SqlCommand("SELECT md.ModuleGroupID, cm.Name as ModuleName, md.ModuleDefinitionID, cmd.Name as ModuleDefinitionName FROM pbModuleDefinition md JOIN pbSolutionContentList cm ON cm.ContentID = md.ModuleGroupID JOIN pbSolutionContentList cmd ON cmd.ContentID = md.ModuleDefinitionID WHERE ModuleDefinitionID IN (" + moduleDefIds + ")", conn))
                {
                    using (SqlDataReader reader = cmd.ExecuteReader())
                    {
                        if (reader.HasRows)
                        {
                            while (reader.Read())
                            {
                                string mgid = reader.GetString(0);
                                if (!string.IsNullOrEmpty(mgid))
                                {
                                    // A new group item is built for every row, so two cubes of the
                                    // same module group produce two group items and therefore two
                                    // OlapCommands for that group, each with one definition.
                                    ModuleProcessItem groupItem = new ModuleProcessItem();
                                    groupItem.IsModuleGroup = true;
                                    groupItem.Id = mgid;
                                    groupItem.Name = reader.GetString(1);

                                    string id = reader.GetString(2);
                                    string name = reader.GetString(3);
                                    bool hasMatchingDefinition = false;
                                    // Matching ignores case and adds every cube entry with that
                                    // id, so a cube listed twice in the old command appears twice
                                    // in the same group item.
                                    foreach (ModuleProcessItem mpi in items)
                                    {
                                        if (mpi.Id.Equals(id, StringComparison.OrdinalIgnoreCase))
                                        {
                                            hasMatchingDefinition = true;
                                            if (groupItem.Children == null)
                                                groupItem.Children = new List<ModuleProcessItem>();
                                            groupItem.Children.Add(mpi);
                                        }
                                    }
                                    // Rows whose definition matches no cube entry are dropped, so
                                    // each kept group item has at least one child.
                                    if (hasMatchingDefinition)
                                        moduleGroupItems.Add(groupItem);
                                }                                
                            }
                        }
                    }
                }
            }

            /// No Module Groups to convert?
            if ((moduleGroupItems == null) || (moduleGroupItems.Count == 0))
                return false;
                       
            bool firstStep = false;
            bs.Message = "Converting step " + bs.Name + " - " + pCube.CommandName;
            bs.Message += Environment.NewLine + "From ProcessCubeCommand to " + moduleGroupItems.Count.ToString() + " OlapCommand(s).Process";

            firstStep = true;
            foreach (ModuleProcessItem mItem in moduleGroupItems)
            {
                OlapCommand oCmd = new OlapCommand();

                //Commadn descriptores
                oCmd.SolutionId = solutionId;
                oCmd.SolutionDb = solutionDb;
                oCmd.ModuleGroupId = mItem.Id;
                oCmd.ModuleName = mItem.Name;
                if (pCube != null)
                {
                    oCmd.CommandTimeout = pCube.CommandTimeout;
                    oCmd.ExecutionCredentials = pCube.ExecutionCredentials;
                    oCmd.CommandName = "Converted: " + pCube.CommandName;
                }

                //OlapCommandItem -- list has one for each item
                int i = 0;
                // mItem.Children cannot be null here, because a group item is only kept after a
                // child was added.
                foreach (ModuleProcessItem moduleDefinition in mItem.Children)
                {
                    OlapCommandItem oItem = null;

                    if (moduleDefinition.Children != null && moduleDefinition.Children.Count > 0)
                    {
                        oItem = new OlapCommandItem(i, "Process specific partition(s)", mItem.Id, OLAPCommandType.MeasureGroup, "ProcessSpecificPartitions", moduleDefinition.Id, moduleDefinition.Name);
                        // The partition ids are joined with commas. Example: partitions P1 and P2
                        // give "Mode=Full;Partition=P1,P2;" followed by the GetDefProcessingParams
                        // fragment.
                        string optionalPara = "Mode=Full;Partition=";
                        string partList = "";
                        foreach (ModuleProcessItem partitionItem in moduleDefinition.Children)
                        {
                            if (partList.Length > 0)
                                partList += ",";
                            partList += partitionItem.Id;
                        }
                        optionalPara += partList + ";" + GetDefProcessingParams();
                        oItem.OptionalParameter = optionalPara;
                    }
                    else
                    {
                        // Without selected partitions the whole measure group is processed with
                        // "Mode=Full;" followed by the same settings fragment.
                        oItem = new OlapCommandItem(i, "Process measure group", mItem.Id, OLAPCommandType.MeasureGroup, "Process", moduleDefinition.Id, moduleDefinition.Name);
                        oItem.OptionalParameter = "Mode=Full;" + GetDefProcessingParams();
                    }

                    using (StringWriter sw = new StringWriter())
                    {
                        XmlSerializer serializer = new XmlSerializer(oItem.GetType());
                        serializer.Serialize(sw, oItem);
                        string xml = sw.ToString();

                        if (oCmd.Commands == null)
                            oCmd.Commands = new List<string>();
                        oCmd.Commands.Add(xml);
                    }
                    i++;
                }

                /// The first one replace the input BatchStep
                if (firstStep)
                {
                    bs.NewCLRType = "OlapCommand";
                    bs.NewExpression = oCmd.Serialize();
                    firstStep = false;
                }
                else
                {
                    /// add to the list and the Converter will add newBatchSteps and correct the 
                    /// BatchSteps in this batch.
                    if (additionalCommands == null)
                        additionalCommands = new List<string>();
                    additionalCommands.Add(oCmd.Serialize());
                }
            }

            return true;
        }

        /// <summary>
        /// Turns a ProcessOLAPDBCommand into one OlapCommand per listed OLAP database, each with a
        /// single full-process item carrying the default processing settings. No database lookup is
        /// made: the database id and display value are used directly as the command's ModuleGroupId
        /// and ModuleName. Returns false when deserialization fails or no database is listed.
        /// </summary>
        private static bool ConvertProcessDbCommand(BatchStep bs, SqlConnectionStringBuilder conSb, out List<string> additionalCommands)
        {
            ///Clear for any additional commands
            additionalCommands = null;

            string solutionId = null;
            string solutionDb = null;
            ProcessOLAPDBCommand pOLAP = null;
            List<KeyValuePair<string, string>> olapDatabases = null;

            try {
                pOLAP = ServerCommandSerializer.Deserialize(bs.CLRType, bs.Expression) as ProcessOLAPDBCommand;
                if (pOLAP == null)
                    return false;

                foreach (CompositeProperty cp in pOLAP.OLAPDatabases)
                {
                    if (olapDatabases == null)
                        olapDatabases = new List<KeyValuePair<string, string>>();
                    olapDatabases.Add(new KeyValuePair<string, string>(cp.Id, cp.DisplayValue));
                }
            }
            catch (Exception)
            {
                olapDatabases = null;
            }

            /// No Dbs to convert?
            if ((olapDatabases == null) || (olapDatabases.Count == 0))
                return false;

            // pOLAP is non-null here, because olapDatabases can only hold entries after a
            // successful cast.
            solutionId = pOLAP.SolutionId;

            /// Ensure corrrect connecton in solutionDb string
            solutionDb = CheckSolutionDbName(pOLAP.SolutionDb, conSb);

            bool firstStep = false;
            bs.Message = "Converting step " + bs.Name + " - " + pOLAP.CommandName;
            bs.Message += Environment.NewLine + "From ProcessOLAPDBCommand to " + olapDatabases.Count.ToString() + " OlapCommand(s).Process";

            firstStep = true;
            foreach (KeyValuePair<string, string> kvp in olapDatabases)
            {
                OlapCommand oCmd = new OlapCommand();

                //Commadn descriptores
                oCmd.SolutionId = solutionId;
                oCmd.SolutionDb = solutionDb;
                oCmd.ModuleGroupId = kvp.Key;
                oCmd.ModuleName = kvp.Value;
                // Unlike the three converters above, CommandTimeout is not copied for this
                // conversion, so the new command keeps whatever timeout OlapCommand starts with.
                if (pOLAP != null)
                {
                    oCmd.ExecutionCredentials = pOLAP.ExecutionCredentials;
                    oCmd.CommandName = "Converted: " + pOLAP.CommandName;
                }

                //OlapCommandItem -- one for each item, only one here
                OlapCommandItem oItem = new OlapCommandItem(0, "Process entire SSAS database", kvp.Key, OLAPCommandType.OlapDatabase, "Process", kvp.Key, kvp.Value);   // olapCommand -> OlapDatabase
                // Same "Mode=Full;" plus settings form as a measure group processed without
                // partitions.
                oItem.OptionalParameter = "Mode=Full;" + GetDefProcessingParams();
                using (StringWriter sw = new StringWriter())
                {
                    XmlSerializer serializer = new XmlSerializer(oItem.GetType());
                    serializer.Serialize(sw, oItem);
                    string xml = sw.ToString();

                    if (oCmd.Commands == null)
                        oCmd.Commands = new List<string>();
                    oCmd.Commands.Add(xml);
                }

                /// The first one replace the input BatchStep
                if (firstStep)
                {
                    bs.NewCLRType = "OlapCommand";
                    bs.NewExpression = oCmd.Serialize();
                    firstStep = false;
                }
                else
                {
                    /// add to the list and the Converter will add newBatchSteps and correct the 
                    /// BatchSteps in this batch.
                    if (additionalCommands == null)
                        additionalCommands = new List<string>();
                    additionalCommands.Add(oCmd.Serialize());
                }
            }

            return true;
        }
        /// <summary>
        /// This command is ususally started with settigs that will process effecient. 
        /// Also that a parent has parallel processing - so it makes no sense to run this in a Process structure.
        /// But to ensure that the processing command is configured, then we'll pass them.
        /// The settings for PS5 will be something like this:
        /// "Settings=&lt;?xml version=\"1.0\" encoding=\"utf-16\"?&gt;\r\n&lt;SSASProcessingSettings xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\" xmlns:xsd=\"http://www.w3.org/2001/XMLSchema\"&gt;\r\n  &lt;AsParallel&gt;true&lt;/AsParallel&gt;\r\n  &lt;MaxParallelTasks&gt;LetTheServerDecide&lt;/MaxParallelTasks&gt;\r\n  &lt;TransactionMode&gt;OneTransaction&lt;/TransactionMode&gt;\r\n  &lt;ProcessAffectedObjects&gt;false&lt;/ProcessAffectedObjects&gt;\r\n  &lt;UseCustomDimensionErrorConfiguration&gt;true&lt;/UseCustomDimensionErrorConfiguration&gt;\r\n  &lt;KeyErrorAction&gt;ConvertToUnknown&lt;/KeyErrorAction&gt;\r\n  &lt;KeyNotFound&gt;ReportAndContinue&lt;/KeyNotFound&gt;\r\n  &lt;DuplicateKey&gt;ReportAndContinue&lt;/DuplicateKey&gt;\r\n  &lt;NullKeyConvertedToUnknown&gt;ReportAndContinue&lt;/NullKeyConvertedToUnknown&gt;\r\n  &lt;NullKeyNotAllowed&gt;ReportAndContinue&lt;/NullKeyNotAllowed&gt;\r\n  &lt;IgnoreErrorsCount&gt;true&lt;/IgnoreErrorsCount&gt;\r\n  &lt;KeyErrorLimit&gt;10&lt;/KeyErrorLimit&gt;\r\n  &lt;KeyErrorLimitAction&gt;StopLogging&lt;/KeyErrorLimitAction&gt;\r\n&lt;/SSASProcessingSettings&gt;";
        /// </summary>
        /// <returns></returns>
        private static string GetDefProcessingParams()
        {
            // Returns a fixed fragment: "Settings=" followed by an XML processing-settings
            // document whose angle brackets are written as &lt; and &gt; entities. Every caller
            // appends it as the last part of OptionalParameter, after "Mode=Full;" and, for
            // partitions, after the partition list.
            return "Settings=&lt;?xml version =\"1.0\" encoding=\"utf-16\"?&gt;\r\n&lt;SSASProcessingSettings xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\" xmlns:xsd=\"http://www.w3.org/2001/XMLSchema\"&gt;\r\n  &lt;AsParallel&gt;true&lt;/AsParallel&gt;\r\n  &lt;MaxParallelTasks&gt;LetTheServerDecide&lt;/MaxParallelTasks&gt;\r\n  &lt;TransactionMode&gt;OneTransaction&lt;/TransactionMode&gt;\r\n  &lt;ProcessAffectedObjects&gt;false&lt;/ProcessAffectedObjects&gt;\r\n  &lt;UseCustomDimensionErrorConfiguration&gt;true&lt;/UseCustomDimensionErrorConfiguration&gt;\r\n  &lt;KeyErrorAction&gt;ConvertToUnknown&lt;/KeyErrorAction&gt;\r\n  &lt;KeyNotFound&gt;ReportAndContinue&lt;/KeyNotFound&gt;\r\n  &lt;DuplicateKey&gt;ReportAndContinue&lt;/DuplicateKey&gt;\r\n  &lt;NullKeyConvertedToUnknown&gt;ReportAndContinue&lt;/NullKeyConvertedToUnknown&gt;\r\n  &lt;NullKeyNotAllowed&gt;ReportAndContinue&lt;/NullKeyNotAllowed&gt;\r\n  &lt;IgnoreErrorsCount&gt;true&lt;/IgnoreErrorsCount&gt;\r\n  &lt;KeyErrorLimit&gt;10&lt;/KeyErrorLimit&gt;\r\n  &lt;KeyErrorLimitAction&gt;StopLogging&lt;/KeyErrorLimitAction&gt;\r\n&lt;/SSASProcessingSettings&gt;";
        }

        /// <summary>
        /// Turns a DeleteOLAPDBCommand into one OlapCommand per listed database, each with a single
        /// Delete item on that database. SolutionDb is always rebuilt from the connection builder,
        /// whatever the old command stored, unlike the converters that go through
        /// CheckSolutionDbName and may keep the stored string. Returns false when deserialization
        /// fails or no database is listed.
        /// </summary>
        private static bool ConvertDeleteDbCommand(BatchStep bs, SqlConnectionStringBuilder conSb, out List<string> additionalCommands)
        {
            ///Clear for any additional commands
            additionalCommands = null;

            string solutionId = null;
            string solutionDb = null;
            DeleteOLAPDBCommand dOLAP = null;
            List<KeyValuePair<string, string>> olapDatabases = null;

            try
            {
                dOLAP = ServerCommandSerializer.Deserialize(bs.CLRType, bs.Expression) as DeleteOLAPDBCommand;
                if (dOLAP == null)
                    return false;

                foreach (CompositeProperty cp in dOLAP.OLAPDatabases)
                {
                    if (olapDatabases == null)
                        olapDatabases = new List<KeyValuePair<string, string>>();
                    olapDatabases.Add(new KeyValuePair<string, string>(cp.Id, cp.DisplayValue));
                }
            }
            catch (Exception)
            {
                olapDatabases = null;
            }

            /// No Dbs to convert?
            if ((olapDatabases == null) || (olapDatabases.Count == 0))
                return false;

            // dOLAP is non-null here, because olapDatabases can only hold entries after a
            // successful cast.
            solutionId = dOLAP.SolutionId;

            /// Ensure corrrect connecton in solutionDb string
            solutionDb = BuildSolutionDbString(conSb);

            bool firstStep = false;
            bs.Message = "Converting step " + bs.Name + " - " + dOLAP.CommandName;
            bs.Message += Environment.NewLine + "From DeleteOLAPDBCommand to " + olapDatabases.Count.ToString() + " OlapCommand(s).Delete";

            firstStep = true;
            foreach (KeyValuePair<string, string> kvp in olapDatabases)
            {
                OlapCommand oCmd = new OlapCommand();

                //Commadn descriptores
                oCmd.SolutionId = solutionId;
                oCmd.SolutionDb = solutionDb;
                oCmd.ModuleGroupId = kvp.Key;
                oCmd.ModuleName = kvp.Value;
                if (dOLAP != null)
                {
                    oCmd.ExecutionCredentials = dOLAP.ExecutionCredentials;
                    oCmd.CommandName = "Converted: " + dOLAP.CommandName;
                }

                //OlapCommandItem -- one for each item, only one here
                OlapCommandItem oItem = new OlapCommandItem(0, "Delete the SSAS database", kvp.Key, OLAPCommandType.OlapDatabase, "Delete", kvp.Key, kvp.Value);   // olapCommand -> OlapDatabase
                using (StringWriter sw = new StringWriter())
                {
                    XmlSerializer serializer = new XmlSerializer(oItem.GetType());
                    serializer.Serialize(sw, oItem);
                    string xml = sw.ToString();
                    if (oCmd.Commands == null)
                        oCmd.Commands = new List<string>();
                    oCmd.Commands.Add(xml);
                }

                /// The first one replace the input BatchStep
                if (firstStep)
                {
                    bs.NewCLRType = "OlapCommand";
                    bs.NewExpression = oCmd.Serialize();
                    firstStep = false;
                }
                else
                {
                    /// add to the list and the Converter will add newBatchSteps and correct the 
                    /// BatchSteps in this batch.
                    if (additionalCommands == null)
                        additionalCommands = new List<string>();
                    additionalCommands.Add(oCmd.Serialize());
                }
            }

            return true;
        }

        /// <summary>
        /// Same shape as the delete conversion, with a BackupOlapDatabase item per database. Its
        /// OptionalParameter is the command's BackupPath, so every database of the step receives
        /// the same path value. SolutionDb is rebuilt from the builder, as for deletes.
        /// </summary>
        private static bool ConvertBackupDbCommand(BatchStep bs, SqlConnectionStringBuilder conSb, out List<string> additionalCommands)
        {
            ///Clear for any additional commands
            additionalCommands = null;

            string solutionId = null;
            string solutionDb = null;
            BackupOLAPDBCommand bOLAP = null;
            List<KeyValuePair<string, string>> olapDatabases = null;

            try
            {
                bOLAP = ServerCommandSerializer.Deserialize(bs.CLRType, bs.Expression) as BackupOLAPDBCommand;
                if (bOLAP == null)
                    return false;

                foreach (CompositeProperty cp in bOLAP.OLAPDatabases)
                {
                    if (olapDatabases == null)
                        olapDatabases = new List<KeyValuePair<string, string>>();
                    olapDatabases.Add(new KeyValuePair<string, string>(cp.Id, cp.DisplayValue));
                }
            }
            catch (Exception)
            {
                olapDatabases = null;
            }

            /// No Dbs to convert?
            if ((olapDatabases == null) || (olapDatabases.Count == 0))
                return false;

            solutionId = bOLAP.SolutionId;

            /// Ensure corrrect connecton in solutionDb string
            solutionDb = BuildSolutionDbString(conSb);

            bool firstStep = false;
            bs.Message = "Converting step " + bs.Name + " - " + bOLAP.CommandName;
            bs.Message += Environment.NewLine + "From BackupOLAPDBCommand to " + olapDatabases.Count.ToString() + " OlapCommand(s).BackupOlapDatabase";

            firstStep = true;
            foreach (KeyValuePair<string, string> kvp in olapDatabases)
            {
                OlapCommand oCmd = new OlapCommand();

                //Commadn descriptores
                oCmd.SolutionId = solutionId;
                oCmd.SolutionDb = solutionDb;
                oCmd.ModuleGroupId = kvp.Key;
                oCmd.ModuleName = kvp.Value;
                if (bOLAP != null)
                {
                    oCmd.ExecutionCredentials = bOLAP.ExecutionCredentials;
                    oCmd.CommandName = "Converted: " + bOLAP.CommandName;
                }

                //OlapCommandItem -- one for each item, only one here
                OlapCommandItem oItem = new OlapCommandItem(0, "Backup SSAS database", kvp.Key, OLAPCommandType.OlapDatabase, "BackupOlapDatabase", kvp.Key, kvp.Value);   // olapCommand -> OlapDatabase
                oItem.OptionalParameter = bOLAP.BackupPath;
                using (StringWriter sw = new StringWriter())
                {
                    XmlSerializer serializer = new XmlSerializer(oItem.GetType());
                    serializer.Serialize(sw, oItem);
                    string xml = sw.ToString();
                    if (oCmd.Commands == null)
                        oCmd.Commands = new List<string>();
                    oCmd.Commands.Add(xml);
                }

                /// The first one replace the input BatchStep
                if (firstStep)
                {
                    bs.NewCLRType = "OlapCommand";
                    bs.NewExpression = oCmd.Serialize();
                    firstStep = false;
                }
                else
                {
                    /// add to the list and the Converter will add newBatchSteps and correct the 
                    /// BatchSteps in this batch.
                    if (additionalCommands == null)
                        additionalCommands = new List<string>();
                    additionalCommands.Add(oCmd.Serialize());
                }
            }

            return true;
        }

        /// <summary>
        /// Same shape as the backup conversion, with a RestoreOlapDatabase item per database whose
        /// OptionalParameter carries the one BackupPath of the old command. SolutionDb is rebuilt
        /// from the builder.
        /// </summary>
        private static bool ConvertRestoreDbCommand(BatchStep bs, SqlConnectionStringBuilder conSb, out List<string> additionalCommands)
        {
            ///Clear for any additional commands
            additionalCommands = null;

            string solutionId = null;
            string solutionDb = null;
            RestoreOLAPDBCommand rOLAP = null;
            List<KeyValuePair<string, string>> olapDatabases = null;

            try
            {
                rOLAP = ServerCommandSerializer.Deserialize(bs.CLRType, bs.Expression) as RestoreOLAPDBCommand;
                if (rOLAP == null)
                    return false;

                foreach (CompositeProperty cp in rOLAP.OLAPDatabases)
                {
                    if (olapDatabases == null)
                        olapDatabases = new List<KeyValuePair<string, string>>();
                    olapDatabases.Add(new KeyValuePair<string, string>(cp.Id, cp.DisplayValue));
                }
            }
            catch (Exception)
            {
                olapDatabases = null;
            }

            /// No Dbs to convert?
            if ((olapDatabases == null) || (olapDatabases.Count == 0))
                return false;

            solutionId = rOLAP.SolutionId;

            /// Ensure corrrect connecton in solutionDb string
            solutionDb = BuildSolutionDbString(conSb);

            bool firstStep = false;
            bs.Message = "Converting step " + bs.Name + " - " + rOLAP.CommandName;
            bs.Message += Environment.NewLine + "From RestoreOLAPDBCommand to " + olapDatabases.Count.ToString() + " OlapCommand(s).RestoreOlapDatabase";

            firstStep = true;
            foreach (KeyValuePair<string, string> kvp in olapDatabases)
            {
                OlapCommand oCmd = new OlapCommand();

                //Commadn descriptores
                oCmd.SolutionId = solutionId;
                oCmd.SolutionDb = solutionDb;
                oCmd.ModuleGroupId = kvp.Key;
                oCmd.ModuleName = kvp.Value;
                if (rOLAP != null)
                {
                    oCmd.ExecutionCredentials = rOLAP.ExecutionCredentials;
                    oCmd.CommandName = "Converted: " + rOLAP.CommandName;
                }

                //OlapCommandItem -- one for each item, only one here
                OlapCommandItem oItem = new OlapCommandItem(0, "Restore SSAS database", kvp.Key, OLAPCommandType.OlapDatabase, "RestoreOlapDatabase", kvp.Key, kvp.Value);   // olapCommand -> OlapDatabase
                oItem.OptionalParameter = rOLAP.BackupPath;
                using (StringWriter sw = new StringWriter())
                {
                    XmlSerializer serializer = new XmlSerializer(oItem.GetType());
                    serializer.Serialize(sw, oItem);
                    string xml = sw.ToString();
                    if (oCmd.Commands == null)
                        oCmd.Commands = new List<string>();
                    oCmd.Commands.Add(xml);
                }

                /// The first one replace the input BatchStep
                if (firstStep)
                {
                    bs.NewCLRType = "OlapCommand";
                    bs.NewExpression = oCmd.Serialize();
                    firstStep = false;
                }
                else
                {
                    /// add to the list and the Converter will add newBatchSteps and correct the 
                    /// BatchSteps in this batch.
                    if (additionalCommands == null)
                        additionalCommands = new List<string>();
                    additionalCommands.Add(oCmd.Serialize());
                }
            }

            return true;
        }

        /// <summary>
        /// Dispatches the module step types. Two names share a converter: LoadCubeFactDataCommand
        /// goes through the module-definition facts conversion and
        /// LoadCubeTreesCollectedDataCommand through the dimensions conversion. Each converter
        /// casts the deserialized result with as, so it returns false unless the deserializer gives
        /// back an object of the type that converter expects.
        /// </summary>
        private static bool CreateModuleCommand(BatchStep bs, SqlConnectionStringBuilder conSb, out List<string> additionalCommands)
        {
            try
            {
                additionalCommands = null;
                switch (bs.CLRType)
                {
                    case "AggregateModuleFactsCommand":
                        return ConvertAggregateModuleFactsCommand(bs, conSb, out additionalCommands);
                    case "LoadCubeFactDataCommand":
                    case "LoadModuleDefinitionFactsCommand":
                        return ConvertLoadModuleDefinitionFactsCommand(bs, conSb, out additionalCommands);
                    case "LoadCubeTreesCollectedDataCommand":
                    case "LoadModuleDimensionsCommand":
                        return ConvertLoadModuleDimensionsCommand(bs, conSb, out additionalCommands);
                    case "LoadModuleDimensionViewsCommand":
                        return ConvertLoadModuleDimensionViewsCommand(bs, conSb, out additionalCommands);
                    default:
                        return false;
                }
            }
            catch (Exception)
            {
                throw;
            }
        }

        /// <summary>
        /// Turns an AggregateModuleFactsCommand into one ModuleCommand per module group, each with
        /// a ProcesFactTable item for every listed module definition belonging to that group.
        /// Definition ids are looked up in pbModuleDefinition to find their groups; display values
        /// come from the old command, matched ignoring case. Returns false when deserialization
        /// fails, no definitions are listed, or none resolve to a group.
        /// </summary>
        public static bool ConvertAggregateModuleFactsCommand(BatchStep bs, SqlConnectionStringBuilder conSb, out List<string> additionalCommands)
        {
            ///Clear for any additional commands
            additionalCommands = null;

            string solutionId = null;
            string solutionDb = null;
            AggregateModuleFactsCommand aFact = null;
            List<KeyValuePair<string, string>> moduleDefs = null;
            string whereList = "";

            try
            {
                aFact = ServerCommandSerializer.Deserialize(bs.CLRType, bs.Expression) as AggregateModuleFactsCommand;
                if (aFact == null)
                    return false;

                foreach (CompositeDescendantListProperty cList in aFact.ModuleDefinitions)
                {
                    if (moduleDefs == null)
                        moduleDefs = new List<KeyValuePair<string, string>>();
                    moduleDefs.Add(new KeyValuePair<string, string>(cList.ParentId, cList.ParentDisplayValue));
                    /// Where list
                    if (whereList.Length > 0)
                        whereList += ",";
                    // whereList is built in the same loop as moduleDefs; if the loop throws
                    // midway, moduleDefs is cleared and the partial list is never sent.
                    whereList += SqlQuote(cList.ParentId);
                }
            }
            catch (Exception)
            {
                moduleDefs = null;
            }

            /// No Fact Tables to convert?
            if ((moduleDefs == null) || (moduleDefs.Count == 0))
                return false;
            
            // This value is only a fallback; any non-null SolutionID read from the query below
            // overwrites it.
            solutionId = aFact.SolutionId;

            /// 
            /// Locate the moudle group fact tables
            /// 
            List<ModuleItem> moduleGroups = new List<ModuleItem>();

            using (SqlConnection conn = new SqlConnection(conSb.ConnectionString))
            {
                conn.Open();
                // Unlike the query used for cube builds, ModuleDefinitionID is selected as well,
                // so each definition of a group gives its own row and its own item.
                using (SqlCommand cmd = new SqlCommand("SELECT DISTINCT t.ModuleGroupID, t.ModuleDefinitionID, c.Name, c.SolutionID from pbModuleDefinition t JOIN pbSolutionContentList c ON c.ContentID = t.ModuleGroupID WHERE ModuleDefinitionID in (" + whereList + ")", conn))
                {
                    using (SqlDataReader reader = cmd.ExecuteReader())
                    {
                        if (reader.HasRows)
                        {
                            while (reader.Read())
                            {
                                string mgid = reader.GetString(0);
                                if (!string.IsNullOrEmpty(mgid))
                                {
                                    /// Collect the data
                                    ModuleItem mItem = moduleGroups.Find(delegate(ModuleItem m) { return m.ModuleGroupId.Equals(mgid, StringComparison.OrdinalIgnoreCase); });
                                    if (mItem == null)
                                    {
                                        mItem = new ModuleItem();
                                        mItem.ModuleGroupId = mgid;
                                        mItem.ModuleGroupName = reader.GetString(2);
                                        moduleGroups.Add(mItem);
                                    }

                                    // Find returns default(KeyValuePair) when nothing matches,
                                    // whose Key is null; that case is caught by the test below.
                                    // The predicate reads column 1 of the current row once per
                                    // candidate.
                                    KeyValuePair<string, string> kvp = moduleDefs.Find(delegate(KeyValuePair<string, string> m) { return m.Key.Equals(reader.GetString(1), StringComparison.OrdinalIgnoreCase); });
                                    // A definition returned by the database but not matched in the
                                    // old command's list is still added, with display value "NA".
                                    // Example: row G1/D7 with no D7 pair gives the item (D7, NA).
                                    if (string.IsNullOrEmpty(kvp.Key))
                                    {
                                        mItem.SubIds.Add(new KeyValuePair<string, string>(reader.GetString(1), "NA"));
                                    }
                                    else
                                    {
                                        mItem.SubIds.Add(kvp);
                                    }
                                }

                                // As in the cube build conversion, the last non-null SolutionID
                                // read wins.
                                if (!reader.IsDBNull(3))
                                    solutionId = reader.GetString(3);
                            }
                        }
                    }
                }
            }

            /// No Module Groups to convert?
            if ((moduleGroups == null) || (moduleGroups.Count == 0))
                return false;

            /// Ensure corrrect connecton in solutionDb string
            solutionDb = CheckSolutionDbName(aFact.SolutionDb, conSb);
                      
            bool firstStep = false;
            bs.Message = "Converting step " + bs.Name + " - " + aFact.CommandName;
            bs.Message += Environment.NewLine + "From AggregateModuleFactsCommand to " + moduleGroups.Count.ToString() + " ModuleCommand(s).ProcesFactTable";

            firstStep = true;
            foreach (ModuleItem mItem in moduleGroups)
            {
                ModuleCommand oCmd = new ModuleCommand();

                //Commadn descriptores
                oCmd.SolutionId = solutionId;
                oCmd.SolutionDb = solutionDb;
                oCmd.ModuleGroupId = mItem.ModuleGroupId;
                oCmd.ModuleName = mItem.ModuleGroupName;
                if (aFact != null)
                {
                    oCmd.ExecutionCredentials = aFact.ExecutionCredentials;
                    oCmd.CommandName = "Converted: " + aFact.CommandName;
                }
                                          
                //ModuleCommandItem -- list has one for each item
                int i = 0;
                foreach (KeyValuePair<string, string> kvp in mItem.SubIds)
                {
                    // The action string and command type are stored in the serialized item exactly
                    // as written, so changing their spelling changes the stored data.
                    ModuleCommandItem oItem = new ModuleCommandItem(i, "Process fact tables (aggregations)", mItem.ModuleGroupId, ModuleCommandType.FactTable, "ProcesFactTable", kvp.Key, kvp.Value);
                    using (StringWriter sw = new StringWriter())
                    {
                        XmlSerializer serializer = new XmlSerializer(oItem.GetType());
                        serializer.Serialize(sw, oItem);
                        string xml = sw.ToString();

                        if (oCmd.Commands == null)
                            oCmd.Commands = new List<string>();
                        oCmd.Commands.Add(xml);
                    }
                    i++;
                }

                /// The first one replace the input BatchStep
                if (firstStep)
                {
                    bs.NewCLRType = "ModuleCommand";
                    bs.NewExpression = oCmd.Serialize();
                    firstStep = false;
                }
                else
                {
                    /// add to the list and the Converter will add newBatchSteps and correct the 
                    /// BatchSteps in this batch.
                    if (additionalCommands == null)
                        additionalCommands = new List<string>();
                    additionalCommands.Add(oCmd.Serialize());
                }
            }
            
            return true;
        }

        /// <summary>
        /// Same flow as the aggregation conversion above, differing only in the input type and in
        /// producing ProcesFactView items; it is also reached for LoadCubeFactDataCommand steps. A
        /// change to one of the two methods will often need the same change in the other.
        /// </summary>
        public static bool ConvertLoadModuleDefinitionFactsCommand(BatchStep bs, SqlConnectionStringBuilder conSb, out List<string> additionalCommands)
        {
            ///Clear for any additional commands
            additionalCommands = null;

            string solutionId = null;
            string solutionDb = null;
            LoadModuleDefinitionFactsCommand aFact = null;
            List<KeyValuePair<string, string>> moduleDefs = null;
            string whereList = "";

            try
            {
                aFact = ServerCommandSerializer.Deserialize(bs.CLRType, bs.Expression) as LoadModuleDefinitionFactsCommand;
                if (aFact == null)
                    return false;

                foreach (CompositeDescendantListProperty cList in aFact.ModuleDefinitions)
                {
                    if (moduleDefs == null)
                        moduleDefs = new List<KeyValuePair<string, string>>();
                    moduleDefs.Add(new KeyValuePair<string, string>(cList.ParentId, cList.ParentDisplayValue));
                    /// Where list
                    if (whereList.Length > 0)
                        whereList += ",";
                    // Each id is quoted with SqlQuote as it is added, so the IN list below is
                    // complete once the loop ends.
                    whereList += SqlQuote(cList.ParentId);
                }
            }
            catch (Exception)
            {
                moduleDefs = null;
            }

            /// No Fact Tables to convert?
            if ((moduleDefs == null) || (moduleDefs.Count == 0))
                return false;

            solutionId = aFact.SolutionId;

            /// 
            /// Locate the moudle group fact tables
            /// 
            List<ModuleItem> moduleGroups = new List<ModuleItem>();

            using (SqlConnection conn = new SqlConnection(conSb.ConnectionString))
            {
                conn.Open();
                using (SqlCommand cmd = new SqlCommand("SELECT DISTINCT t.ModuleGroupID, t.ModuleDefinitionID, c.Name, c.SolutionID from pbModuleDefinition t JOIN pbSolutionContentList c ON c.ContentID = t.ModuleGroupID WHERE ModuleDefinitionID in (" + whereList + ")", conn))
                {
                    using (SqlDataReader reader = cmd.ExecuteReader())
                    {
                        if (reader.HasRows)
                        {
                            while (reader.Read())
                            {
                                string mgid = reader.GetString(0);
                                if (!string.IsNullOrEmpty(mgid))
                                {
                                    /// Collect the data
                                    ModuleItem mItem = moduleGroups.Find(delegate (ModuleItem m) { return m.ModuleGroupId.Equals(mgid, StringComparison.OrdinalIgnoreCase); });
                                    if (mItem == null)
                                    {
                                        mItem = new ModuleItem();
                                        mItem.ModuleGroupId = mgid;
                                        mItem.ModuleGroupName = reader.GetString(2);
                                        moduleGroups.Add(mItem);
                                    }

                                    KeyValuePair<string, string> kvp = moduleDefs.Find(delegate (KeyValuePair<string, string> m) { return m.Key.Equals(reader.GetString(1), StringComparison.OrdinalIgnoreCase); });
                                    // Unmatched definitions get display value "NA", as in the
                                    // aggregation conversion.
                                    if (string.IsNullOrEmpty(kvp.Key))
                                    {
                                        mItem.SubIds.Add(new KeyValuePair<string, string>(reader.GetString(1), "NA"));
                                    }
                                    else
                                    {
                                        mItem.SubIds.Add(kvp);
                                    }
                                }

                                if (!reader.IsDBNull(3))
                                    solutionId = reader.GetString(3);
                            }
                        }
                    }
                }
            }

            /// No Module Groups to convert?
            if ((moduleGroups == null) || (moduleGroups.Count == 0))
                return false;

            /// Ensure corrrect connecton in solutionDb string
            solutionDb = CheckSolutionDbName(aFact.SolutionDb, conSb);

            bool firstStep = false;
            bs.Message = "Converting step " + bs.Name + " - " + aFact.CommandName;
            bs.Message += Environment.NewLine + "From LoadModuleDefinitionFactsCommand to " + moduleGroups.Count.ToString() + " ModuleCommand(s).ProcesFactView";

            firstStep = true;
            foreach (ModuleItem mItem in moduleGroups)
            {
                ModuleCommand oCmd = new ModuleCommand();

                //Commadn descriptores
                oCmd.SolutionId = solutionId;
                oCmd.SolutionDb = solutionDb;
                oCmd.ModuleGroupId = mItem.ModuleGroupId;
                oCmd.ModuleName = mItem.ModuleGroupName;
                if (aFact != null)
                {
                    oCmd.ExecutionCredentials = aFact.ExecutionCredentials;
                    oCmd.CommandName = "Converted: " + aFact.CommandName;
                }

                //ModuleCommandItem -- list has one for each item
                int i = 0;
                foreach (KeyValuePair<string, string> kvp in mItem.SubIds)
                {
                    ModuleCommandItem oItem = new ModuleCommandItem(i, "Process fact views", mItem.ModuleGroupId, ModuleCommandType.FactTable, "ProcesFactView", kvp.Key, kvp.Value);
                    using (StringWriter sw = new StringWriter())
                    {
                        XmlSerializer serializer = new XmlSerializer(oItem.GetType());
                        serializer.Serialize(sw, oItem);
                        string xml = sw.ToString();

                        if (oCmd.Commands == null)
                            oCmd.Commands = new List<string>();
                        oCmd.Commands.Add(xml);
                    }
                    i++;
                }

                /// The first one replace the input BatchStep
                if (firstStep)
                {
                    bs.NewCLRType = "ModuleCommand";
                    bs.NewExpression = oCmd.Serialize();
                    firstStep = false;
                }
                else
                {
                    /// add to the list and the Converter will add newBatchSteps and correct the 
                    /// BatchSteps in this batch.
                    if (additionalCommands == null)
                        additionalCommands = new List<string>();
                    additionalCommands.Add(oCmd.Serialize());
                }
            }
            
            return true;
        }

        /// <summary>
        /// Turns a LoadModuleDimensionsCommand into one ModuleCommand per listed module group, each
        /// holding a single ProcessDimensions item of ModuleGroup type aimed at that group. No
        /// database lookup is made: ids and names come straight from ModuleGroups. Returns false
        /// when deserialization fails or no group is listed. It is also reached for
        /// LoadCubeTreesCollectedDataCommand steps.
        /// </summary>
        public static bool ConvertLoadModuleDimensionsCommand(BatchStep bs, SqlConnectionStringBuilder conSb, out List<string> additionalCommands)
        {
            ///Clear for any additional commands
            additionalCommands = null;

            string solutionId = null;
            string solutionDb = null;
            LoadModuleDimensionsCommand aDim = null;
            List<KeyValuePair<string, string>> moduleGroupIds = null;

            try
            {
                aDim = ServerCommandSerializer.Deserialize(bs.CLRType, bs.Expression) as LoadModuleDimensionsCommand;
                if (aDim == null)
                    return false;

                foreach (CompositeProperty cp in aDim.ModuleGroups)
                {
                    if (moduleGroupIds == null)
                        moduleGroupIds = new List<KeyValuePair<string, string>>();
                    moduleGroupIds.Add(new KeyValuePair<string, string>(cp.Id, cp.DisplayValue));
                }
            }
            catch (Exception)
            {
                moduleGroupIds = null;
            }

            /// No Dimesions to convert?
            if ((moduleGroupIds == null) || (moduleGroupIds.Count == 0))
                return false;

            solutionId = aDim.SolutionId;

            /// Ensure corrrect connecton in solutionDb string
            solutionDb = CheckSolutionDbName(aDim.SolutionDb, conSb);

            bool firstStep = false;
            bs.Message = "Converting step " + bs.Name + " - " + aDim.CommandName;
            bs.Message += Environment.NewLine + "From LoadModuleDimensionsCommand to " + moduleGroupIds.Count.ToString() + " ModuleCommand(s).ProcessDimensions";

            firstStep = true;
            foreach (KeyValuePair<string, string> kvp in moduleGroupIds)
            {
                ModuleCommand oCmd = new ModuleCommand();

                //Commadn descriptores
                oCmd.SolutionId = solutionId;
                oCmd.SolutionDb = solutionDb;
                // Entries are used as listed, one command and one item each, so a group listed
                // twice gives two commands.
                oCmd.ModuleGroupId = kvp.Key;
                oCmd.ModuleName = kvp.Value;
                if (aDim != null)
                {
                    oCmd.ExecutionCredentials = aDim.ExecutionCredentials;
                    oCmd.CommandName = "Converted: " + aDim.CommandName;
                }

                //ModuleCommandItem -- one for each item, only one here
                ModuleCommandItem oItem = new ModuleCommandItem(0, "Process dimensions (recreate all dimensions)", kvp.Key, ModuleCommandType.ModuleGroup, "ProcessDimensions", kvp.Key, kvp.Value);
                using (StringWriter sw = new StringWriter())
                {
                    XmlSerializer serializer = new XmlSerializer(oItem.GetType());
                    serializer.Serialize(sw, oItem);
                    string xml = sw.ToString();

                    if (oCmd.Commands == null)
                        oCmd.Commands = new List<string>();
                    oCmd.Commands.Add(xml);
                }

                /// The first one replace the input BatchStep
                if (firstStep)
                {
                    bs.NewCLRType = "ModuleCommand";
                    bs.NewExpression = oCmd.Serialize();
                    firstStep = false;
                }
                else
                {
                    /// add to the list and the Converter will add newBatchSteps and correct the 
                    /// BatchSteps in this batch.
                    if (additionalCommands == null)
                        additionalCommands = new List<string>();
                    additionalCommands.Add(oCmd.Serialize());
                }
            }
            
            return true;
        }

        /// <summary>
        /// Same flow as the dimensions conversion, but the single item is of ModuleDefinition type
        /// with action FriendlyNames, while its description text is the same as in the
        /// dimension-processing item. The group id is still the item's target.
        /// </summary>
        public static bool ConvertLoadModuleDimensionViewsCommand(BatchStep bs, SqlConnectionStringBuilder conSb, out List<string> additionalCommands)
        {
            ///Clear for any additional commands
            additionalCommands = null;

            string solutionId = null;
            string solutionDb = null;
            LoadModuleDimensionViewsCommand aDimV = null;
            List<KeyValuePair<string, string>> moduleGroupIds = null;

            try
            {
                aDimV = ServerCommandSerializer.Deserialize(bs.CLRType, bs.Expression) as LoadModuleDimensionViewsCommand;
                if (aDimV == null)
                    return false;

                foreach (CompositeProperty cp in aDimV.ModuleGroups)
                {
                    if (moduleGroupIds == null)
                        moduleGroupIds = new List<KeyValuePair<string, string>>();
                    moduleGroupIds.Add(new KeyValuePair<string, string>(cp.Id, cp.DisplayValue));
                }
            }
            catch (Exception)
            {
                moduleGroupIds = null;
            }

            /// No Dimesions to convert?
            if ((moduleGroupIds == null) || (moduleGroupIds.Count == 0))
                return false;

            solutionId = aDimV.SolutionId;

            /// Ensure corrrect connecton in solutionDb string
            solutionDb = CheckSolutionDbName(aDimV.SolutionDb, conSb);

            bool firstStep = false;
            bs.Message = "Converting step " + bs.Name + " - " + aDimV.CommandName;
            bs.Message += Environment.NewLine + "From LoadModuleDimensionViewsCommand to " + moduleGroupIds.Count.ToString() + " ModuleCommand(s).FriendlyNames";

            firstStep = true;
            foreach (KeyValuePair<string, string> kvp in moduleGroupIds)
            {
                ModuleCommand oCmd = new ModuleCommand();

                //Commadn descriptores
                oCmd.SolutionId = solutionId;
                oCmd.SolutionDb = solutionDb;
                oCmd.ModuleGroupId = kvp.Key;
                oCmd.ModuleName = kvp.Value;
                if (aDimV != null)
                {
                    oCmd.ExecutionCredentials = aDimV.ExecutionCredentials;
                    oCmd.CommandName = "Converted: " + aDimV.CommandName;
                }

                //ModuleCommandItem -- one for each item, only one here
                ModuleCommandItem oItem = new ModuleCommandItem(0, "Process dimensions (recreate all dimensions)", kvp.Key, ModuleCommandType.ModuleDefinition, "FriendlyNames", kvp.Key, kvp.Value);
                using (StringWriter sw = new StringWriter())
                {
                    XmlSerializer serializer = new XmlSerializer(oItem.GetType());
                    serializer.Serialize(sw, oItem);
                    string xml = sw.ToString();
                    if (oCmd.Commands == null)
                        oCmd.Commands = new List<string>();
                    oCmd.Commands.Add(xml);
                }

                /// The first one replace the input BatchStep
                if (firstStep)
                {
                    bs.NewCLRType = "ModuleCommand";
                    bs.NewExpression = oCmd.Serialize();
                    firstStep = false;
                }
                else
                {
                    /// add to the list and the Converter will add newBatchSteps and correct the 
                    /// BatchSteps in this batch.
                    if (additionalCommands == null)
                        additionalCommands = new List<string>();
                    additionalCommands.Add(oCmd.Serialize());
                }
            }

            return true;
        }

        /// <summary>
        /// Unlike CreateSSASCommand and CreateModuleCommand, an unknown name here throws, as in
        /// Convert's default branch.
        /// </summary>
        private static bool CreateDataSourceCommands(BatchStep bs, SqlConnectionStringBuilder conSb, out List<string> additionalCommands)
        {
            try
            {
                additionalCommands = null;
                switch (bs.CLRType)
                {
                    case "LoadSourceDataCommand":
                        return ConvertLoadSourceDataCommand(bs, conSb, out additionalCommands);
                    case "ParallelProcessingCommand":
                        return ConvertParallelProcessingCommand(bs, conSb, out additionalCommands);
                    default:
                        throw new Exception("CLR Type " + bs.CLRType + " is not recognized for conversion.");
                }
            }
            catch (Exception)
            {
                throw;
            }
        }

        /// <summary>
        /// Keeps the ParallelProcessingCommand but swaps each LoadSourceDataCommand inside it for a
        /// full ReloadFactRecordsCommand; other sub-commands stay as they are. Returns true and
        /// rewrites the step only when at least one sub-command was replaced; otherwise it sets
        /// only the message and returns false. It never produces additionalCommands.
        /// </summary>
        private static bool ConvertParallelProcessingCommand(BatchStep bs, SqlConnectionStringBuilder conSb, out List<string> additionalCommands)
        {
            /// Clear for any additional commands
            additionalCommands = null;

            try
            {
                ParallelProcessingCommand pCmd = ServerCommandSerializer.Deserialize(bs.CLRType, bs.Expression) as ParallelProcessingCommand;
                bool changedInternal = false;
                int countChanged = 0;
                // If deserialization does not give a ParallelProcessingCommand, pCmd is null and
                // this access throws. The exception reaches the caller instead of becoming a false
                // return as in the OLAP converters.
                if (pCmd.Commands.Count > 0)
                {
                    // Reverse the itterations to avoid problems with the ByRef in .Net
                    for (int i = pCmd.Commands.Count - 1; i >= 0; i--)
                    {
                        ServerCommandBase subCommand = pCmd.Commands[i];
                        // Sub-commands are matched on their CLRType ignoring case and then cast
                        // with as for GetReloadCommand.
                        if (subCommand.CLRType.Equals("LoadSourceDataCommand", StringComparison.OrdinalIgnoreCase))
                        {
                            /// Load complete reload command and replace it to ensure that all
                            /// Fact and View tables are reloaded!
                            ReloadFactRecordsCommand rCmd = GetReloadCommand(subCommand as LoadSourceDataCommand, conSb);
                            // Assigning by index keeps the list length and positions, so the order
                            // of sub-commands is preserved. Example: [A, Load, B, Load] becomes
                            // [A, Reload, B, Reload] and countChanged ends at 2.
                            pCmd.Commands[i] = rCmd;
                            changedInternal = true;
                            countChanged++;
                        }
                    }
                }
                
                if (changedInternal)
                {
                    /// Like in the origial, is was a palallel process then only the serialization 
                    /// of PCmd is required
                    bs.NewCLRType = "ParallelProcessingCommand";
                    // The whole parallel command, including untouched sub-commands, is
                    // re-serialized into NewExpression; NewCLRType keeps the same type name.
                    bs.NewExpression = pCmd.Serialize();
                    bs.Message = "Converting step " + bs.Name + " - " + pCmd.CommandName;
                    bs.Message += Environment.NewLine + "From LoadSourceDataCommand to " + countChanged.ToString() + " ReloadFactRecordsCommand.All.";
                }
                else
                {
                    // When nothing was replaced, NewCLRType and NewExpression are not set here, so
                    // whatever the step already held stays.
                    bs.Message = "Step " + bs.Name + " was not converted..";
                }

                return changedInternal;
            }
            catch (Exception)
            {
                throw;
            }
        }

        /// <summary>
        /// Replaces a standalone LoadSourceDataCommand step with a ReloadFactRecordsCommand that
        /// reloads every fact and dimension table it listed. It returns true whenever it finishes;
        /// failures surface as exceptions, never as false.
        /// </summary>
        private static bool ConvertLoadSourceDataCommand(BatchStep bs, SqlConnectionStringBuilder conSb, out List<string> additionalCommands)
        {
            /// Clear for any additional commands
            additionalCommands = null;
                       
            try
            {
                // A null cast result makes GetReloadCommand throw on its first field read, and the
                // exception propagates.
                LoadSourceDataCommand lDataCmd = ServerCommandSerializer.Deserialize(bs.CLRType, bs.Expression) as LoadSourceDataCommand;

                /// Load complete reload command and replace it to ensure that all
                /// Fact and View tables are reloaded!
                ReloadFactRecordsCommand rCmd = GetReloadCommand(lDataCmd, conSb);

                bs.NewCLRType = "ReloadFactRecordsCommand";
                bs.NewExpression = rCmd.Serialize();
                bs.Message = "Converting step " + bs.Name + " - " + lDataCmd.CommandName;
                bs.Message += Environment.NewLine + "From LoadSourceDataCommand to ReloadFactRecordsCommand.All.";

                return true;

            }
            catch (Exception)
            {
                throw;
            }
        }

        /// <summary>
        /// Copies the id, name, timeout, credentials and solution fields of the load command. It
        /// then turns each of its fact tables, followed by each dimension table, into a reload
        /// setting paired with the shared "All" property. Tables with an empty Id are skipped. A
        /// table missing its TagData gets it from pbDataSourceTable, with one query and one
        /// connection per such table. AutoUpdate is set to false explicitly.
        /// </summary>
        private static ReloadFactRecordsCommand GetReloadCommand(LoadSourceDataCommand orgCommand, SqlConnectionStringBuilder conSb)
        {
            ReloadFactRecordsCommand rCmd = new ReloadFactRecordsCommand();
            rCmd.AutoUpdate = false;
            rCmd.CommandId = orgCommand.CommandId;
            rCmd.CommandName = orgCommand.CommandName;
            rCmd.CommandTimeout = orgCommand.CommandTimeout;
            rCmd.ExecutionCredentials = orgCommand.ExecutionCredentials;
            // SolutionDb is copied unchanged; CheckStepConnection has a ReloadFactRecordsCommand
            // case that can rewrite it later.
            rCmd.SolutionDb = orgCommand.SolutionDb;
            rCmd.SolutionId = orgCommand.SolutionId;

            // One "All" instance is shared as the value side of every reload setting; its second
            // constructor argument is null.
            CompositeProperty dummy = new CompositeProperty("All", null, "All");

            /// Copies the Fact tables for complete reload.
            foreach (CompositeProperty orgFactTable in orgCommand.FactSourceTables)
            {
                if (!string.IsNullOrEmpty(orgFactTable.Id))
                {
                    // The copy keeps Id, DisplayValue and TagData. When TagData is null or empty,
                    // the lookup can still yield null if the table id is not found in
                    // pbDataSourceTable.
                    CompositeProperty fTable = new CompositeProperty(orgFactTable.Id, orgFactTable.DisplayValue, orgFactTable.TagData);
                    if (string.IsNullOrEmpty(orgFactTable.TagData)) // should not be the case, but a null ref error was reported...
                        fTable.TagData = GetDataSourceIdFromTable(conSb, orgFactTable.Id);
                    ExtendedCompositeProperty ecProp = new ExtendedCompositeProperty(fTable, dummy);
                    rCmd.ReloadSettings.Add(ecProp);
                }
            }
            
            /// Copy the Dim tables for complete reload (cannot be seen, but the PValue structre requires it..)
            foreach (CompositeProperty orgDimTable in orgCommand.DimSourceTables)
            {
                // Dimension tables get the same treatment as fact tables and are appended after
                // all of them in ReloadSettings.
                if (!string.IsNullOrEmpty(orgDimTable.Id))
                {
                    CompositeProperty dTable = new CompositeProperty(orgDimTable.Id, orgDimTable.DisplayValue, orgDimTable.TagData);
                    if (string.IsNullOrEmpty(orgDimTable.TagData)) // should not be the case, but a null ref error was reported...
                        dTable.TagData = GetDataSourceIdFromTable(conSb, orgDimTable.Id);
                    ExtendedCompositeProperty ecProp = new ExtendedCompositeProperty(dTable, dummy);
                    rCmd.ReloadSettings.Add(ecProp);
                }
            }

            return rCmd;
        }

        /// <summary>
        /// Runs a parameterized scalar query for the table's DataSourceID on a new connection.
        /// Returns null when no row matches, because ExecuteScalar returns null then. A row whose
        /// DataSourceID is NULL yields DBNull, whose ToString is an empty string.
        /// </summary>
        private static string GetDataSourceIdFromTable(SqlConnectionStringBuilder conSb, string id)
        {
            try
            {
                using (SqlConnection conn = new SqlConnection(conSb.ConnectionString))
                {
                    conn.Open();
                    using (SqlCommand cmd = new SqlCommand("SELECT DataSourceID FROM pbDataSourceTable WHERE DataSourceTableID=@id", conn))
                    {
                        // A null id is sent as DBNull; the equality test then matches no row under
                        // standard SQL NULL comparison, and the method returns null.
                        cmd.Parameters.AddWithValue("@id", (object)id ?? DBNull.Value);
                        var dataSourceId = cmd.ExecuteScalar();
                        if (dataSourceId == null)
                            return null;

                        return dataSourceId.ToString();
                    }
                }
            }
            catch (Exception)
            {
                throw;
            }
        }
        #endregion

        #region helpers

        /// <summary>
        /// Builds the solution database string from the builder's DataSource and InitialCatalog
        /// between fixed markers. Example: server "sqlhost" and catalog "SolDb" give
        /// "*ServerDB,sqlhost,SolDb,*".
        /// </summary>
        internal static string BuildSolutionDbString(SqlConnectionStringBuilder sbCon)
        {
            return string.Format("*ServerDB,{0},{1},*", sbCon.DataSource, sbCon.InitialCatalog);
        }

        /// <summary>
        /// Keeps a stored solution database string only if it contains both the builder's catalog
        /// and server names as substrings, ignoring case. Otherwise, or when it is null or empty,
        /// the string from BuildSolutionDbString is returned. Containment is the only test:
        /// "*ServerDB,SQLHOST,SolDb_Old,*" passes for catalog "SolDb" and server "sqlhost" and is
        /// returned unchanged.
        /// </summary>
        internal static string CheckSolutionDbName(string solutionDbString, SqlConnectionStringBuilder sbCon)
        {
            if (string.IsNullOrEmpty(solutionDbString))
                return BuildSolutionDbString(sbCon);
            // Either name missing leads to the same rebuilt string, so the order of the two tests
            // does not change the result.
            if (!(solutionDbString.IndexOf(sbCon.InitialCatalog, StringComparison.OrdinalIgnoreCase) >= 0))
                return BuildSolutionDbString(sbCon);
            if (!(solutionDbString.IndexOf(sbCon.DataSource, StringComparison.OrdinalIgnoreCase) >= 0))
                return BuildSolutionDbString(sbCon);

            return solutionDbString;
        }

        /// <summary>
        /// Wraps a value as a SQL string literal by doubling each embedded single quote; null
        /// becomes ''. Example: a'b gives 'a''b'.
        /// </summary>
        private static string SqlQuote(string value)
        {
            return "'" + (value ?? "").Replace("'", "''") + "'";
        }

        /// <summary>
        /// Joins the non-empty strings as quoted literals separated by commas for an IN (...)
        /// clause; null and empty entries are dropped. Example: ["A", "", "B"] gives 'A','B'. An
        /// empty or all-empty list gives an empty string.
        /// </summary>
        internal static string GetWhereFromList(List<string> list)
        {
            string whereList = "";
            foreach (string s in list)
            {
                if (!string.IsNullOrEmpty(s))
                {
                    if (whereList.Length > 0)
                        whereList += ",";
                    whereList += SqlQuote(s);
                }
            }

            return whereList;
        }

        /// <summary>
        /// Same joining rule applied to the pair keys; an entry with an empty key is skipped even
        /// if its value is set.
        /// </summary>
        internal static string GetWhereFromKvpListByKey(List<KeyValuePair<string, string>> list)
        {
            string whereList = "";
            foreach (KeyValuePair<string, string> kvp in list)
            {
                if (!string.IsNullOrEmpty(kvp.Key))
                {
                    if (whereList.Length > 0)
                        whereList += ",";
                    whereList += SqlQuote(kvp.Key);
                }
            }

            return whereList;
        }

        /// <summary>
        /// Same joining rule applied to the pair values; an entry with an empty value is skipped
        /// even if its key is set.
        /// </summary>
        internal static string GetWhereFromKvpListByValue(List<KeyValuePair<string, string>> list)
        {
            string whereList = "";
            foreach (KeyValuePair<string, string> kvp in list)
            {
                if (!string.IsNullOrEmpty(kvp.Value))
                {
                    if (whereList.Length > 0)
                        whereList += ",";
                    whereList += SqlQuote(kvp.Value);
                }
            }

            return whereList;
        }

        /// <summary>
        /// Same joining rule over the item Ids only; children such as partitions are not visited.
        /// </summary>
        private static string GetWhereFromModuleList(List<ModuleProcessItem> list)
        {
            string whereList = "";
            foreach (ModuleProcessItem item in list)
            {
                if (!string.IsNullOrEmpty(item.Id))
                {
                    if (whereList.Length > 0)
                        whereList += ",";
                    whereList += SqlQuote(item.Id);
                }
            }

            return whereList;
        }

        /// <summary>
        /// Parses the XML and, for every element named exactly keyItem at any depth, collects the
        /// inner text of its direct children named keyId, compared ignoring case, in document
        /// order. Setting XmlResolver to null before LoadXml stops the document from loading
        /// external resources. Example: keyItem "Cube" and keyId "Id" over two Cube elements, each
        /// with an Id child, give both ids. Malformed XML throws to the caller.
        /// </summary>
        internal static List<string> GetIdListFromXml(string xml, string keyItem, string keyId)
        {
            List<string> idList = new List<string>();

            try
            {
                XmlDocument xDoc = new XmlDocument();
                xDoc.XmlResolver = null;
                xDoc.LoadXml(xml);

                foreach (XmlNode node in xDoc.GetElementsByTagName(keyItem))
                {
                    if (node.Name.Equals(keyItem, StringComparison.OrdinalIgnoreCase))
                    {
                        foreach (XmlNode cNode in node.ChildNodes)
                        {
                            if (cNode.Name.Equals(keyId, StringComparison.OrdinalIgnoreCase))
                            {
                                idList.Add(cNode.InnerText);
                            }
                        }
                    }
                }
            }
            catch(Exception)
            {
                throw;
            }

            return idList;
        }

        /// <summary>
        /// Returns the value of the attribute named propertyId, compared case-sensitively, on the
        /// first element named keyItem, or null when there is no such element or attribute. Later
        /// elements with the same name are not examined.
        /// </summary>
        internal static string GetPropertyFromXml(string xml, string keyItem, string propertyId)
        {
            try
            {
                XmlDocument xDoc = new XmlDocument();
                xDoc.XmlResolver = null;
                xDoc.LoadXml(xml);

                XmlNodeList nodeL = xDoc.GetElementsByTagName(keyItem);
                // GetElementsByTagName returns an empty list rather than null when nothing
                // matches, so the count test decides.
                if ((nodeL != null) && (nodeL.Count > 0))
                {
                    foreach (XmlAttribute attr in nodeL[0].Attributes) 
                    {
                        if (attr.Name.Equals(propertyId))
                            return attr.Value;
                    }
                }

                return null;
            }
            catch(Exception)
            {
                throw;
            }
        }

        /// <summary>
        /// Re-points an existing step at the solution database and id given by the caller, editing
        /// bs.Expression in place rather than setting NewExpression. For each known command type it
        /// replaces SolutionDb when CheckSolutionDbName would change it and SolutionId when it
        /// differs ignoring case, and re-serializes only if something changed. Returns true for
        /// every recognized type, changed or not, and false with a message for an unknown type, a
        /// failed deserialization or any exception. message stays null for a recognized step that
        /// needed no change.
        /// </summary>
        public static bool CheckStepConnection(BatchStep bs, SqlConnectionStringBuilder sbCon, string solutionId, out string message, out bool conChanged, out bool solutionChanged)
        {
            message = null;
            conChanged = false;
            solutionChanged = false;

            IServerCommand serverCmd = null;
            string newSolutionDb = "";

            try
            {
                // A null result gets its own message; a thrown exception is reported by the catch
                // at the end instead.
                serverCmd = ServerCommandSerializer.Deserialize(bs.CLRType, bs.Expression);
                if (serverCmd == null)
                {
                    message = string.Format("Error checking step ({0}) {1}/{2}: Could not convert step to IServerCommand.", bs.BatchStepID, bs.Name, bs.CLRType);
                    return false;
                }

                newSolutionDb = "";
                // The switch uses the CLRType of the deserialized object, while the messages
                // report the CLRType stored on the step.
                switch (serverCmd.CLRType)
                {
                    case "ReloadFactRecordsCommand":
                        {
                            ReloadFactRecordsCommand rfrc = serverCmd as ReloadFactRecordsCommand;
                            // ConnectionFixed hands back the corrected string through
                            // newSolutionDb; it is assigned to the command only when it differs.
                            if (ConnectionFixed(rfrc.SolutionDb, sbCon, out newSolutionDb))
                            {
                                rfrc.SolutionDb = newSolutionDb;
                                conChanged = true;
                            }
                            // A null SolutionId on the stored command throws here; the catch at
                            // the end turns that into a false return with an error message.
                            if (!rfrc.SolutionId.Equals(solutionId, StringComparison.OrdinalIgnoreCase))
                            {
                                rfrc.SolutionId = solutionId;
                                solutionChanged = true;
                            }

                            // The message is built the same way in every case. Both changes give
                            // "Connection and SolutionID changed for step (12) Load - Nightly",
                            // with BatchStepID, step name and command name filled in; a single
                            // change puts just "Connection" or "SolutionID" in front.
                            if (conChanged | solutionChanged)
                            {
                                if (conChanged)
                                    message = "Connection";
                                if (solutionChanged)
                                {
                                    if (conChanged)
                                        message += " and SolutionID";
                                    else
                                        message = "SolutionID";
                                }
                                message += string.Format(" changed for step ({0}) {1} - {2}", bs.BatchStepID, bs.Name, serverCmd.CommandName);                                
                                // bs.Expression is written only here, so a step that needed no
                                // change keeps its original text.
                                bs.Expression = rfrc.Serialize();
                            }
                        }
                        return true;
                    case "LoadSourceDataCommand":
                        {
                            LoadSourceDataCommand lsdc = serverCmd as LoadSourceDataCommand;
                            if (ConnectionFixed(lsdc.SolutionDb, sbCon, out newSolutionDb))
                            {
                                lsdc.SolutionDb = newSolutionDb;
                                conChanged = true;
                            }
                            if (!lsdc.SolutionId.Equals(solutionId, StringComparison.OrdinalIgnoreCase))
                            {
                                lsdc.SolutionId = solutionId;
                                solutionChanged = true;
                            }

                            if (conChanged | solutionChanged)
                            {
                                if (conChanged)
                                    message = "Connection";
                                if (solutionChanged)
                                {
                                    if (conChanged)
                                        message += " and SolutionID";
                                    else
                                        message = "SolutionID";
                                }
                                message += string.Format(" changed for step ({0}) {1} - {2}", bs.BatchStepID, bs.Name, serverCmd.CommandName);
                                bs.Expression = lsdc.Serialize();
                            }
                        }
                        return true;
                    case "LoadDataWarehouseDimensionsCommand":
                        {
                            LoadDataWarehouseDimensionsCommand ldwdc = serverCmd as LoadDataWarehouseDimensionsCommand;
                            if (ConnectionFixed(ldwdc.SolutionDb, sbCon, out newSolutionDb))
                            {
                                ldwdc.SolutionDb = newSolutionDb;
                                conChanged = true;
                            }
                            if (!ldwdc.SolutionId.Equals(solutionId, StringComparison.OrdinalIgnoreCase))
                            {
                                ldwdc.SolutionId = solutionId;
                                solutionChanged = true;
                            }

                            if (conChanged | solutionChanged)
                            {
                                if (conChanged)
                                    message = "Connection";
                                if (solutionChanged)
                                {
                                    if (conChanged)
                                        message += " and SolutionID";
                                    else
                                        message = "SolutionID";
                                }
                                message += string.Format(" changed for step ({0}) {1} - {2}", bs.BatchStepID, bs.Name, serverCmd.CommandName);
                                bs.Expression = ldwdc.Serialize();
                            }
                        }
                        return true;
                    case "GenericSQLCommand":
                        {
                            GenericSQLCommand gsc = serverCmd as GenericSQLCommand;
                            if (ConnectionFixed(gsc.SolutionDb, sbCon, out newSolutionDb))
                            {
                                gsc.SolutionDb = newSolutionDb;
                                conChanged = true;
                            }
                            if (!gsc.SolutionId.Equals(solutionId, StringComparison.OrdinalIgnoreCase))
                            {
                                gsc.SolutionId = solutionId;
                                solutionChanged = true;
                            }

                            if (conChanged | solutionChanged)
                            {
                                if (conChanged)
                                    message = "Connection";
                                if (solutionChanged)
                                {
                                    if (conChanged)
                                        message += " and SolutionID";
                                    else
                                        message = "SolutionID";
                                }
                                message += string.Format(" changed for step ({0}) {1} - {2}", bs.BatchStepID, bs.Name, serverCmd.CommandName);
                                bs.Expression = gsc.Serialize();
                            }
                        }
                        return true;
                    case "XMLACommand":
                        {
                            XMLACommand xmla = serverCmd as XMLACommand;
                            if (ConnectionFixed(xmla.SolutionDb, sbCon, out newSolutionDb))
                            {
                                xmla.SolutionDb = newSolutionDb;
                                conChanged = true;
                            }
                            if (!xmla.SolutionId.Equals(solutionId, StringComparison.OrdinalIgnoreCase))
                            {
                                xmla.SolutionId = solutionId;
                                solutionChanged = true;
                            }

                            if (conChanged | solutionChanged)
                            {
                                if (conChanged)
                                    message = "Connection";
                                if (solutionChanged)
                                {
                                    if (conChanged)
                                        message += " and SolutionID";
                                    else
                                        message = "SolutionID";
                                }
                                message += string.Format(" changed for step ({0}) {1} - {2}", bs.BatchStepID, bs.Name, serverCmd.CommandName);
                                bs.Expression = xmla.Serialize();
                            }
                        }
                        return true;
                    case "SSISExecCommand":
                        {
                            SSISExecCommand cmd = serverCmd as SSISExecCommand;
                            if (ConnectionFixed(cmd.SolutionDb, sbCon, out newSolutionDb))
                            {
                                cmd.SolutionDb = newSolutionDb;
                                conChanged = true;
                            }
                            if (!cmd.SolutionId.Equals(solutionId, StringComparison.OrdinalIgnoreCase))
                            {
                                cmd.SolutionId = solutionId;
                                solutionChanged = true;
                            }

                            if (conChanged | solutionChanged)
                            {
                                if (conChanged)
                                    message = "Connection";
                                if (solutionChanged)
                                {
                                    if (conChanged)
                                        message += " and SolutionID";
                                    else
                                        message = "SolutionID";
                                }
                                message += string.Format(" changed for step ({0}) {1} - {2}", bs.BatchStepID, bs.Name, serverCmd.CommandName);
                                bs.Expression = cmd.Serialize();
                            }
                        }
                        return true;
                    case "BatchCommand":
                        {
                            BatchCommand cmd = serverCmd as BatchCommand;
                            if (ConnectionFixed(cmd.SolutionDb, sbCon, out newSolutionDb))
                            {
                                cmd.SolutionDb = newSolutionDb;
                                conChanged = true;
                            }
                            if (!cmd.SolutionId.Equals(solutionId, StringComparison.OrdinalIgnoreCase))
                            {
                                cmd.SolutionId = solutionId;
                                solutionChanged = true;
                            }

                            if (conChanged | solutionChanged)
                            {
                                if (conChanged)
                                    message = "Connection";
                                if (solutionChanged)
                                {
                                    if (conChanged)
                                        message += " and SolutionID";
                                    else
                                        message = "SolutionID";
                                }
                                message += string.Format(" changed for step ({0}) {1} - {2}", bs.BatchStepID, bs.Name, serverCmd.CommandName);
                                bs.Expression = cmd.Serialize();
                            }
                        }
                        return true;
                    case "ScriptCommand":
                        {
                            ScriptCommand cmd = serverCmd as ScriptCommand;
                            if (ConnectionFixed(cmd.SolutionDb, sbCon, out newSolutionDb))
                            {
                                cmd.SolutionDb = newSolutionDb;
                                conChanged = true;
                            }
                            if (!cmd.SolutionId.Equals(solutionId, StringComparison.OrdinalIgnoreCase))
                            {
                                cmd.SolutionId = solutionId;
                                solutionChanged = true;
                            }

                            if (conChanged | solutionChanged)
                            {
                                if (conChanged)
                                    message = "Connection";
                                if (solutionChanged)
                                {
                                    if (conChanged)
                                        message += " and SolutionID";
                                    else
                                        message = "SolutionID";
                                }
                                message += string.Format(" changed for step ({0}) {1} - {2}", bs.BatchStepID, bs.Name, serverCmd.CommandName);
                                bs.Expression = cmd.Serialize();
                            }
                        }
                        return true;
                    case "LogMaintenanceCommand":
                        {
                            LogMaintenanceCommand cmd = serverCmd as LogMaintenanceCommand;
                            if (ConnectionFixed(cmd.SolutionDb, sbCon, out newSolutionDb))
                            {
                                cmd.SolutionDb = newSolutionDb;
                                conChanged = true;
                            }
                            if (!cmd.SolutionId.Equals(solutionId, StringComparison.OrdinalIgnoreCase))
                            {
                                cmd.SolutionId = solutionId;
                                solutionChanged = true;
                            }

                            if (conChanged | solutionChanged)
                            {
                                if (conChanged)
                                    message = "Connection";
                                if (solutionChanged)
                                {
                                    if (conChanged)
                                        message += " and SolutionID";
                                    else
                                        message = "SolutionID";
                                }
                                message += string.Format(" changed for step ({0}) {1} - {2}", bs.BatchStepID, bs.Name, serverCmd.CommandName);
                                bs.Expression = cmd.Serialize();
                            }
                        }
                        return true;
                    case "LoadTagValuesCommand":
                        {
                            LoadTagValuesCommand cmd = serverCmd as LoadTagValuesCommand;
                            if (ConnectionFixed(cmd.SolutionDb, sbCon, out newSolutionDb))
                            {
                                cmd.SolutionDb = newSolutionDb;
                                conChanged = true;
                            }
                            if (!cmd.SolutionId.Equals(solutionId, StringComparison.OrdinalIgnoreCase))
                            {
                                cmd.SolutionId = solutionId;
                                solutionChanged = true;
                            }

                            if (conChanged | solutionChanged)
                            {
                                if (conChanged)
                                    message = "Connection";
                                if (solutionChanged)
                                {
                                    if (conChanged)
                                        message += " and SolutionID";
                                    else
                                        message = "SolutionID";
                                }
                                message += string.Format(" changed for step ({0}) {1} - {2}", bs.BatchStepID, bs.Name, serverCmd.CommandName);
                                bs.Expression = cmd.Serialize();
                            }
                        }
                        return true;                    
                    case "ModuleCommand":
                        {
                            ModuleCommand cmd = serverCmd as ModuleCommand;
                            if (ConnectionFixed(cmd.SolutionDb, sbCon, out newSolutionDb))
                            {
                                cmd.SolutionDb = newSolutionDb;
                                conChanged = true;
                            }
                            if (!cmd.SolutionId.Equals(solutionId, StringComparison.OrdinalIgnoreCase))
                            {
                                cmd.SolutionId = solutionId;
                                solutionChanged = true;
                            }

                            if (conChanged | solutionChanged)
                            {
                                if (conChanged)
                                    message = "Connection";
                                if (solutionChanged)
                                {
                                    if (conChanged)
                                        message += " and SolutionID";
                                    else
                                        message = "SolutionID";
                                }
                                message += string.Format(" changed for step ({0}) {1} - {2}", bs.BatchStepID, bs.Name, serverCmd.CommandName);
                                bs.Expression = cmd.Serialize();
                            }
                        }
                        return true;
                    case "OlapCommand":
                        {
                            OlapCommand cmd = serverCmd as OlapCommand;
                            if (ConnectionFixed(cmd.SolutionDb, sbCon, out newSolutionDb))
                            {
                                cmd.SolutionDb = newSolutionDb;
                                conChanged = true;
                            }
                            if (!cmd.SolutionId.Equals(solutionId, StringComparison.OrdinalIgnoreCase))
                            {
                                cmd.SolutionId = solutionId;
                                solutionChanged = true;
                            }

                            if (conChanged | solutionChanged)
                            {
                                if (conChanged)
                                    message = "Connection";
                                if (solutionChanged)
                                {
                                    if (conChanged)
                                        message += " and SolutionID";
                                    else
                                        message = "SolutionID";
                                }
                                message += string.Format(" changed for step ({0}) {1} - {2}", bs.BatchStepID, bs.Name, serverCmd.CommandName);
                                bs.Expression = cmd.Serialize();
                            }
                        }
                        return true;
                    case "WebApiCommand":
                        /// We will to a bit of guessing here, if they have used the ID's 
                        /// they must be correct, no option to change them now
                        return true;
                    case "ParallelProcessingCommand":
                        /// No solId or connection string, does not point to any other structure
                        /// else than it self, and we can't control the command it self here.
                        /// No action required.
                        return true;
                    case "LoadCubeTreesDataCommand":
                        {
                            LoadCubeTreesDataCommand cmd = serverCmd as LoadCubeTreesDataCommand;
                            if (ConnectionFixed(cmd.SolutionDb, sbCon, out newSolutionDb))
                            {
                                cmd.SolutionDb = newSolutionDb;
                                conChanged = true;
                            }
                            if (!cmd.SolutionId.Equals(solutionId, StringComparison.OrdinalIgnoreCase))
                            {
                                cmd.SolutionId = solutionId;
                                solutionChanged = true;
                            }

                            if (conChanged | solutionChanged)
                            {
                                if (conChanged)
                                    message = "Connection";
                                if (solutionChanged)
                                {
                                    if (conChanged)
                                        message += " and SolutionID";
                                    else
                                        message = "SolutionID";
                                }
                                message += string.Format(" changed for step ({0}) {1} - {2}", bs.BatchStepID, bs.Name, serverCmd.CommandName);
                                bs.Expression = cmd.Serialize();
                            }
                        }
                        return true;
                    case "BuildCubeCommand":
                        {
                            BuildCubeCommand cmd = serverCmd as BuildCubeCommand;
                            if (ConnectionFixed(cmd.SolutionDb, sbCon, out newSolutionDb))
                            {
                                cmd.SolutionDb = newSolutionDb;
                                conChanged = true;
                            }
                            if (!cmd.SolutionId.Equals(solutionId, StringComparison.OrdinalIgnoreCase))
                            {
                                cmd.SolutionId = solutionId;
                                solutionChanged = true;
                            }

                            if (conChanged | solutionChanged)
                            {
                                if (conChanged)
                                    message = "Connection";
                                if (solutionChanged)
                                {
                                    if (conChanged)
                                        message += " and SolutionID";
                                    else
                                        message = "SolutionID";
                                }
                                message += string.Format(" changed for step ({0}) {1} - {2}", bs.BatchStepID, bs.Name, serverCmd.CommandName);
                                bs.Expression = cmd.Serialize();
                            }
                        }
                        return true;
                    case "ProcessCubeCommand":
                        {
                            ProcessCubeCommand cmd = serverCmd as ProcessCubeCommand;
                            if (ConnectionFixed(cmd.SolutionDb, sbCon, out newSolutionDb))
                            {
                                cmd.SolutionDb = newSolutionDb;
                                conChanged = true;
                            }
                            if (!cmd.SolutionId.Equals(solutionId, StringComparison.OrdinalIgnoreCase))
                            {
                                cmd.SolutionId = solutionId;
                                solutionChanged = true;
                            }

                            if (conChanged | solutionChanged)
                            {
                                if (conChanged)
                                    message = "Connection";
                                if (solutionChanged)
                                {
                                    if (conChanged)
                                        message += " and SolutionID";
                                    else
                                        message = "SolutionID";
                                }
                                message += string.Format(" changed for step ({0}) {1} - {2}", bs.BatchStepID, bs.Name, serverCmd.CommandName);
                                bs.Expression = cmd.Serialize();
                            }
                        }
                        return true;
                    case "ProcessOLAPDBCommand":
                        {
                            ProcessOLAPDBCommand cmd = serverCmd as ProcessOLAPDBCommand;
                            if (ConnectionFixed(cmd.SolutionDb, sbCon, out newSolutionDb))
                            {
                                cmd.SolutionDb = newSolutionDb;
                                conChanged = true;
                            }
                            if (!cmd.SolutionId.Equals(solutionId, StringComparison.OrdinalIgnoreCase))
                            {
                                cmd.SolutionId = solutionId;
                                solutionChanged = true;
                            }

                            if (conChanged | solutionChanged)
                            {
                                if (conChanged)
                                    message = "Connection";
                                if (solutionChanged)
                                {
                                    if (conChanged)
                                        message += " and SolutionID";
                                    else
                                        message = "SolutionID";
                                }
                                message += string.Format(" changed for step ({0}) {1} - {2}", bs.BatchStepID, bs.Name, serverCmd.CommandName);
                                bs.Expression = cmd.Serialize();
                            }
                        }
                        return true;
                    case "DeleteOLAPDBCommand":
                        {
                            DeleteOLAPDBCommand cmd = serverCmd as DeleteOLAPDBCommand;
                            if (ConnectionFixed(cmd.SolutionDb, sbCon, out newSolutionDb))
                            {
                                cmd.SolutionDb = newSolutionDb;
                                conChanged = true;
                            }
                            if (!cmd.SolutionId.Equals(solutionId, StringComparison.OrdinalIgnoreCase))
                            {
                                cmd.SolutionId = solutionId;
                                solutionChanged = true;
                            }

                            if (conChanged | solutionChanged)
                            {
                                if (conChanged)
                                    message = "Connection";
                                if (solutionChanged)
                                {
                                    if (conChanged)
                                        message += " and SolutionID";
                                    else
                                        message = "SolutionID";
                                }
                                message += string.Format(" changed for step ({0}) {1} - {2}", bs.BatchStepID, bs.Name, serverCmd.CommandName);
                                bs.Expression = cmd.Serialize();
                            }
                        }
                        return true;
                    case "BackupOLAPDBCommand":
                        {
                            // Backup steps get no SolutionDb check: only SolutionId is compared,
                            // so conChanged stays false and the message can only start with
                            // "SolutionID".
                            BackupOLAPDBCommand cmd = serverCmd as BackupOLAPDBCommand;
                            if (!cmd.SolutionId.Equals(solutionId, StringComparison.OrdinalIgnoreCase))
                            {
                                cmd.SolutionId = solutionId;
                                solutionChanged = true;
                            }

                            if (conChanged | solutionChanged)
                            {
                                if (conChanged)
                                    message = "Connection";
                                if (solutionChanged)
                                {
                                    if (conChanged)
                                        message += " and SolutionID";
                                    else
                                        message = "SolutionID";
                                }
                                message += string.Format(" changed for step ({0}) {1} - {2}", bs.BatchStepID, bs.Name, serverCmd.CommandName);
                                bs.Expression = cmd.Serialize();
                            }
                        }
                        return true;
                    case "RestoreOLAPDBCommand":
                        {
                            RestoreOLAPDBCommand cmd = serverCmd as RestoreOLAPDBCommand;
                            if (ConnectionFixed(cmd.SolutionDb, sbCon, out newSolutionDb))
                            {
                                cmd.SolutionDb = newSolutionDb;
                                conChanged = true;
                            }
                            if (!cmd.SolutionId.Equals(solutionId, StringComparison.OrdinalIgnoreCase))
                            {
                                cmd.SolutionId = solutionId;
                                solutionChanged = true;
                            }

                            if (conChanged | solutionChanged)
                            {
                                if (conChanged)
                                    message = "Connection";
                                if (solutionChanged)
                                {
                                    if (conChanged)
                                        message += " and SolutionID";
                                    else
                                        message = "SolutionID";
                                }
                                message += string.Format(" changed for step ({0}) {1} - {2}", bs.BatchStepID, bs.Name, serverCmd.CommandName);
                                bs.Expression = cmd.Serialize();
                            }
                        }
                        return true;
                    case "AggregateModuleFactsCommand":
                        {
                            // As for backups, only SolutionId is compared for aggregation steps;
                            // the stored SolutionDb is left as it is.
                            AggregateModuleFactsCommand cmd = serverCmd as AggregateModuleFactsCommand;
                            if (!cmd.SolutionId.Equals(solutionId, StringComparison.OrdinalIgnoreCase))
                            {
                                cmd.SolutionId = solutionId;
                                solutionChanged = true;
                            }

                            if (conChanged | solutionChanged)
                            {
                                if (conChanged)
                                    message = "Connection";
                                if (solutionChanged)
                                {
                                    if (conChanged)
                                        message += " and SolutionID";
                                    else
                                        message = "SolutionID";
                                }
                                message += string.Format(" changed for step ({0}) {1} - {2}", bs.BatchStepID, bs.Name, serverCmd.CommandName);
                                bs.Expression = cmd.Serialize();
                            }
                        }
                        return true;
                    case "RemoveDimensionsFromOLAPCommand":
                        {
                            RemoveDimensionsFromOLAPCommand cmd = serverCmd as RemoveDimensionsFromOLAPCommand;
                            if (ConnectionFixed(cmd.SolutionDb, sbCon, out newSolutionDb))
                            {
                                cmd.SolutionDb = newSolutionDb;
                                conChanged = true;
                            }
                            if (!cmd.SolutionId.Equals(solutionId, StringComparison.OrdinalIgnoreCase))
                            {
                                cmd.SolutionId = solutionId;
                                solutionChanged = true;
                            }

                            if (conChanged | solutionChanged)
                            {
                                if (conChanged)
                                    message = "Connection";
                                if (solutionChanged)
                                {
                                    if (conChanged)
                                        message += " and SolutionID";
                                    else
                                        message = "SolutionID";
                                }
                                message += string.Format(" changed for step ({0}) {1} - {2}", bs.BatchStepID, bs.Name, serverCmd.CommandName);
                                bs.Expression = cmd.Serialize();
                            }
                        }
                        return true;
                    case "LoadModuleDimensionViewsCommand":
                        {
                            LoadModuleDimensionViewsCommand cmd = serverCmd as LoadModuleDimensionViewsCommand;
                            if (ConnectionFixed(cmd.SolutionDb, sbCon, out newSolutionDb))
                            {
                                cmd.SolutionDb = newSolutionDb;
                                conChanged = true;
                            }
                            if (!cmd.SolutionId.Equals(solutionId, StringComparison.OrdinalIgnoreCase))
                            {
                                cmd.SolutionId = solutionId;
                                solutionChanged = true;
                            }

                            if (conChanged | solutionChanged)
                            {
                                if (conChanged)
                                    message = "Connection";
                                if (solutionChanged)
                                {
                                    if (conChanged)
                                        message += " and SolutionID";
                                    else
                                        message = "SolutionID";
                                }
                                message += string.Format(" changed for step ({0}) {1} - {2}", bs.BatchStepID, bs.Name, serverCmd.CommandName);
                                bs.Expression = cmd.Serialize();
                            }
                        }
                        return true;
                    // These two types are accepted without inspection, and their expression stays
                    // unchanged.
                    case "LoadCubeFactDataCommand":
                    case "LoadCubeTreesCollectedDataCommand":
                        return true;
                    default:
                        // The step is left untouched; the message names the CLRType stored on the
                        // step.
                        message = string.Format("Step ({0}) {1}/{2}: was not recognized here.", bs.BatchStepID, bs.Name, bs.CLRType);
                        return false;
                }
            }
            catch (Exception ex)
            {
                // Any failure is reported in message with the exception text and returns false.
                // The step's Expression is assigned only at the end of a case, so a throw before
                // that assignment leaves it unchanged.
                message = string.Format("Error checking step ({0}) {1}/{2}: {3}", bs.BatchStepID, bs.Name, bs.CLRType, ex.Message);
                return false;
            }
        }

        /// <summary>
        /// Returns true, with the replacement string, when CheckSolutionDbName would change the
        /// stored value, compared ignoring case. A null or empty stored value always counts as
        /// changed, because the rebuilt string never equals it.
        /// </summary>
        private static bool ConnectionFixed(string solutionDb, SqlConnectionStringBuilder sbCon, out string newSolutionDb)
        {
            newSolutionDb = CheckSolutionDbName(solutionDb, sbCon);
            if (newSolutionDb.Equals(solutionDb, StringComparison.OrdinalIgnoreCase))
                return false;

            return true;
        }
        #endregion

        #region INTERNAL HELPER CLASSES
        /// <summary>
        /// Gathers rows read from the database under one module group: its id, its display name and
        /// a list of (id, display name) pairs for the facts or dimensions that belong to it. SubIds
        /// is created in the constructor, so converters add to it without a null check.
        /// </summary>
        private class ModuleItem
        {
            public string ModuleGroupId { get; set; }

            public string ModuleGroupName { get; set; }

            /// <summary>
            /// Could be a list of Fact, dim or Measure Group ID's
            /// </summary>
            public List<KeyValuePair<string, string>> SubIds { get; set; }

            public ModuleItem()
            {
                SubIds = new List<KeyValuePair<string, string>>();
            }
        }

        /// <summary>
        /// Node of the two-level tree used by the cube processing conversion: group items hold
        /// module-definition items as Children, and those hold partition items. Children stays null
        /// until a child is added, so readers check for null, except where a group item is only
        /// kept after gaining a child. The conversion branches on Children rather than on the Is
        /// flags.
        /// </summary>
        private class ModuleProcessItem
        {
            public bool IsModuleGroup { get; set; }

            public bool IsModuleSubGroup { get; set; }

            public bool IsModuleDefinition { get; set; }

            public bool IsPartition { get; set; }

            public string Id { get; set; }

            public string Name { get; set; }

            public List<ModuleProcessItem> Children { get; set; }
        }
        #endregion
    }
}
