/*
 * Provides helpers for PFS database code: DeserializeToDataSet loads a DataSet from an XML file
 * through XmlSerializer, and GetSysObjectsName picks a system catalog name from a server version
 * string. Any error during deserialization other than a PelroVanException is wrapped in a
 * PelroVanException that records the namespace, class and method names.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.Globalization;
using System.IO;
using System.Xml;
using System.Xml.Serialization;
using System.Data;
using System.Data.SqlClient;

namespace Pelrovan.Common.PFS
{
    internal static class DbHelper
    {
        #region Private Static Fields
        /// <summary>
        /// These names are passed to PelroVanException so a wrapped error shows where it was
        /// raised.
        /// </summary>
        private static string m_namespaceName = "Pelrovan.Common.PFS";
        private static string m_className = "DbHelper";
        #endregion

        #region Internal Static Methods

        [SuppressMessage( "Microsoft.Security",
                          "CA2000:Dispose objects before losing scope", 
                          Justification = "fs is used inside the using block." )]
        
        internal static DataSet DeserializeToDataSet( string filePath )
        {
            try
            {
                DataSet ds = new DataSet();

                ds.Locale = CultureInfo.InvariantCulture;

                // Deserialize the message
                XmlSerializer serializer = new XmlSerializer( typeof( DataSet ) );

                // FileMode.Open throws when the file does not exist, and that error ends up
                // wrapped by the general catch below.
                using ( FileStream fs = new FileStream( filePath, FileMode.Open ) )
                {
                    using ( XmlTextReader textReader = new XmlTextReader( fs ) )
                    {
                        // Forbidding DTDs and clearing the resolver stops the reader from
                        // processing a DTD or resolving external resources while reading the file.
                        textReader.DtdProcessing = DtdProcessing.Prohibit;
                        textReader.XmlResolver = null;
                        ds = (DataSet)serializer.Deserialize( textReader );
                    }
                }
                return ds;
            }
            catch ( PelroVanException )
            {
                // A PelroVanException is rethrown as is, so it is not wrapped a second time.
                throw;
            }
            catch ( Exception ex )
            {
                const string errorMessage = "An error occurred in DeserializeToDataSet";

                // Keeps the original exception as the inner exception and its message as detail.
                throw new PelroVanException( m_namespaceName,    
                                               m_className,        
                                               "DeserializeToDataSet", 
                                               errorMessage,           
                                               ex.Message,              
                                               ex );
            }
        }

        /// <summary>
        /// Gets the name of the SysObjects table dependent on the passed serverversion
        /// </summary>
        /// <param name="serverVersion">The version of the server</param>
        /// <returns>The name of the sysobjects table</returns>
        internal static string GetSysObjectsName(string serverVersion)
        {
            // Any version string starting with "8" maps to "dbo.sysobjects", and every other
            // string maps to "sys.objects". A null serverVersion throws before either branch runs.
            if (serverVersion.StartsWith("8", StringComparison.OrdinalIgnoreCase))
            {
                return "dbo.sysobjects";
            }
            return "sys.objects";
        }
        #endregion 
    }
}
