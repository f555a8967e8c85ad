/*
 * Holds the table name given to the standard log branch's LogTable attribute.
 */
using System;

namespace Pelrovan.Common.Logging
{
    public class LogTableNames
    {
        public const String StandardMessageLogTableName = "pbMessageLog";
    }
}
