/*
 * Holds the fixed message strings for the stream protocol and the License and File content type
 * values, readable only within this assembly.
 */
namespace Pelrovan.Common.Communication.Network
{
    class StreamProtocolConstants
    {
        internal static string PrepareStream = "PB_Prepare_Stream";
        internal static string ReadyMessage = "PB_Ready";
        internal static string OkMessage = "PB_Ok";
        internal static string RequestDataType = "PB_Request_DataType";
        internal static string ContentType_License = "License";
        internal static string ContentType_File = "File";

        public StreamProtocolConstants()
        {
        }
    }
}
