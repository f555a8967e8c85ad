/*
 * Stores licenses as one '<id>.pbl' file each in a single folder, reading and writing them through
 * SerializableClass with PelroVanLicense.GetKnownTypes() and checking or regenerating their
 * checksums. The constructor makes sure the folder exists and registers the event log source that
 * GetAllLicenses writes its warnings and errors to. Each id-based method turns the id into a file
 * path through GetLicenseFilePath. Instance reads, writes and deletes run under m_lockObject. In
 * the instance methods, failures other than PelroVanException are rethrown wrapped in a
 * PelroVanException that carries this class's names and a method constant.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using PelroVan.Common.Licensing;
using Pelrovan.Common.Diagnostics;
using PelroVan.Common.Serialization;

namespace Pelrovan.Common.Licensing
{
    /// <summary>
    /// A class providing a file based License Management implementation
    /// </summary>
    public class PelroVanFileLicenseProvider
    {
        #region Constants

        /// <summary>
        /// Namespace and class names passed to every wrapped PelroVanException; m_className is also
        /// the event log source name.
        /// </summary>
        private static string m_namespaceName = "PelroVan.AccessControl.Licensing";
        private static string m_className = "PelroVanFileLicenseProvider";

        /// <summary>
        /// Method names recorded in wrapped exceptions, for example ec_methodGetAllLicenses from
        /// GetAllLicenses and ec_methodDeleteLicense from DeleteLicense.
        /// </summary>
        private const string ec_methodEnsurePathExists = "EnsurePathExists";
        private const string ec_methodLicenseFileExists = "LicenseFileExists";
        private const string ec_methodGetAllLicenses = "ReadAllLicenseFiles";
        private const string ec_methodReadLicense = "ReadLicense";
        private const string ec_methodWriteLicense = "WriteLicense";
        private const string ec_methodDeleteLicense = "RemoveLicense";

        #endregion

        #region Members

        /// <summary>
        /// The base path to all License files
        /// </summary>
        private string m_filePath;

        public string FilePath
        {
            get { return m_filePath; }
            // Setting the path creates the folder right away, so a later read or write does not
            // meet a missing directory.
            set 
            { 
                m_filePath = value;
                EnsurePathExists();
            }
        }
        
        /// <summary>
        /// Ensures that the file path exists
        /// </summary>
        private void EnsurePathExists()
        {
            try
            {
                // Directory.Exists returns false for a null or invalid path, so such a path
                // reaches CreateDirectory, and its exception is wrapped below.
                if (!Directory.Exists(m_filePath))
                {
                    Directory.CreateDirectory(m_filePath);
                }
            }
            catch (PelroVanException pe)
            {
                //Just rethrow
                throw pe;
            }
            catch (Exception e)
            {
                //No permission to create directory
                string msg = string.Format("Unable to read or create folder. Access to read or write to the path {0} was denied", m_filePath);
                // Every failure here, whether a permission error or an invalid path, becomes a
                // PelroVanException with the original exception as its inner exception.
                throw new PelroVanException(m_namespaceName, m_className, ec_methodEnsurePathExists, msg, e.Message, e);
            }
        }
        

        /// <summary>
        /// Builds the full path of the license file for the given license id and
        /// ensures that it lies within the license folder
        /// </summary>
        private string GetLicenseFilePath(string licenseId)
        {
            // A null or empty folder falls back to the current directory. Both paths are made
            // absolute so that '..' segments and rooted ids are resolved before the comparison.
            // With folder C:\Lic, id 'abc' gives C:\Lic\abc.pbl, while '..\abc' gives C:\abc.pbl.
            // A null id gives C:\Lic\.pbl, since null plus '.pbl' is '.pbl'.
            string basePath = Path.GetFullPath(string.IsNullOrEmpty(m_filePath) ? "." : m_filePath);
            string filePath = Path.GetFullPath(Path.Combine(basePath, licenseId + ".pbl"));
            // The trailing separator keeps a sibling folder with the same leading name from
            // passing: C:\Lic2\a.pbl does not start with C:\Lic\.
            string basePrefix = basePath.TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar) + Path.DirectorySeparatorChar;
            if (!filePath.StartsWith(basePrefix, StringComparison.OrdinalIgnoreCase))
            {
                // The public callers catch this as a general exception and rethrow it wrapped in
                // PelroVanException.
                throw new ArgumentException(string.Format("The license id '{0}' does not refer to a file in the license folder", licenseId), "licenseId");
            }
            return filePath;
        }

        #endregion

        #region Locks

        /// <summary>
        /// The lock belongs to the instance, so it orders calls on one provider only; two providers
        /// over the same folder do not exclude each other.
        /// </summary>
        private object m_lockObject = new object();

        #endregion

        #region Contructors

        /// <summary>
        /// The folder is created here if it is missing, and a failure surfaces from the constructor
        /// as PelroVanException before the event log source is touched.
        /// </summary>
        public PelroVanFileLicenseProvider(string settingsFilePath)
        {
            m_filePath = settingsFilePath;
            EnsurePathExists();

            // Ensure that the event log source, is created. We want to log file store queue exceptions
            EventLogHelper.CreateEventSourceIfNotExists(m_className);
        }

        #endregion

        #region LicenseFileExists

        /// <summary>
        /// Checks to see if the license exists
        /// </summary>
        /// <param name="licenseId"></param>
        /// <returns></returns>
        public bool LicenseFileExists(string licenseId)
        {
            try
            {
                // An id that resolves outside the folder throws instead of returning false.
                // File.Exists itself returns false rather than throwing for a missing or
                // inaccessible file.
                string filePath = GetLicenseFilePath(licenseId);
                return File.Exists(filePath);
            }
            catch (PelroVanException pe)
            {
                //Just rethrow
                throw pe;
            }
            catch (Exception e)
            {
                string msg = "An error occurred in LicenseFileExists";
                throw new PelroVanException(m_namespaceName, m_className, ec_methodLicenseFileExists, msg, e.Message, e);
            }
        }

        #endregion

        #region ReadAllLicenses

        /// <summary>
        /// Reads all the licenses from the path on the file system
        /// </summary>
        /// <returns></returns>
        public List<PelroVanLicense> GetAllLicenses()
        {
            try
            {
                lock (m_lockObject)
                {
                    List<PelroVanLicense> result = new List<PelroVanLicense>();
                    // Only files directly inside the folder are read, because GetFiles with a
                    // pattern alone does not search subfolders.
                    string[] licenses = Directory.GetFiles(m_filePath, "*.pbl");
                    for (int index = 0; index < licenses.Length; index++)
                    {
                        // Each file is handled on its own. A file that fails to deserialize is
                        // logged as an error and one whose checksum fails is logged as a warning,
                        // and both are left out. A folder holding only such files therefore
                        // returns an empty list rather than throwing.
                        try
                        {
                            PelroVanLicense license = SerializableClass<PelroVanLicense>.DeserializeContractFromFile(licenses[index], PelroVanLicense.GetKnownTypes());

                            if (license.ValidateChecksum())
                            {
                                result.Add(license);
                            }
                            else
                            {
                                EventLogHelper.WriteWarningEntry(m_className, string.Format("Checksum validation failed for license '{0}'",license.UserId));
                            }

                        }
                        catch(Exception e)
                        {
                            EventLogHelper.WriteErrorEntry(m_className, "Reading license failed." + Environment.NewLine + e.Message);
                        }
                    }
                    return result;
                }
            }
            catch (PelroVanException pe)
            {
                //Just rethrow
                throw pe;
            }
            catch (Exception e)
            {
                // Only failures outside the per-file handling reach this point, such as GetFiles
                // failing on the folder.
                string msg = "An error occurred in ReadAllLicenseFiles";
                throw new PelroVanException(m_namespaceName, m_className, ec_methodGetAllLicenses, msg, e.Message, e);
            }
        }

        #endregion

        #region ReadLicense

        /// <summary>
        /// Attempts to read the license by licenseId
        /// </summary>
        /// <param name="licenseId"></param>
        /// <returns></returns>
        public PelroVanLicense ReadLicense(string licenseId)
        {
            try
            {
                lock (m_lockObject)
                {
                    // Unlike GetAllLicenses, a failed checksum here throws instead of being
                    // skipped, and that PelroVanException passes through the catch below
                    // unwrapped.
                    string licenseFileNamePath = GetLicenseFilePath(licenseId);
                    PelroVanLicense license = SerializableClass<PelroVanLicense>.DeserializeContractFromFile(licenseFileNamePath, PelroVanLicense.GetKnownTypes());

                    if (!license.ValidateChecksum())
                    {
                        throw new PelroVanException("The Checksum for the License file did not return the expected result. The file may be corrupt. " + 
                            Environment.NewLine +
                            "The License needs to be downloaded or imported again");
                    }

                    return license;
                }
            }
            catch (PelroVanException pe)
            {
                //Just rethrow
                throw pe;
            }
            catch (Exception e)
            {
                // Any other failure, for example during deserialization, is wrapped; the message
                // names the folder rather than the file.
                string msg = string.Format("Unable to read a license from the path {0}", m_filePath) + Environment.NewLine + e.Message;
                throw new PelroVanException(m_namespaceName, m_className, ec_methodReadLicense, msg, e.Message, e);
            }
        }

        /// <summary>
        /// Attempts to read the license by licenseId
        /// </summary>
        /// <param name="licenseId"></param>
        /// <param name="throwIfChecksumFails"></param>
        /// <returns></returns>
        public PelroVanLicense ReadLicense(string licenseId, bool throwIfChecksumFails)
        {
            try
            {
                lock (m_lockObject)
                {
                    string licenseFileNamePath = GetLicenseFilePath(licenseId);
                    PelroVanLicense license = SerializableClass<PelroVanLicense>.DeserializeContractFromFile(licenseFileNamePath, PelroVanLicense.GetKnownTypes());

                    // With throwIfChecksumFails false, the license is returned with no checksum
                    // test at all. With true, the method behaves like the single-argument
                    // overload.
                    if (throwIfChecksumFails)
                    {
                        if (!license.ValidateChecksum())
                        {
                            throw new PelroVanException("The Checksum for the License file did not return the expected result. The file may be corrupt. " +
                                Environment.NewLine +
                                "The License needs to be downloaded or imported again");
                        }
                    }

                    return license;
                }
            }
            catch (PelroVanException pe)
            {
                //Just rethrow
                throw pe;
            }
            catch (Exception e)
            {
                string msg = string.Format("Unable to read a license from the path {0}", m_filePath) + Environment.NewLine + e.Message;
                throw new PelroVanException(m_namespaceName, m_className, ec_methodReadLicense, msg, e.Message, e);
            }
        }

        #endregion

        #region ReadLicenseFromFile
        /// <summary>
        /// This method will read a license from a file which is not stored in the 
        /// Pelrovan licenses storage, but rather from another location, e.g. an archive.
        /// </summary>
        /// <param name="filePath">Path to the license file</param>
        /// <returns></returns>
        public static PelroVanLicense ReadFromFile(string filePath)
        {
            // Static and not tied to a folder: it takes a full path, does not lock and does not
            // check where the path points. Its exceptions are not wrapped, so deserialization
            // errors reach the caller as thrown, and a missing file raises FileNotFoundException
            // naming the path.
            if (File.Exists(filePath))
            {
                PelroVanLicense license = SerializableClass<PelroVanLicense>.DeserializeContractFromFile(filePath, PelroVanLicense.GetKnownTypes());
                if (!license.ValidateChecksum())
                {
                    throw new PelroVanException("The Checksum for the License file did not return the expected result. The file may be corrupt. " +
                        Environment.NewLine +
                        "The License needs to be downloaded or imported again");
                }
                return license;
            }
            else
            {
                throw new FileNotFoundException(string.Format("The file {0} was not found", filePath));
            }
        }
        #endregion


        #region WriteLicense

        /// <summary>
        /// Writes a Pelrovan license to the file system
        /// </summary>
        /// <param name="license">A Pelrovan License object</param>
        public void WriteLicense(PelroVanLicense license)
        {
            try
            {
                // GenerateChecksum runs on the caller's own license object, so that instance
                // changes too, and the stored checksum is computed from the contents being
                // written. A null license fails at that call and comes out wrapped as
                // PelroVanException.
                lock (m_lockObject)
                {
                    //We need to recalculate the checksum, to ensure it is correct
                    license.GenerateChecksum();

                    //Now write the license again
                    string licenseFileNamePath = GetLicenseFilePath(license.UserId);
                    license.SerializeContractToFile(licenseFileNamePath, PelroVanLicense.GetKnownTypes());
                }
            }
            catch (PelroVanException pe)
            {
                //Just rethrow the PelroVan exception
                throw pe;
            }
            catch (Exception e)
            {
                string msg = string.Format("Unable to write Pelrovan License to {0} ", m_filePath);
                throw new PelroVanException(m_namespaceName, m_className, ec_methodWriteLicense, msg, e.Message, e);
            }
        }

        #endregion

        #region RemoveLicense

        /// <summary>
        /// Removes the license from the file system
        /// </summary>
        /// <param name="licenseId">The id of the License</param>
        public void DeleteLicense(string licenseId)
        {
            try
            {
                lock (m_lockObject)
                {
                    // The file name comes from the id, and a missing file is not an error: the
                    // call just returns, so deleting the same id twice does not throw.
                    string licenseFileNamePath = GetLicenseFilePath(licenseId);
                    if (File.Exists(licenseFileNamePath))
                    {
                        File.Delete(licenseFileNamePath);
                    }
                }
            }
            catch (PelroVanException pe)
            {
                //Just rethrow the PelroVan exception
                throw pe;
            }
            catch (Exception e)
            {
                string msg = "An error occurred in RemoveLicense";
                throw new PelroVanException(m_namespaceName, m_className, ec_methodDeleteLicense, msg, e.Message, e);
            }
        }

        #endregion
    }
}
