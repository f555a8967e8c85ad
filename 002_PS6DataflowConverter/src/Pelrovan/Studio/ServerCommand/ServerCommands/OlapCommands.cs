using System.Collections.Generic;
using Pelrovan.Studio.Common.Server;
using Pelrovan.Studio.ServerCommand.CommandPropertyTypes;

namespace Pelrovan.Studio.ServerCommand.ServerCommands
{
    /// <summary>
    /// Old: builds the cubes (module definitions) chosen.
    /// </summary>
    public class BuildCubeCommand : ServerCommandBase
    {
        public List<CompositeProperty> Cubes { get; set; }
    }

    /// <summary>
    /// Old: removes dimensions from OLAP; Key is the module group, Value the cube tree.
    /// </summary>
    public class RemoveDimensionsFromOLAPCommand : ServerCommandBase
    {
        public List<ExtendedCompositeProperty> CubeTrees { get; set; }
    }

    /// <summary>
    /// Old: processes cubes (module definitions), optionally only some partitions.
    /// </summary>
    public class ProcessCubeCommand : ServerCommandBase
    {
        public List<CompositeDescendantListProperty> Cubes { get; set; }
    }

    /// <summary>
    /// Old: processes whole SSAS databases.
    /// </summary>
    public class ProcessOLAPDBCommand : ServerCommandBase
    {
        public List<CompositeProperty> OLAPDatabases { get; set; }
    }

    /// <summary>
    /// Old: deletes SSAS databases.
    /// </summary>
    public class DeleteOLAPDBCommand : ServerCommandBase
    {
        public List<CompositeProperty> OLAPDatabases { get; set; }
    }

    /// <summary>
    /// Old: backs up SSAS databases to BackupPath.
    /// </summary>
    public class BackupOLAPDBCommand : ServerCommandBase
    {
        public List<CompositeProperty> OLAPDatabases { get; set; }

        public string BackupPath { get; set; }
    }

    /// <summary>
    /// Old: restores SSAS databases from BackupPath.
    /// </summary>
    public class RestoreOLAPDBCommand : ServerCommandBase
    {
        public List<CompositeProperty> OLAPDatabases { get; set; }

        public string BackupPath { get; set; }
    }

    /// <summary>
    /// New: the actions on one module group's SSAS database; each command is a serialized OlapCommandItem.
    /// </summary>
    public class OlapCommand : ServerCommandBase
    {
        public string ModuleGroupId { get; set; }

        public string ModuleName { get; set; }

        public List<string> Commands { get; set; }
    }
}
