/*
 * String tags assigned to LogItemType that tell entries apart from branches.
 */
using System;

namespace Pelrovan.Common.Logging
{
    public class LogItemTypes
    {
        public const String LogItemType_Entry = "LogEntry";
        public const String LogItemType_Branch = "LogBranch";
    }
}
