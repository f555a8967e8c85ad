using System;

namespace Pelrovan.Common.Logging
{
    public class LoggingEnumConverter
    {
        public static String GetLogTypeString(LogType logType)
        {
            switch (logType)
            {
                case LogType.Error:
                    return "E";
                case LogType.Warning:
                    return "W";
                case LogType.Information:
                    return "I";
                case LogType.Trace:
                    return "T";
                // A value that combines Information and Trace falls through to the default, as
                // does any unlisted value, and both give I.
                case LogType.Information | LogType.Trace:
                default:
                    return "I";
            }
        }
    }
}
