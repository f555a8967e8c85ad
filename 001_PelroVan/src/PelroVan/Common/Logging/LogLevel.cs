/*
 * Log importance scale from LOW at 0 to HIGH at 10, with gaps between the bands.
 */
namespace Pelrovan.Common.Logging
{
    public enum LogLevel
    {
        LOW = 0, LOW1 = 1, LOW2 = 2,
        MEDIUM = 5, MEDIUM6 = 6, MEDIUM7 =7,
        HIGH9 = 9, HIGH = 10
    }
}
