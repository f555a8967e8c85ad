/*
 * Named integer codes for zlib-style compression calls: flush modes to pass in, window-size
 * limits, and status codes to check on return, where failures are negative.
 */
namespace Pelrovan.Common.Compression
{
    public static class ZlibConstants
    {
        public const int Z_NO_FLUSH = 0;
        public const int Z_PARTIAL_FLUSH = 1;
        public const int Z_SYNC_FLUSH = 2;
        public const int Z_FULL_FLUSH = 3;
        public const int Z_FINISH = 4;
        /// <summary>
        /// Window size is a power of two, so 15 means a 32768-byte history; the default equals the
        /// maximum.
        /// </summary>
        public const int WINDOW_BITS_MAX = 15;
        public const int WINDOW_BITS_DEFAULT = 15;
        public const int Z_OK = 0;
        public const int Z_STREAM_END = 1;
        public const int Z_NEED_DICT = 2;
        public const int Z_STREAM_ERROR = -2;
        public const int Z_DATA_ERROR = -3;
        public const int Z_BUF_ERROR = -5;
    }

}
