using System;
using System.Management;

namespace Pelrovan.Common.Device {
    public class BIOS {
        private string m_serialNumber;
        private string m_version;
        private string m_releaseDate;

        /// <summary>
        /// Gets BIOS serial number.
        /// </summary>
        public string SerialNumber { get { return m_serialNumber; } set { m_serialNumber = value; } }
        /// <summary>
        /// Gets BIOS version.
        /// </summary>
        public string Version { get { return m_version; } set { m_version = value; } }
        /// <summary>
        /// Gets or sets BIOS release date.
        /// </summary>
        public string ReleaseDate { get { return m_releaseDate; } set { m_releaseDate = value; } }
    }
}
