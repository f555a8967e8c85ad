/*
 * Declares the two data source load commands and ParallelProcessingCommand, a command whose XML
 * nests other whole commands.
 */
using System.Collections.Generic;
using System.Xml.Serialization;
using Pelrovan.Studio.Common.Server;
using Pelrovan.Studio.ServerCommand.CommandPropertyTypes;

namespace Pelrovan.Studio.ServerCommand.ServerCommands
{
    /// <summary>
    /// Old: loads the source tables chosen (TagData holds the data source id).
    /// </summary>
    public class LoadSourceDataCommand : ServerCommandBase
    {
        public LoadSourceDataCommand()
        {
            // The lists start empty, so a command built here, or read from XML that lacks the
            // element, gives an empty list rather than null.
            FactSourceTables = new List<CompositeProperty>();
            DimSourceTables = new List<CompositeProperty>();
        }

        public List<CompositeProperty> FactSourceTables { get; set; }

        public List<CompositeProperty> DimSourceTables { get; set; }
    }

    /// <summary>
    /// New: reloads tables; Key is the table, Value how it is reloaded.
    /// </summary>
    public class ReloadFactRecordsCommand : ServerCommandBase
    {
        public ReloadFactRecordsCommand()
        {
            // As with the lists above, ReloadSettings is never null after construction, even when
            // the stored XML has no ReloadSettings element.
            ReloadSettings = new List<ExtendedCompositeProperty>();
        }

        public bool AutoUpdate { get; set; }

        public List<ExtendedCompositeProperty> ReloadSettings { get; set; }
    }

    /// <summary>
    /// Runs its commands side by side; each is kept as an element named after its type.
    /// </summary>
    public class ParallelProcessingCommand : ServerCommandBase
    {
        public ParallelProcessingCommand()
        {
            // Starting empty means a parallel command read from XML without a Commands element
            // still yields a list that callers can iterate.
            Commands = new List<ServerCommandBase>();
        }

        /// <summary>
        /// XmlSerializer reads and writes a List&lt;ServerCommandBase&gt; only for the derived
        /// types named here, and it names each element after its class. A command class missing
        /// from this list makes serializing a ParallelProcessingCommand that holds it throw.
        /// ParallelProcessingCommand is itself listed, so parallel groups can nest inside one
        /// another.
        /// </summary>
        [XmlArrayItem(typeof(BuildCubeCommand)), XmlArrayItem(typeof(RemoveDimensionsFromOLAPCommand)),
         XmlArrayItem(typeof(ProcessCubeCommand)), XmlArrayItem(typeof(ProcessOLAPDBCommand)),
         XmlArrayItem(typeof(DeleteOLAPDBCommand)), XmlArrayItem(typeof(BackupOLAPDBCommand)),
         XmlArrayItem(typeof(RestoreOLAPDBCommand)), XmlArrayItem(typeof(OlapCommand)),
         XmlArrayItem(typeof(AggregateModuleFactsCommand)), XmlArrayItem(typeof(LoadModuleDefinitionFactsCommand)),
         XmlArrayItem(typeof(LoadModuleDimensionsCommand)), XmlArrayItem(typeof(LoadModuleDimensionViewsCommand)),
         XmlArrayItem(typeof(ModuleCommand)), XmlArrayItem(typeof(LoadSourceDataCommand)),
         XmlArrayItem(typeof(ReloadFactRecordsCommand)), XmlArrayItem(typeof(ParallelProcessingCommand)),
         XmlArrayItem(typeof(LoadDataWarehouseDimensionsCommand)), XmlArrayItem(typeof(GenericSQLCommand)),
         XmlArrayItem(typeof(XMLACommand)), XmlArrayItem(typeof(SSISExecCommand)),
         XmlArrayItem(typeof(BatchCommand)), XmlArrayItem(typeof(ScriptCommand)),
         XmlArrayItem(typeof(LogMaintenanceCommand)), XmlArrayItem(typeof(LoadTagValuesCommand)),
         XmlArrayItem(typeof(LoadCubeTreesDataCommand)), XmlArrayItem(typeof(WebApiCommand))]
        public List<ServerCommandBase> Commands { get; set; }
    }
}
