namespace Pelrovan.Studio.Common.Server
{
    /// <summary>
    /// A command as stored in a batch step: its type name (pbBatchStep.CLRType) and its name.
    /// </summary>
    public interface IServerCommand
    {
        string CLRType { get; }

        string CommandName { get; }
    }
}
