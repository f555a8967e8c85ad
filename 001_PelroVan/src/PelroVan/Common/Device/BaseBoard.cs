using System.Management;

namespace Pelrovan.Common.Device {
    public class BaseBoard {
        private string m_serialNumber;

        /// <summary>
        /// Gets base board serial number.
        /// </summary>
        public string SerialNumber { get { return m_serialNumber; } set { m_serialNumber = value; } }
    }
}
