/*
 * Bit flags choosing which kinds of log entry get committed; None is bit 0x01, and CommitAll is
 * 0x3E, every option except None.
 */
using System;

namespace Pelrovan.Common.Logging
{
    [Flags]
    public enum CommitOptions
    {
        None = 0x01, 
        CommitErrors = 0x02,
        CommitInformation = 0x04,
        CommitDebug = 0x08,
        CommitWarnings = 0x10,
        CommitTrace = 0x20,
        CommitAll = CommitDebug | CommitErrors | CommitInformation
                        | CommitWarnings | CommitTrace
    }
}
