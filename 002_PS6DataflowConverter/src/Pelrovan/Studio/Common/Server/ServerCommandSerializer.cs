using System;
using System.Collections.Generic;
using System.IO;
using System.Xml.Serialization;
using Pelrovan.Studio.ServerCommand.ServerCommands;

namespace Pelrovan.Studio.Common.Server
{
    /// <summary>
    /// Reads a command back from its CLR type name and XML. The XML root is named after the CLR type name.
    /// </summary>
    public static class ServerCommandSerializer
    {
        private static readonly Dictionary<string, Type> m_types = new Dictionary<string, Type>();
        private static readonly Dictionary<string, XmlSerializer> m_serializers = new Dictionary<string, XmlSerializer>();

        static ServerCommandSerializer()
        {
            foreach (Type t in typeof(ServerCommandBase).Assembly.GetTypes())
            {
                if (t.IsSubclassOf(typeof(ServerCommandBase)) && !t.IsAbstract)
                    m_types[t.Name] = t;
            }

            /// Old names of commands that were renamed
            m_types["LoadCubeFactDataCommand"] = typeof(LoadModuleDefinitionFactsCommand);
            m_types["LoadCubeTreesCollectedDataCommand"] = typeof(LoadModuleDimensionsCommand);
        }

        internal static XmlSerializer GetSerializer(string clrType, Type type)
        {
            lock (m_serializers)
            {
                XmlSerializer serializer;
                string key = type.FullName + "/" + clrType;
                if (!m_serializers.TryGetValue(key, out serializer))
                {
                    serializer = new XmlSerializer(type, new XmlRootAttribute(clrType));
                    m_serializers.Add(key, serializer);
                }
                return serializer;
            }
        }

        /// <summary>
        /// Returns null when the CLR type name is no known command.
        /// </summary>
        public static IServerCommand Deserialize(string clrType, string xml)
        {
            Type type;
            if (string.IsNullOrEmpty(clrType) || !m_types.TryGetValue(clrType, out type))
                return null;

            using (StringReader sr = new StringReader(xml))
            {
                ServerCommandBase cmd = (ServerCommandBase)GetSerializer(clrType, type).Deserialize(sr);
                cmd.CLRType = clrType;
                return cmd;
            }
        }
    }
}
