using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using System.ServiceModel;
using PelroVan.Common.Licensing;

/// <summary>
/// This module contains the Client License Management
/// </summary>

namespace Pelrovan.Common.Licensing
{
    /// <summary>
    /// The File Based implementation of the IAppLicenseManagerService interface
    /// </summary>
    [ServiceBehavior(IncludeExceptionDetailInFaults = true,
        InstanceContextMode = InstanceContextMode.Single)]
    public class ApplicationLicenseManager : IAppLicenseManagerService, IDisposable
    {
        #region Constants

        const string ec_className = "ApplicationLicenseManager";

        #endregion

        #region Members

        /// <summary>
        /// Contains the base path for the required File system operations
        /// </summary>
        private string _filePath;

        /// <summary>
        /// A FileSystem Watcher object
        /// </summary>
        private FileSystemWatcher _fileSystemWatcher;

        /// <summary>
        /// The active License user id
        /// </summary>
        private string _activceLicenseUserId;

        /// <summary>
        /// The active License
        /// </summary>
        private PelroVanLicense _activeLicense;

        /// <summary>
        /// Indicates whether the object has been disposed
        /// </summary>
        private bool m_disposed;

        #region ActiveLicenseUserId

        public string ActiveLicenseUserId
        {
            get
            {
                lock (_lockObject)
                {
                    return _activceLicenseUserId;
                }
            }
            set
            {
                lock (_lockObject)
                {
                    _SetActiveLicenseUserId(value);
                }
            }
        }

        #endregion

        #region ActiveLicense

        public PelroVanLicense ActiveLicense
        {
            get
            {
                lock (_lockObject)
                {
                    return _activeLicense;
                }
            }
            set
            {
                lock (_lockObject)
                {
                    _SetActiveLicense(value);
                }
            }
        }

        #endregion

        #region ActiveLicenseChanged

        public event GenericEventHandler<PelroVanLicense> ActiveLicenseChanged;

        private void OnActiveLicenseChanged(PelroVanLicense newLicense)
        {
            GenericEventHandler<PelroVanLicense> handler = this.ActiveLicenseChanged;
            
            if (handler != null) 
            {
                handler(newLicense);
            }
        }

        #endregion

        #region LockObject

        /// <summary>
        /// A lock object
        /// </summary>
        private object _lockObject = new object();

        #endregion

        #endregion

        #region Constructors

        /// <summary>
        /// Constructor accepting the File path
        /// </summary>
        /// <param name="settingsFilePath">The base file path</param>
        public ApplicationLicenseManager(string settingsFilePath)
        {
            _filePath = settingsFilePath;         
            if (!Directory.Exists(_filePath))
            {
                Directory.CreateDirectory(_filePath);
            }

            //Instantiate the FileSystem Watcher object
            this._fileSystemWatcher = new FileSystemWatcher(settingsFilePath);

            //Set up the FileSystemWatcher for our needs
            this._fileSystemWatcher.NotifyFilter = NotifyFilters.LastWrite;
            this._fileSystemWatcher.EnableRaisingEvents = true;
        }

        /// <summary>
        /// Constructor accepting the File Path and the license User id
        /// </summary>
        /// <param name="settingsFilePath">The base file path</param>
        /// <param name="activeLicenseUserId">The License UserId</param>
        public ApplicationLicenseManager(string settingsFilePath, string activeLicenseUserId)
            : this(settingsFilePath)
        {
            _InitializeActiveLicenseUserId(activeLicenseUserId);
        }

        #endregion

        #region IDisposable Members

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        protected virtual void Dispose(bool disposing)
        {
            if (!this.m_disposed)
            {
                if (disposing)
                {
                    this._fileSystemWatcher.Changed -= new FileSystemEventHandler(_fileSystemWatcher_Changed);
                    this._fileSystemWatcher.Dispose();
                }
                this.m_disposed = true;
            } 
        }

        ~ApplicationLicenseManager()
        {
            //Ensure that the watcher object is disposed of, when the class goes out of scope
            if (this._fileSystemWatcher != null)
            {
                this._fileSystemWatcher.Changed -= new FileSystemEventHandler(_fileSystemWatcher_Changed);
                this._fileSystemWatcher.Dispose();
            }
        }

        #endregion

        #region IClientLicenseManager Members

        #region GetLicenseIdList

        /// <summary>
        /// Gets a collection of LicenseUserId strings
        /// </summary>
        /// <returns></returns>
        public List<string> GetLicenseUserIdList()
        {
            lock (_lockObject)
            {
                return _ReadAllLicenses().Select(c => c.UserId).ToList<string>();
            }
        }
    
        #endregion

        #region GetLicenses

        /// <summary>
        /// Gets all the licenses
        /// </summary>
        /// <returns></returns>
        public List<PelroVanLicense> GetLicenses()
        {
            lock (_lockObject)
            {
                return _ReadAllLicenses();
            }
        }

        #endregion

        #region GetActiveLicenseId

        /// <summary>
        /// Gets the active licenses user Id
        /// </summary>
        /// <returns></returns>
        public string GetActiveLicenseUserId()
        {
            lock (_lockObject)
            {
                return _activceLicenseUserId;
            }
        }
        
        #endregion

        #region GetActiveLicense

        /// <summary>
        /// Gets the currently active license
        /// </summary>
        /// <returns></returns>
        public PelroVanLicense GetActiveLicense()
        {
            lock (_lockObject)
            {
                return _activeLicense;
            }
        }
        
        #endregion

        #region UpdateLicense

        /// <summary>
        /// Updates a License
        /// </summary>
        /// <remarks>
        /// If the license encountered is the currently active license, then the 
        /// License will be updated - and the current active license will be updated as well.
        /// </remarks>
        /// <param name="license">A License object</param>
        public void UpdateLicense(PelroVanLicense license)
        {
            Safe.ArgumentNotNull(license, "license");

            lock (_lockObject)
            {
                _UpdateLicense(license);
                if (!string.IsNullOrEmpty(_activceLicenseUserId) && _activceLicenseUserId.Equals(license.UserId, StringComparison.OrdinalIgnoreCase))
                {
                    _activeLicense = license;
                }
            }
        }

        #endregion

        #region AddLicense

        /// <summary>
        /// Adds a Pelrovan License to the License Manager
        /// </summary>
        /// <param name="licenseToAdd"></param>
        public void AddLicense(PelroVanLicense licenseToAdd)
        {
            lock (_lockObject)
            {
                _AddLicense(licenseToAdd);
            }
        }

        #endregion

        #region RemoveLicense

        /// <summary>
        /// Removes a License from the License manager
        /// </summary>
        /// <remarks>
        /// Ideally removal of a valid Pelrovan License should not be allowed
        /// </remarks>
        /// <param name="licenseUserId">The Id of the license</param>
        public void RemoveLicense(string licenseUserId)
        {
            lock (_lockObject)
            {
                _RemoveLicense(licenseUserId);
            }
        }

        #endregion

        #region SetActiveLicense

        /// <summary>
        /// Sets the active license
        /// </summary>
        /// <param name="licenseUserId">The license UserId</param>
        public void SetActiveLicense(string licenseUserId)
        {
            lock (_lockObject)
            {
                _SetActiveLicenseUserId(licenseUserId);
            }
        }

        #endregion

        #region LicenseExists

        /// <summary>
        /// Checks to see whether a License with a specified license id exists
        /// </summary>
        /// <param name="licenseUserId">The user id of the license</param>
        /// <returns>True is license exits, false if not</returns>
        public bool LicenseExists(string licenseUserId)
        {
            lock (_lockObject)
            {
                return _LicenseExists(licenseUserId);
            }
        }

        #endregion

        #endregion

        #region Private Methods

        #region SetActiveLicenseUserId

        /// <summary>
        /// Sets the Active License using the License User id
        /// </summary>
        /// <param name="licenseUserId"></param>
        private void _SetActiveLicenseUserId(string licenseUserId)
        {
            StopFileMonitor();

            if (string.IsNullOrEmpty(licenseUserId))
            {
                _activceLicenseUserId = null;
                _activeLicense = null;
                OnActiveLicenseChanged(null);
                return;
            }
            
            PelroVanFileLicenseProvider provider = new PelroVanFileLicenseProvider(_filePath);

            if (!provider.LicenseFileExists(licenseUserId))
            {
                throw new PelroVanException("The License '" + licenseUserId + "' does not exist on the system");
            }

            string prevActiveLicenseUserId = _activceLicenseUserId;            
            _activeLicense = provider.ReadLicense(licenseUserId, true);
            _activceLicenseUserId = licenseUserId;             

            if (prevActiveLicenseUserId != _activceLicenseUserId)
            {
                OnActiveLicenseChanged(_activeLicense);
            }

            StartFileMonitor(_activceLicenseUserId);
        }

        #endregion

        #region _InitializeActiveLicenseUserId

        /// <summary>
        /// Initializes the Active License using the License User id
        /// </summary>
        /// <param name="licenseUserId"></param>
        private void _InitializeActiveLicenseUserId(string licenseUserId)
        {
            StopFileMonitor();

            if (string.IsNullOrEmpty(licenseUserId))
            {
                _activceLicenseUserId = null;
                _activeLicense = null;
                return;
            }

            PelroVanFileLicenseProvider provider = new PelroVanFileLicenseProvider(_filePath);

            if (!provider.LicenseFileExists(licenseUserId))
            {
                _activceLicenseUserId = null;
                _activeLicense = null;
                return;
            }

            _activceLicenseUserId = licenseUserId;
            _activeLicense = provider.ReadLicense(licenseUserId, true);
                        
            StartFileMonitor(_activceLicenseUserId);
        }

        #endregion

        #region SetActiveLicense

        /// <summary>
        /// Sets the Active License using a License object
        /// </summary>
        /// <param name="license"></param>
        private void _SetActiveLicense(PelroVanLicense license)
        {
            StopFileMonitor();

            if (license == null)
            {
                _activeLicense = null;
                _activceLicenseUserId = null;
                OnActiveLicenseChanged(null);
                return;
            }
            
            PelroVanFileLicenseProvider provider = new PelroVanFileLicenseProvider(_filePath);
            if (!provider.LicenseFileExists(license.UserId))
            {
                provider.WriteLicense(license);
            }

            string prevActiveLicenseUserId = _activceLicenseUserId;
            _activeLicense = license;
            _activceLicenseUserId = license.UserId;

            if (prevActiveLicenseUserId != license.UserId)
            {
                OnActiveLicenseChanged(_activeLicense);
            }

            StartFileMonitor(_activceLicenseUserId);
        }

        #endregion

        #region LicenseExists

        /// <summary>
        /// Checks to see whether a License with a specified license id exists
        /// </summary>
        /// <param name="licenseUserId">The license UserId</param>
        /// <returns>True of license exits, false if not</returns>
        private bool _LicenseExists(string licenseUserId)
        {
            Safe.ArgumentNotNullOrEmptyString(licenseUserId, "licenseUserId");

            PelroVanFileLicenseProvider provider = new PelroVanFileLicenseProvider(_filePath);
            return provider.LicenseFileExists(licenseUserId);
        }

        #endregion

        #region RemoveLicense

        /// <summary>
        /// Remove the Pelrovan License from the manager
        /// </summary>
        /// <remarks>
        /// Testing ensures that the code is properly handling of the 
        /// removal of files in the file system. This feature is NOT recommended for real implementation, but rather through 
        /// explicit deletion of files on the file system
        /// </remarks>
        /// <param name="licenseUserId"></param>
        private void _RemoveLicense(string licenseUserId)
        {
            Safe.ArgumentNotNullOrEmptyString(licenseUserId, "licenseUserId");

            //If we are removing the current active license, then the
            //watcher should be removed first
            if (!string.IsNullOrEmpty(_activceLicenseUserId) && _activceLicenseUserId.Equals(licenseUserId, StringComparison.OrdinalIgnoreCase))
            {
                //Remove the watch
                StopFileMonitor();
            }

            PelroVanFileLicenseProvider provider = new PelroVanFileLicenseProvider(_filePath);
            provider.DeleteLicense(licenseUserId);

            if (!string.IsNullOrEmpty(_activceLicenseUserId) && _activceLicenseUserId.Equals(licenseUserId, StringComparison.OrdinalIgnoreCase))
            {
                _activceLicenseUserId = null;
                _activeLicense = null;
                OnActiveLicenseChanged(null);
            }
        }

        #endregion

        #region AddLicense

        /// <summary>
        /// Adds a Pelrovan License
        /// </summary>
        /// <remarks>
        /// If the license exists, it will be overwritten. If the license added
        /// corresponds to the _activceLicenseUserId, then the current active license
        /// will be updated 
        /// </remarks>
        /// <param name="license">A license</param>
        private void _AddLicense(PelroVanLicense license)
        {
            Safe.ArgumentNotNull(license, "license");

            if (!string.IsNullOrEmpty(_activceLicenseUserId) && _activceLicenseUserId.Equals(license.UserId, StringComparison.OrdinalIgnoreCase))
            { 
                //Remove the watch
                StopFileMonitor();
            }
            
            PelroVanFileLicenseProvider provider = new PelroVanFileLicenseProvider(_filePath);
            provider.WriteLicense(license);

            if(!string.IsNullOrEmpty(_activceLicenseUserId) && _activceLicenseUserId.Equals(license.UserId, StringComparison.OrdinalIgnoreCase))
            {
                _activeLicense = license;
                OnActiveLicenseChanged(_activeLicense);
                StartFileMonitor(_activceLicenseUserId);
            }
         }

        #endregion

        #region UpdateLicense

        /// <summary>
        /// Updates an existing Pelrovan License. If the existing license does
        /// not exist. An exception willl be thrown.
        /// </summary>
        /// <remarks>
        /// This method should ideally not be necessary to use in conditions other than debugging, since 
        /// the Pelrovan system does not allow updates to licenses. Instead
        /// standard licenses are added that modifies existing scenarios.
        /// <para>
        /// If the license encountered is the currently active license, then the 
        /// License will be updated - and the current active license will be updated as well.
        /// </para>
        /// </remarks>
        /// <param name="license"></param>
        private void _UpdateLicense(PelroVanLicense license)
        {
            Safe.ArgumentNotNull(license, "license");

            if (!string.IsNullOrEmpty(_activceLicenseUserId) && _activceLicenseUserId.Equals(license.UserId, StringComparison.OrdinalIgnoreCase))
            {
                //Remove the watch
                StopFileMonitor();
            }

            PelroVanFileLicenseProvider provider = new PelroVanFileLicenseProvider(_filePath);
            
            //Make certain that the license exists
            if (!provider.LicenseFileExists(license.UserId))
            {
                throw new PelroVanException("The license '" + license.UserId + "' can not be updated, because it does not exist on the local system");
            }

            //The license exists - this means that we need to overwrite
            provider.WriteLicense(license);

            if (!string.IsNullOrEmpty(_activceLicenseUserId) && _activceLicenseUserId.Equals(license.UserId, StringComparison.OrdinalIgnoreCase))
            { 
                StartFileMonitor(_activceLicenseUserId);
            }
        }

        #endregion

        #region ReadAllLicenses

        private List<PelroVanLicense> _ReadAllLicenses()
        {
            PelroVanFileLicenseProvider provider = new PelroVanFileLicenseProvider(_filePath);
            return provider.GetAllLicenses();
        }
        #endregion

        #region StopFileMonitor

        /// <summary>
        /// Indicates how to stop file monitoring
        /// </summary>
        private void StopFileMonitor()
        {
            //Remove the watch
            this._fileSystemWatcher.Changed -= new FileSystemEventHandler(_fileSystemWatcher_Changed);
        }

        #endregion

        #region StartFileMonitor

        /// <summary>
        /// Indicates how to start file monitoring
        /// </summary>
        private void StartFileMonitor(string licenseId)
        {
            if (licenseId != null)
            {
                //Set a filter so that we watch the active license only
                this._fileSystemWatcher.Filter = string.Format("{0}.pbl", licenseId);
                this._fileSystemWatcher.Changed += new FileSystemEventHandler(_fileSystemWatcher_Changed);
            }
        }

        #endregion

        #region _fileSystemWatcher_Changed

        /// <summary>
        /// File System Watcher Changed event handler
        /// </summary>
        /// <param name="sender">As defined by the delegate</param>
        /// <param name="e">As defined by the delegate</param>
        private void _fileSystemWatcher_Changed(object sender, FileSystemEventArgs e)
        {
            FileInfo activeFileNameInfo = new FileInfo(e.Name);
            string activeLicenseFileName = string.Format("{0}.pbl", _activceLicenseUserId);
            if (string.Equals(activeFileNameInfo.Name, activeLicenseFileName, StringComparison.OrdinalIgnoreCase))
            {
                lock (_lockObject)
                {
                    PelroVanFileLicenseProvider provider = new PelroVanFileLicenseProvider(_filePath);
                    try
                    {
                        _activeLicense = provider.ReadLicense(_activceLicenseUserId, true);
                    }
                    catch (Exception)
                    {
                        _SetActiveLicense(null);
                    }
                }
            }
        }

        #endregion

        #endregion
    }
}
