using System.Collections.Generic;
using Pelrovan.Studio.Common.Server;
using Pelrovan.Studio.ServerCommand.CommandPropertyTypes;

namespace Pelrovan.Studio.ServerCommand.ServerCommands
{
    /// <summary>
    /// Old: aggregates the fact tables of the module definitions chosen.
    /// </summary>
    public class AggregateModuleFactsCommand : ServerCommandBase
    {
        public List<CompositeDescendantListProperty> ModuleDefinitions { get; set; }
    }

    /// <summary>
    /// Old: loads the fact views of the module definitions chosen (also read from "LoadCubeFactDataCommand").
    /// </summary>
    public class LoadModuleDefinitionFactsCommand : ServerCommandBase
    {
        public List<CompositeDescendantListProperty> ModuleDefinitions { get; set; }
    }

    /// <summary>
    /// Old: loads the dimensions of the module groups chosen (also read from "LoadCubeTreesCollectedDataCommand").
    /// </summary>
    public class LoadModuleDimensionsCommand : ServerCommandBase
    {
        public List<CompositeProperty> ModuleGroups { get; set; }
    }

    /// <summary>
    /// Old: creates the dimension views of the module groups chosen.
    /// </summary>
    public class LoadModuleDimensionViewsCommand : ServerCommandBase
    {
        public List<CompositeProperty> ModuleGroups { get; set; }
    }

    /// <summary>
    /// New: the actions on one module group; each command is a serialized ModuleCommandItem.
    /// </summary>
    public class ModuleCommand : ServerCommandBase
    {
        public string ModuleGroupId { get; set; }

        public string ModuleName { get; set; }

        public List<string> Commands { get; set; }
    }
}
