using Pelrovan.Studio.Common.Server;

namespace Pelrovan.Studio.ServerCommand.ServerCommands
{
    /// <summary>
    /// Commands the converter only checks for their SolutionDb and SolutionId (or leaves alone);
    /// their own settings are not read here.
    /// </summary>
    public class LoadDataWarehouseDimensionsCommand : ServerCommandBase
    {
    }

    public class GenericSQLCommand : ServerCommandBase
    {
    }

    public class XMLACommand : ServerCommandBase
    {
    }

    public class SSISExecCommand : ServerCommandBase
    {
    }

    public class BatchCommand : ServerCommandBase
    {
    }

    public class ScriptCommand : ServerCommandBase
    {
    }

    public class LogMaintenanceCommand : ServerCommandBase
    {
    }

    public class LoadTagValuesCommand : ServerCommandBase
    {
    }

    public class LoadCubeTreesDataCommand : ServerCommandBase
    {
    }

    public class WebApiCommand : ServerCommandBase
    {
    }
}
