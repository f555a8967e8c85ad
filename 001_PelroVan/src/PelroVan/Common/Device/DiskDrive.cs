/*
 * Holds one disk drive's identity and volume data as a serializable object, and turns numeric
 * drive-type codes into the DriveType enum. Name, SystemName, DeviceId, DriveLetter and
 * VolumeSerial have internal setters, so only code in this assembly can fill them. The other
 * properties can be set by anyone. DiskDrive objects are created only inside the assembly and then
 * filled through the setters. DriveTypeConterter is a separate helper that code in this assembly
 * can use to set Type.
 */
using System;
using System.Management;

namespace Pelrovan.Common.Device {
    /// <summary>
    /// Class used for handling hard disk info.
    /// </summary>
    [Serializable]
    public class DiskDrive {
        private string m_name;
        private string m_systemName;
        private string m_deviceId;
        private string m_model;
        private string m_signarure;
        /// <summary>
        /// Kept exactly as supplied. SerialNo trims it only when it is read, and returns null or an
        /// empty value unchanged.
        /// </summary>
        private string m_serialNo;
        private string m_driveLetter;
        private DriveType m_driveType;
        /// <summary>
        /// Stored untrimmed like m_serialNo. VolumeSerial applies the same trim-on-read rule.
        /// </summary>
        private string m_volumeSerial;

        /// <summary>
        /// Gets hard disk name.
        /// </summary>
        public string Name { get { return m_name; } internal set { m_name = value; } }
        /// <summary>
        /// Gets system name.
        /// </summary>
        public string SystemName { get { return m_systemName; } internal set { m_systemName = value; } }
        /// <summary>
        /// Gets hard disk ID.
        /// </summary>
        public string DeviceId { get { return m_deviceId; } internal set { m_deviceId = value; } }
        /// <summary>
        /// Gets hard disk model.
        /// </summary>
        public string Model { get { return m_model; } set { m_model = value; } }
        /// <summary>
        /// Gets drive signature.
        /// </summary>
        public string Signature { get { return m_signarure; } set { m_signarure = value; } }
        /// <summary>
        /// Gets hard disk serial number.
        /// </summary>
        public string SerialNo { get { if (string.IsNullOrEmpty(m_serialNo)) { return m_serialNo; } return m_serialNo.Trim(); } set { m_serialNo = value; } }
        /// <summary>
        /// Gets drive letter.
        /// </summary>
        public string DriveLetter { get { return m_driveLetter; } internal set { m_driveLetter = value; } }
        /// <summary>
        /// Gets drive type.
        /// </summary>
        public DriveType Type { get { return m_driveType; } set { m_driveType = value; } }
        /// <summary>
        /// Gets volume serial.
        /// </summary>
        public string VolumeSerial { get { if (string.IsNullOrEmpty(m_volumeSerial)) { return m_volumeSerial; } return m_volumeSerial.Trim(); } internal set { m_volumeSerial = value; } }

        /// <summary>
        /// The empty constructor leaves every field unset. Callers fill the fields afterwards
        /// through the setters.
        /// </summary>
        internal DiskDrive() { }
        /// <summary>
        /// Sets only the three identity fields. Model, serials, letter and type stay unset until
        /// assigned.
        /// </summary>
        internal DiskDrive(string name, string systemName, string deviceId) {
            this.m_name = name; this.m_systemName = systemName; this.m_deviceId = deviceId;
        }
    }

    internal static class DriveTypeConterter {
        /// <summary>
        /// Matches the whole code string exactly against "0" through "6". For example, "3" gives
        /// LocalDisk and "5" gives CompactDisc. Null, " 3", "7" or any other text falls to the
        /// default branch and gives Unknown. "0" maps to Unknown as well.
        /// </summary>
        internal static DriveType ToDriveType(string driveType) {
            DriveType rDriveType = DriveType.Unknown;

            switch (driveType) {
                case "0":
                    rDriveType = DriveType.Unknown;
                    break;
                case "1":
                    rDriveType = DriveType.NoRootDirectory;
                    break;
                case "2":
                    rDriveType = DriveType.RemovableDisk;
                    break;
                case "3":
                    rDriveType = DriveType.LocalDisk;
                    break;
                case "4":
                    rDriveType = DriveType.NetworkDrive;
                    break;
                case "5":
                    rDriveType = DriveType.CompactDisc;
                    break;
                case "6":
                    rDriveType = DriveType.RAMDisk;
                    break;
                default:
                    rDriveType = DriveType.Unknown;
                    break;
            }

            return rDriveType;
        }
    }
}
