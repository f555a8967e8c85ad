/*
 * Derives a string that identifies the local machine. The private worker reads hardware data
 * through a disposable HardwareInfo and prefers the BIOS serial number, then the current disk's
 * serial, then its volume serial. If none is usable, it falls back to a resource prefix followed
 * by the absolute hash code of the machine name. The public method trims the result and replaces
 * each character that is not a letter or digit with 'W', returning the fallback if nothing is
 * left. Hardware lookup failures are written to the event log and rethrown.
 */
using Pelrovan.Common.Device;
using Pelrovan.Common.Diagnostics;
using Pelrovan.Common.Properties;
using System;

namespace Pelrovan.Common.Licensing.ProductActivation
{
    public static class ClientIdentifierManager
    {
        /// <summary>
        /// Event log source under which hardware lookup failures are recorded; it is created on the
        /// first failure if it does not exist yet.
        /// </summary>
        private static string EVENTLOGSOURCENAME = "CIDManager";

        /// <summary>
        /// Gets a client identifier string of the local computer system.
        /// </summary>
        /// <returns>A string identifier of the local computer system</returns>
        public static string GetClientIdentifier()
        {
            string clientId = _GetClientIdentifier();

            if (clientId != null)
            {
                clientId = clientId.Trim();
                // Check if we got a clean client identifier
                if (string.IsNullOrEmpty(clientId))
                    return Resource.ClientIdentifierFallback + Math.Abs(Environment.MachineName.GetHashCode()).ToString();

                // Ensure the client identifier contains alphanumeric chars only
                char[] clientIdChars = new char[clientId.Length];

                // The output keeps the length of the trimmed input, with each non-alphanumeric
                // character swapped for 'W'. For example, "AB-12 " trims to "AB-12" and comes out
                // as "ABW12".
                for (int i = 0; i < clientId.Length; i++)
                {
                    if (char.IsLetterOrDigit(clientId[i]) || char.IsNumber(clientId[i]))
                        clientIdChars[i] = clientId[i];
                    else
                        clientIdChars[i] = 'W';
                }

                return new string(clientIdChars);
            }
            else
                return Resource.ClientIdentifierFallback + Math.Abs(Environment.MachineName.GetHashCode()).ToString();
        }

        private static string _GetClientIdentifier()
        {
            try
            {
                using (HardwareInfo hwInfo = new HardwareInfo())
                {
                    BIOS bios = hwInfo.GetBIOS();

                    // First try to get a serial number off the bios
                    if (!string.IsNullOrEmpty(bios.SerialNumber))
                    {
                        // A BIOS serial that is present but made only of whitespace is treated
                        // like a missing one, so the lookup moves on to the disk and volume
                        // serials below.
                        string serialNumber = bios.SerialNumber.Trim();
                        // If bios has no serial number, try to make do with the disk or volume serial
                        if (string.IsNullOrEmpty(serialNumber))
                        {
                            DiskDrive currentDisk = hwInfo.CurrentDrive;

                            if (!string.IsNullOrEmpty(currentDisk.SerialNo))
                            {
                                string diskSerial = currentDisk.SerialNo.Trim();
                                // The same rule applies to the disk: a whitespace-only disk serial
                                // falls through to the volume serial.
                                if (string.IsNullOrEmpty(diskSerial))
                                {
                                    string volserial = currentDisk.VolumeSerial;

                                    if (volserial == null || string.IsNullOrEmpty(volserial.Trim()))
                                        return Resource.ClientIdentifierFallback + Math.Abs(Environment.MachineName.GetHashCode()).ToString();

                                    return currentDisk.VolumeSerial.Trim();
                                }
                                else
                                    return diskSerial;
                            }
                            else
                            {
                                if (currentDisk.VolumeSerial == null || string.IsNullOrEmpty(currentDisk.VolumeSerial.Trim()))
                                    return Resource.ClientIdentifierFallback + Math.Abs(Environment.MachineName.GetHashCode()).ToString();

                                return currentDisk.VolumeSerial.Trim();
                            }
                        }
                        else
                            return serialNumber;
                    }
                    else
                    {
                        // With no BIOS serial at all, the order is disk serial, then volume
                        // serial, then the machine-name fallback.
                        DiskDrive currentDisk = hwInfo.CurrentDrive;

                        if (currentDisk.SerialNo != null)
                        {
                            string diskSerial = currentDisk.SerialNo.Trim();

                            if (!string.IsNullOrEmpty(diskSerial))
                                return diskSerial;
                        }

                        // The fallback is built the same way in every branch, from the resource
                        // prefix plus the absolute value of the machine name's hash code, so it
                        // depends only on the machine name as the runtime hashes it.
                        if (currentDisk.VolumeSerial == null || string.IsNullOrEmpty(currentDisk.VolumeSerial.Trim()))
                            return Resource.ClientIdentifierFallback + Math.Abs(Environment.MachineName.GetHashCode()).ToString();

                        return currentDisk.VolumeSerial.Trim();
                    }
                }
            }
            catch (Exception ex)
            {
                // The full exception text from BuildExceptionString is logged before the exception
                // propagates, so callers still see the failure.
                EventLogHelper.CreateEventSourceIfNotExists(EVENTLOGSOURCENAME);
                EventLogHelper.WriteErrorEntry(EVENTLOGSOURCENAME, string.Format("Unable to get Client Identifier. {0}{1}", Environment.NewLine, ex.BuildExceptionString(true)));
                throw ex;
            }
        }
    }
}
