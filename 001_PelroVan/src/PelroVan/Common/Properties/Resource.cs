/*
 * Strongly typed access to Resource.resx. FGPWD has no entry there: the code keeps that password
 * out of the source, so it reads as null.
 */
using System.Resources;

namespace Pelrovan.Common.Properties
{
    internal static class Resource
    {
        private static readonly ResourceManager m_resourceManager = new ResourceManager(typeof(Resource));

        internal static string ClientIdentifierFallback
        {
            get { return m_resourceManager.GetString("ClientIdentifierFallback"); }
        }

        internal static string FGPWD
        {
            get { return m_resourceManager.GetString("FGPWD"); }
        }
    }
}
