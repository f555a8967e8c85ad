/*
 * Reads a monitoring message in the Mex XML format; MessageSerializerBase holds the shared helpers.
 */
namespace Pelrovan.Common.Communication.Services.Messaging
{
    public interface IMexFormatSerializer
    {
        void Deserialize(string message);
    }
}
