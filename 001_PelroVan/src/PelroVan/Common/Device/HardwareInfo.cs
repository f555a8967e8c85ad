/*
 * Reads disk, BIOS and baseboard details from WMI and returns them as DiskDrive, BIOS and
 * BaseBoard objects. One ManagementObjectSearcher is created in the constructor and shared by
 * every method. Each method replaces the searcher's query before calling Get, so Get always runs
 * whatever query was set last. For drives, each logical disk is followed through its partitions to
 * the physical drive, and a serial number is then looked up in Win32_PhysicalMedia by the physical
 * drive's DeviceID. Other failures are written to the event log under one source and rethrown
 * wrapped in PelroVanException, while a PelroVanException passes through unchanged.
 */
using System;
using System.Collections.Generic;
using System.Management;
using System.Text;
using System.Reflection;
using System.IO;
using Pelrovan.Common.Diagnostics;

namespace Pelrovan.Common.Device
{
	/// <summary>
	/// Helper class for geting information about Physical hardware.
	/// </summary>
	public class HardwareInfo:IDisposable
	{
		#region Constants and Fields
		
		/// <summary>
		/// Namespace and class labels passed to the PelroVanException thrown from the catch blocks.
		/// </summary>
		private static string NamespaceName = "Pelrovan.Common.Device";
		private static string ClassName = "Hardware";

		/// <summary>
		/// Event log source that each catch block creates on demand before it writes an error
		/// entry.
		/// </summary>
		private const string EVENTLOGSOURCENAME = "HWInfo";

		/// <summary>
		/// Shared by all queries of this instance and released in Dispose.
		/// </summary>
		private ManagementObjectSearcher m_searcher;


		#endregion
		#region Properties

		/// <summary>
		/// Get Information about the current drive
		/// </summary>
		/// <value>The drive information.</value>
		/// <seealso cref="DiskDrive"/>
		public DiskDrive CurrentDrive
		{
			get
			{
				// For an assembly under C:\App this gives "C:\", which GetDriveInfo trims to "C:"
				// to match Win32_LogicalDisk.DeviceID; the result is null when no logical disk
				// matches.
				string driveLetter = Directory.GetDirectoryRoot(Assembly.GetExecutingAssembly().Location);
				return GetDriveInfo(driveLetter);
			}
		}

		#endregion
		#region Constructors

		public HardwareInfo()
		{
			m_searcher = new ManagementObjectSearcher();
		}

		#endregion

		#region Methods
		/// <summary>
		/// Gets the list of physiccal drives in a system.
		/// </summary>
		/// <returns>List of physical drives.</returns>
		public List<DiskDrive> GetDiskDrives()
		{
			try
			{
				var hardDrives = new List<DiskDrive>();

				// Lists every logical disk, whatever its drive type. A property that WMI returns
				// as null leaves the matching DiskDrive field unset.
				m_searcher.Query = new ObjectQuery("SELECT * FROM Win32_LogicalDisk");
				DiskDrive diskDrive;

				using (ManagementObjectCollection _disks = m_searcher.Get())
				{
					foreach (ManagementObject _disk in _disks)
					{
						diskDrive = new DiskDrive();

						if (_disk["DeviceID"] != null)
						{
							diskDrive.DriveLetter = _disk["DeviceID"].ToString();
						}

						if (_disk["DriveType"] != null)
						{
							diskDrive.Type = DriveTypeConterter.ToDriveType(_disk["DriveType"].ToString());
						}

						if (_disk["VolumeSerialNumber"] != null)
						{
							diskDrive.VolumeSerial = _disk["VolumeSerialNumber"].ToString();
						}

						// Follows the logical disk to its partitions and then to their physical
						// drives. When several partitions or drives are found, each pass
						// overwrites the same fields, so the last one enumerated wins. A logical
						// disk with no associated partition gets no physical drive fields.
						m_searcher.Query = new ObjectQuery("ASSOCIATORS OF {Win32_LogicalDisk.DeviceID=\"" + diskDrive.DriveLetter + "\"} where assocclass=Win32_LogicalDiskToPartition");
						using (ManagementObjectCollection partitions = m_searcher.Get())
						{
							foreach (ManagementObject partition in partitions)
							{
								// Unlike the other properties, the partition's DeviceID is read
								// without a null check.
								string deviceId = partition["DeviceID"].ToString();
								m_searcher.Query =
									new ObjectQuery("ASSOCIATORS OF {Win32_DiskPartition.DeviceID=\"" + deviceId + "\"} where assocclass=Win32_DiskDriveToDiskPartition");
								using (ManagementObjectCollection drives = m_searcher.Get())
								{
									foreach (ManagementObject drive in drives)
									{
										if (drive["DeviceID"] != null)
										{
											diskDrive.DeviceId = drive["DeviceID"].ToString();
										}
										if (drive["Name"] != null)
										{
											diskDrive.Name = drive["Name"].ToString();
										}
										if (drive["Signature"] != null)
										{
											diskDrive.Signature = drive["Signature"].ToString();
										}
										if (drive["SystemName"] != null)
										{
											diskDrive.SystemName = drive["SystemName"].ToString();
										}
										if (drive["Model"] != null)
										{
											diskDrive.Model = drive["Model"].ToString();
										}
										// Each WMI object is disposed as soon as its properties
										// have been copied.
										drive.Dispose();
									}
								}
								partition.Dispose();
							}
						}

						_disk.Dispose();

						// The drive is added even when no physical drive was found for it.
						hardDrives.Add(diskDrive);
					}
				}


				// Changes the text of the query object the searcher already holds, which is the
				// last association query, instead of assigning a new ObjectQuery.
				m_searcher.Query.QueryString = "SELECT * FROM Win32_PhysicalMedia";

				var list = new List<KeyValuePair<string, string>>();

				using (ManagementObjectCollection media = m_searcher.Get())
				{
					foreach (ManagementObject wmi_HD in media)
					{
						// Media without a Tag or SerialNumber are skipped, so every stored pair
						// has a non-null key.
						if (wmi_HD["Tag"] != null && wmi_HD["SerialNumber"] != null)
						{
							list.Add(new KeyValuePair<string, string>(wmi_HD["Tag"].ToString(), wmi_HD["SerialNumber"].ToString()));
						}

						wmi_HD.Dispose();
					}
				}


				foreach (DiskDrive hd in hardDrives)
				{
					// Find returns default(KeyValuePair), with a null key and value, when nothing
					// matches. Stored keys are never null, so comparing with default separates a
					// miss from a hit. For example, a drive whose DeviceId equals a media Tag
					// (case-sensitive) gets that serial, and any other drive keeps SerialNo unset.
					KeyValuePair<string, string> search = list.Find(delegate(KeyValuePair<string, string> search1) { return search1.Key.Equals(hd.DeviceId); });

					if (!search.Equals(default(KeyValuePair<string, string>)))
					{
						hd.SerialNo = search.Value;
					}
				}

				return hardDrives;
			}
			catch(PelroVanException)
			{
				throw;
			}
			catch (Exception ex)
			{
				EventLogHelper.CreateEventSourceIfNotExists(EVENTLOGSOURCENAME);
				// When the message contains this code, the log entry adds a note asking the user
				// to check the WMI service. Any other error is logged as the plain exception text.
				if (ex.Message.Contains("0x80010002"))
				{
					var message = new StringBuilder("Unable to get Disk Drive Information." + Environment.NewLine);
					message.AppendLine("Please make sure that the Windows Management Instrumentation Service is running.");
					message.Append(ex.BuildExceptionString(true));
					EventLogHelper.WriteErrorEntry(EVENTLOGSOURCENAME,message.ToString());
				}
				else
				{
					EventLogHelper.WriteErrorEntry(EVENTLOGSOURCENAME, ex.BuildExceptionString(true));
				}
				


				// The wrapper carries the original message and exception as inner details.
				throw new PelroVanException(NamespaceName, ClassName, "GetDiskDrives",
					"Unable to get Disk Drive Info", ex.Message, ex);

				
			}

		}

		public DiskDrive GetDriveInfo(string driveLetter)
		{
			try
			{
				DiskDrive hd = null;

				// Removes backslashes, so "C:\" becomes "C:", the DeviceID format that
				// Win32_LogicalDisk uses.
				driveLetter = driveLetter.Replace("\\", "");

				// Quotes in the value are escaped with a backslash so that they stay inside the
				// WQL string literal.
				m_searcher.Query = new ObjectQuery(string.Format("SELECT * FROM Win32_LogicalDisk WHERE DeviceID=\"{0}\"", driveLetter.Replace("\"", "\\\"")));

				using (ManagementObjectCollection _disks = m_searcher.Get())
				{
					foreach (ManagementObject _disk in _disks)
					{
						// Re-checks the match case-insensitively. The break below means only the
						// first matching disk is used.
						if((_disk["DeviceID"] != null) && _disk["DeviceID"].ToString().Equals(driveLetter, StringComparison.OrdinalIgnoreCase))
						{
							hd = new DiskDrive();
							if (_disk["DeviceID"] != null)
							{
								hd.DriveLetter = _disk["DeviceID"].ToString();
							}

							if (_disk["DriveType"] != null)
							{
								hd.Type = DriveTypeConterter.ToDriveType(_disk["DriveType"].ToString());
							}

							if (_disk["VolumeSerialNumber"] != null)
							{
								hd.VolumeSerial = _disk["VolumeSerialNumber"].ToString();
							}

							m_searcher.Query = new ObjectQuery("ASSOCIATORS OF {Win32_LogicalDisk.DeviceID=\"" + hd.DriveLetter + "\"} where assocclass=Win32_LogicalDiskToPartition");
							using (ManagementObjectCollection partitions = m_searcher.Get())
							{
								foreach (ManagementObject partition in partitions)
								{
									string deviceId = partition["DeviceID"].ToString();
									m_searcher.Query =
										new ObjectQuery("ASSOCIATORS OF {Win32_DiskPartition.DeviceID=\"" + deviceId + "\"} where assocclass=Win32_DiskDriveToDiskPartition");
									using (ManagementObjectCollection drives = m_searcher.Get())
									{
										foreach (ManagementObject drive in drives)
										{
											if (drive["DeviceID"] != null)
											{
												hd.DeviceId = drive["DeviceID"].ToString();
											}
											if (drive["Name"] != null)
											{
												hd.Name = drive["Name"].ToString();
											}
											if (drive["Signature"] != null)
											{
												hd.Signature = drive["Signature"].ToString();
											}
											if (drive["SystemName"] != null)
											{
												hd.SystemName = drive["SystemName"].ToString();
											}
											if (drive["Model"] != null)
											{
												hd.Model = drive["Model"].ToString();
											}
											drive.Dispose();
										}
									}
									partition.Dispose();
								}
							}

							_disk.Dispose();



							break;
						}
					}
				}

				// As in GetDiskDrives, this rewrites the text of the searcher's current query
				// object.
				m_searcher.Query.QueryString = "SELECT * FROM Win32_PhysicalMedia";

				var list = new List<KeyValuePair<string, string>>();

				foreach (ManagementObject wmi_HD in m_searcher.Get())
				{
					if (wmi_HD["Tag"] != null && wmi_HD["SerialNumber"] != null)
					{
						list.Add(new KeyValuePair<string, string>(wmi_HD["Tag"].ToString(), wmi_HD["SerialNumber"].ToString()));
					}

					wmi_HD.Dispose();
				}

				// hd is still null when no logical disk matched, and null is then returned,
				// although the media query has already run.
				if (hd != null)
				{
					KeyValuePair<string, string> search = list.Find(delegate(KeyValuePair<string, string> search1) { return search1.Key.Equals(hd.DeviceId); });

					if (!search.Equals(default(KeyValuePair<string, string>)))
					{
						hd.SerialNo = search.Value;
					}

				}


				return hd;
			}
			catch (PelroVanException)
			{
				throw;
			}
			catch (Exception ex)
			{
				EventLogHelper.CreateEventSourceIfNotExists(EVENTLOGSOURCENAME);
				if (ex.Message.Contains("0x80010002"))
				{
					var message = new StringBuilder("Unable to get Disk Drive Information." + Environment.NewLine);
					message.AppendLine("Please make sure that the Windows Management Instrumentation Service is running.");
					message.Append(ex.BuildExceptionString(true));
					EventLogHelper.WriteErrorEntry(EVENTLOGSOURCENAME, message.ToString());
				}
				else
				{
					EventLogHelper.WriteErrorEntry(EVENTLOGSOURCENAME, ex.BuildExceptionString(true));
				}

				// Reports driveLetter as it stood when the failure happened, which is after
				// backslashes were removed if that step had run.
				string message1 = string.Format("Unable to get the drive info for the drive {0}", driveLetter);

				throw new PelroVanException(NamespaceName, ClassName, "GetDriveInfo",
					message1, ex.Message,ex);


			}
		}

		/// <summary>
		/// Gets the BIOS.
		/// </summary>
		/// <returns>Returns information about the BIOS</returns>
		public BIOS GetBIOS()
		{
			try
			{
				m_searcher.Query = new ObjectQuery("SELECT * FROM Win32_BIOS");


				using (ManagementObjectCollection bios = m_searcher.Get())
				{
					var info = new BIOS();
					// When WMI returns no instance, an empty BIOS object is returned rather than
					// null.
					if (bios.Count > 0)
					{
						foreach (ManagementObject wmi_BIOS in bios)
						{

							// The as operator gives null for any property that is missing or not a
							// string. Only the first instance is read, because of the break below.
							info.SerialNumber = wmi_BIOS["SerialNumber"] as string;
							info.Version = wmi_BIOS["Version"] as string;
							info.ReleaseDate = wmi_BIOS["ReleaseDate"] as string;

							break;
						}

					}

					return info;
				}
			}
			catch (PelroVanException)
			{
				throw;
			}
			catch (Exception ex)
			{
				EventLogHelper.CreateEventSourceIfNotExists(EVENTLOGSOURCENAME);
				if (ex.Message.Contains("0x80010002"))
				{
					var message = new StringBuilder("Unable to get BIOS Information." + Environment.NewLine);
					message.AppendLine("Please make sure that the Windows Management Instrumentation Service is running.");
					message.Append(ex.BuildExceptionString(true));
					EventLogHelper.WriteErrorEntry(EVENTLOGSOURCENAME, message.ToString());
				}
				else
				{
					EventLogHelper.WriteErrorEntry(EVENTLOGSOURCENAME, ex.BuildExceptionString(true));
				}


				string errorMessage = "Unable to get BIOS information;" + Environment.NewLine + ex.Message;

				throw new PelroVanException(NamespaceName, ClassName, "", errorMessage, ex.Message, ex);
			}
		}

		/// <summary>
		/// Gets the base board.
		/// </summary>
		public BaseBoard GetBaseBoard()
		{
			try
			{
				m_searcher.Query = new ObjectQuery("SELECT * FROM Win32_BaseBoard");

				using (ManagementObjectCollection _boards = m_searcher.Get())
				{
					var board = new BaseBoard();
					// Same pattern as GetBIOS: only the first baseboard is read, and an empty
					// object is returned when WMI finds none.
					if (_boards.Count > 0)
					{
						foreach (ManagementObject _board in _boards)
						{
							board.SerialNumber = _board["SerialNumber"] as string;
							break;
						}


					}


					return board;
				}
			}
			catch (PelroVanException)
			{
				throw;
			}
			catch (Exception ex)
			{
				EventLogHelper.CreateEventSourceIfNotExists(EVENTLOGSOURCENAME);
				if (ex.Message.Contains("0x80010002"))
				{
					var message = new StringBuilder("Unable to get BaseBoard Information." + Environment.NewLine);
					message.AppendLine("Please make sure that the Windows Management Instrumentation Service is running.");
					message.Append(ex.BuildExceptionString(true));
					EventLogHelper.WriteErrorEntry(EVENTLOGSOURCENAME, message.ToString());
				}
				else
				{
					EventLogHelper.WriteErrorEntry(EVENTLOGSOURCENAME, ex.BuildExceptionString(true));
				}


				string errorMessage = "An error occurred in GetBaseBoard;" + Environment.NewLine + ex.Message;

				throw new PelroVanException(NamespaceName, ClassName, "GetBaseBoard", errorMessage, ex.Message, ex);
			}
		}


		#endregion

		#region Destructors


		private bool m_disposed;

		public void Dispose()
		{
			Dispose(true);
			GC.SuppressFinalize(this);
		}


		/// <summary>
		/// m_disposed ensures that repeated Dispose calls release the searcher only once.
		/// </summary>
		protected virtual void Dispose(bool disposing)
		{
			if (!m_disposed)
			{
				if (disposing)
				{
					if (m_searcher != null)
					{
						m_searcher.Dispose();
					}
				}

				m_disposed = true;
			}
		}


		#endregion

		
	}


}
