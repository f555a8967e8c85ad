/*
 * Holds the settings every server command shares and writes a command as XML, using a serializer
 * that ServerCommandSerializer caches per runtime type and CLRType.
 */
using System.IO;
using System.Xml.Serialization;

namespace Pelrovan.Studio.Common.Server
{
    /// <summary>
    /// Base of every server command; a command is kept as its XML (pbBatchStep.Expression).
    /// </summary>
    public abstract class ServerCommandBase : IServerCommand
    {
        protected ServerCommandBase()
        {
            // Takes the runtime subclass name, so a new LoadSourceDataCommand gets CLRType
            // "LoadSourceDataCommand"; Serialize then uses that name as the XML root element.
            CLRType = GetType().Name;
        }

        public string CLRType { get; set; }

        public string CommandName { get; set; }

        public string SolutionId { get; set; }

        public string SolutionDb { get; set; }

        public int CommandTimeout { get; set; }

        public string ExecutionCredentials { get; set; }

        public string CommandId { get; set; }

        public string Serialize()
        {
            using (StringWriter sw = new StringWriter())
            {
                ServerCommandSerializer.GetSerializer(CLRType, GetType()).Serialize(sw, this);
                return sw.ToString();
            }
        }
    }
}
