/*
 * Keeps an encrypted register of which license users have activated which products, and records
 * where that register lives in a per-user registry value. Every public operation takes the
 * instance lock and locates the register file. If the file is absent, it tries to copy it in from
 * the directory last recorded in the registry for the product's application and configuration
 * version. Reads go through ReadRegisterFile, which decrypts the file with a key derived from a
 * client identifier and caches the parsed XML until the next write marks it dirty. Writes
 * re-encrypt the whole document and save a DPAPI-protected copy of the identifier, so a later read
 * can still recover the file if the identifier changes.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Xml.Linq;
using System.Security.Cryptography;
using System.IO;
using System.Runtime.InteropServices;
using System.Security.Principal;
using System.Security;
using System.DirectoryServices;
using Pelrovan.Common.Configuration;
using Pelrovan.Common.Diagnostics;
using PelroVan.Common.Security.ContextSecurity;
using Microsoft.Win32;
using Pelrovan.Common.Properties;

namespace Pelrovan.Common.Licensing.ProductActivation
{
	public sealed class ProductActivationRegister
	{
		/// <summary>
		/// Namespace and class names passed as context to every PelroVanException thrown here.
		/// </summary>
		private static string m_namespaceName = "PelroVan.LicensingModel.ProductActivation";
		private static string m_className = "ProductActivationRegister";
		private const string EVENTSOURCENAME = "Product Activation Register";
		/// <summary>
		/// Index for GetSystemMetrics that reports a nonzero value when the process runs in a
		/// Remote Desktop session.
		/// </summary>
		private const int SM_REMOTESESSION = 0x1000;
		/// <summary>
		/// DPAPI-protected copy of the client identifier, kept next to the register file. It is
		/// copied along whenever the register is migrated.
		/// </summary>
		private const string IDENTIFIERCACHEFILE = "Identifier.dat";
		/// <summary>
		/// True means the next read must decrypt the file from disk. False means _cachedFile
		/// already holds the parsed document. It starts true and is set to true again after every
		/// write.
		/// </summary>
		private bool _fileDirty;
		/// <summary>
		/// Last parsed register root. Public methods add and remove elements on this same object,
		/// which stays in step with the disk only because each change is written out at once.
		/// </summary>
		private XElement _cachedFile;

		/// <summary>
		/// Retrieves the specified system metric or configuration setting
		/// </summary>
		/// <param name="nIndex"></param>
		/// <returns>The requested system metric</returns>
		[DllImport("user32.dll", EntryPoint = "GetSystemMetrics", ExactSpelling = true, CharSet = CharSet.Auto)]
		[System.Security.SuppressUnmanagedCodeSecurity]
		public static extern int GetSystemMetrics(int nIndex);

		/// <summary>
		/// Stored as an absolute path by the constructor. The register file, Identifier.dat and
		/// CIRL.txt all live in this directory.
		/// </summary>
		public string ActivationRegisterFileDirectory { get; set; }

		/// <summary>
		/// Second part of the registry subkey where the register directory is recorded. It must be
		/// non-empty for the registry lookup and update.
		/// </summary>
		public string ApplicationConfigurationVersion { get; set; }

		/// <summary>
		/// Besides naming the register file, this value is the key-derivation password and the
		/// DPAPI entropy. The SYS_ prefix added in remote sessions therefore changes the key as
		/// well as the file.
		/// </summary>
		private string _fileName = "ACT.pba";

		/// <summary>
		/// Serialises the public methods of one instance. It does not coordinate separate instances
		/// or processes that use the same directory.
		/// </summary>
		private object _lockObject = new object();

		/// <summary>
		/// A relative directory is resolved against the working directory at construction time, so
		/// a later change of working directory does not move the register. In a remote session the
		/// file name becomes SYS_ACT.pba.
		/// </summary>
		public ProductActivationRegister(string activationFileDirectory, string appConfigVersion)
		{
			_fileDirty = true;

			if (!Path.IsPathRooted(activationFileDirectory))
			{
				ActivationRegisterFileDirectory = Path.GetFullPath(activationFileDirectory);
			}
			else
			{
				ActivationRegisterFileDirectory = activationFileDirectory;
			}

			if (_IsTerminalServerSession())
			{
				_fileName = "SYS_" + _fileName;
			}

			ApplicationConfigurationVersion = appConfigVersion;

			// Ensures the event log source exists before any method writes errors or warnings to
			// it.
			EventLogHelper.CreateEventSourceIfNotExists(EVENTSOURCENAME);
		}

		/// <summary>
		/// Checks the product activation status for the specified product
		/// </summary>
		public bool IsProductRegistered(string productId, string licenseUserId)
		{
			lock (_lockObject)
			{
				// Returns false, without throwing, when there is neither a local file nor a
				// migrated copy. A file that cannot be decrypted reads as an empty root, so it
				// also yields false.
				if ((!_RegisterFileExists()) && (!MoveFilesOnConfigurationChange(productId)))
				{
					return false;
				}

				string registerFile = Path.Combine(ActivationRegisterFileDirectory, _fileName);
				XElement root = ReadRegisterFile(registerFile);

				return this._IsProductRegistered(productId, licenseUserId, root);
			}
		}

		public List<string> GetLicensesRegistrations(string productId)
		{
			lock (_lockObject)
			{

				string registerFile = Path.Combine(ActivationRegisterFileDirectory, _fileName);
				// Unlike IsProductRegistered, a missing register is an error here.
				if ((!_RegisterFileExists()) && (!MoveFilesOnConfigurationChange(productId)))
				{
					throw new FileNotFoundException("The activation register file could not be found", registerFile);
				}

				XElement root = ReadRegisterFile(registerFile);

				// Lists the LicenseUserId of every mapping whose ProductId matches, ignoring case.
				// The list is empty for an unreadable file.
				return (from c in root.Elements("ActivationMapping")
						where c.HasAttributes &&
								c.Attribute("ProductId").Value.Equals(productId, StringComparison.OrdinalIgnoreCase)
						select c.Attribute("LicenseUserId").Value).ToList();
			}
		}

		/// <summary>
		/// Checks if the product activation register exists. No further checks, mapping check, etc. Just checks if the register file is present or not.
		/// </summary>
		public bool RegisterFileExists()
		{
			lock (_lockObject)
			{
				// Checks only the current directory. Unlike the other public methods, it makes no
				// attempt to migrate a file from the registry-recorded location.
				return _RegisterFileExists();
			}
		}

		/// <summary>
		/// Registers a product in the product activation register
		/// </summary>
		public bool RegisterProduct(string productId, string licenseUserId, string productKey, Guid activationIdentifier)
		{
		    lock (_lockObject)
		    {
		        // A key is accepted only when its checksum suffix validates. An invalid key throws
		        // before anything on disk is touched.
		        if (!ProductKeyValidator.IsKeyValid(productKey))
		        {
		            throw new Exception(String.Format("The Activation Key '{0}' is not valid.", productKey));
		        }

		        if (!Directory.Exists(ActivationRegisterFileDirectory))
		        {
		            Directory.CreateDirectory(ActivationRegisterFileDirectory);
		        }

		        string registerFile = Path.Combine(ActivationRegisterFileDirectory, _fileName);

		        // The root comes from, in order: the existing file, a copy migrated from the
		        // registry-recorded directory, or a new empty ActivationMappings element when
		        // neither exists.
		        XElement root;
		        if (this._RegisterFileExists())
		        {
		            root = this.ReadRegisterFile(registerFile);
		        }
		        else
		        {
		            if (!MoveFilesOnConfigurationChange(productId))
		            {
		                root = new XElement("ActivationMappings");
		            }
		            else
		            {
		                root = ReadRegisterFile(registerFile);
		            }
		        }

		        // An existing product and user pair is rejected with an exception rather than
		        // overwritten, so each pair is stored only once.
		        if (this._IsProductRegistered(productId, licenseUserId, root))
		        {
		            throw new PelroVanException(m_namespaceName, m_className, "RegisterProduct", "The Product is already registered for the license", "");
		        }

		        // The Guid is stored in its default string form, which GetActivationIdentifier
		        // parses back.
		        root.Add(new XElement("ActivationMapping",
		            new XAttribute("ProductId", productId),
		            new XAttribute("LicenseUserId", licenseUserId),
		            new XAttribute("ProductKey", productKey),
		            new XAttribute("ActivationIdentifier", activationIdentifier)));

		        // The file is written before the registry path is updated. Registry errors are
		        // swallowed inside WriteRegistryFilePath, so only its argument checks, which run
		        // outside its try block, can propagate from here.
		        this.WriteRegisterFile(registerFile, root.ToString());
		        try
		        {
		            this.WriteRegistryFilePath(ActivationRegisterFileDirectory, productId);
		        }
		        catch
		        {
		            throw;
		        }

		        return true;
		    }
		}

		/// <summary>
		/// Gets the activation identifier for the specified product and license user ID
		/// </summary>
		public Guid GetActivationIdentifier(string productId, string licenseUserId)
		{
			lock (_lockObject)
			{
				string registerFile = Path.Combine(ActivationRegisterFileDirectory, _fileName);
				// A missing register throws FileNotFoundException. A product not registered for
				// the user throws PelroVanException.
				if ((!_RegisterFileExists()) && (!MoveFilesOnConfigurationChange(productId)))
				{
					throw new FileNotFoundException("The activation register file could not be found", registerFile);
				}
				XElement root = ReadRegisterFile(registerFile);
				
				if (!this._IsProductRegistered(productId, licenseUserId, root))
				{
					throw new PelroVanException(m_namespaceName, m_className, "GetActivationIdentifier", "The product is not registered for the license", string.Empty);
				}

				// Uses the same case-insensitive match as _IsProductRegistered, so the first match
				// is the mapping already checked. Its ActivationIdentifier string is parsed into a
				// Guid.
				return new Guid((from c in root.Elements("ActivationMapping")
						where (c.HasAttributes &&
							string.Equals(c.Attribute("ProductId").Value, productId, StringComparison.OrdinalIgnoreCase) &&
							string.Equals(c.Attribute("LicenseUserId").Value, licenseUserId, StringComparison.OrdinalIgnoreCase))
						select c.Attribute("ActivationIdentifier").Value).FirstOrDefault());
			}
		}

		/// <summary>
		///  Gets the product key for the given product
		/// </summary>
		/// <param name="productId"></param>
		/// <param name="licenseUserId"></param>
		/// <returns></returns>
		public string GetProductKey(string productId, string licenseUserId)
		{
			lock (_lockObject)
			{

				string registerFile = Path.Combine(ActivationRegisterFileDirectory, _fileName);
				if ((!_RegisterFileExists()) && (!MoveFilesOnConfigurationChange(productId)))
				{
					throw new FileNotFoundException("The activation register file could not be found", registerFile);
				}

				XElement root = ReadRegisterFile(registerFile);
				if (!this._IsProductRegistered(productId, licenseUserId, root))
				{
					throw new PelroVanException(m_namespaceName, m_className, "GetActivationKey", "The product is not registered for the license", string.Empty);
				}

				// Returns the ProductKey of the first mapping that matches product and user,
				// ignoring case. The preceding check guarantees this key is non-empty.
				return (from c in root.Elements("ActivationMapping")
							where (c.HasAttributes &&
								   string.Equals(c.Attribute("ProductId").Value, productId, StringComparison.OrdinalIgnoreCase) &&
								   string.Equals(c.Attribute("LicenseUserId").Value, licenseUserId, StringComparison.OrdinalIgnoreCase))
							select c.Attribute("ProductKey").Value).FirstOrDefault();
			}
		}

		public bool UnregisterProduct(string productId, string licenseUserId)
		{
			lock (_lockObject)
			{
				// Returns false only when there is no register here and none can be migrated.
				// Otherwise it returns true, even when no mapping matched.
				if (this._RegisterFileExists() || this.MoveFilesOnConfigurationChange(productId))
				{
					string registerFile = Path.Combine(ActivationRegisterFileDirectory, _fileName);
					XElement root = this.ReadRegisterFile(registerFile);
				    // Matching here uses ==, which is ordinal and case-sensitive, unlike the
				    // lookups above.
				    foreach (XElement element in from c in root.Elements("ActivationMapping")
				                                  where
				                                      c.Attribute("ProductId").Value == productId &&
				                                      c.Attribute("LicenseUserId").Value == licenseUserId
				                                  select c)
				    {
				        element.Remove();
				    }

				    // The whole document is rewritten even when nothing was removed.
				    WriteRegisterFile(registerFile, root.ToString());
					try
					{
						this.WriteRegistryFilePath(ActivationRegisterFileDirectory, productId);
					}
					catch
					{
						// Needed to write restricted registry keys
					}

					return true;
				}
				else
				{
					return false; // Nothing to unregister here!
				}
			}
		}

		#region Private Methods

		/// <summary>
		/// Checks if the product is registered for the given license userId on the specifed register file
		/// </summary>
		private bool _IsProductRegistered(string productId, string licenseUserId, XElement root)
		{
			// A product counts as registered only when the first mapping matching product and
			// user, ignoring case, has a non-empty ProductKey.
			if (
				string.IsNullOrEmpty(
					(from c in root.Elements("ActivationMapping")
					 where
						 c.HasAttributes &&
						 string.Equals(c.Attribute("ProductId").Value, productId, StringComparison.OrdinalIgnoreCase) &&
						 string.Equals(c.Attribute("LicenseUserId").Value, licenseUserId, StringComparison.OrdinalIgnoreCase)
					 select c.Attribute("ProductKey").Value).FirstOrDefault()))
				return false;

			return true;
			
		}

		/// <summary>
		/// Forces a migration from the registry-recorded directory even when a local file exists,
		/// overwriting that file. Any exception, including a failed argument check, becomes false.
		/// </summary>
		public bool TryUpdateRegisterFileAfterConfigChange(string productId)
		{
			try
			{
				lock(_lockObject)
				{
					return this.MoveFilesOnConfigurationChange(productId);		
				}		
			}
			catch
			{
				return false;
			}
		}

		/// <summary>
		/// Moves files based on configuration change
		/// </summary>
		/// <param name="productId"></param>
		/// <returns></returns>
		private bool MoveFilesOnConfigurationChange(string productId)
		{
			try
			{
				// Finds the directory recorded for the product's application and version. If that
				// directory holds a register file, the file and Identifier.dat are copied here and
				// this directory is recorded as the new location. A missing or unreadable registry
				// value gives false.
				string registryFilePath = this.GetRegistryFilePath(productId);

				if ((!string.IsNullOrEmpty(registryFilePath)) && (this.CopyFiles(registryFilePath, ActivationRegisterFileDirectory)))
				{
					this.WriteRegistryFilePath(ActivationRegisterFileDirectory, productId);
					return true;
				}
				else
				{
					return false;
				}
			}
			catch (Exception)
			{
				throw;
			}
		}

		private bool CopyFiles(string sourcePath, string destinationPath)
		{
			try
			{
				// Returns false when the source has no register file or a copy fails. The
				// identifier cache is copied only if present, and its absence still counts as
				// success. Copy errors are logged, not thrown.
				string sourceFilePath = Path.Combine(sourcePath, _fileName);
				if (!File.Exists(sourceFilePath))
				{
					return false;
				}
				File.Copy(sourceFilePath, Path.Combine(destinationPath, _fileName), true);

				sourceFilePath = Path.Combine(sourcePath, IDENTIFIERCACHEFILE);
				if (File.Exists(sourceFilePath))
				{
					File.Copy(sourceFilePath, Path.Combine(destinationPath, IDENTIFIERCACHEFILE), true);
				}
				return true;
			}
			catch (Exception ex)
			{
				EventLogHelper.WriteErrorEntry(EVENTSOURCENAME, String.Format("Unable to copy {0} from {1} to {2}.{3}", _fileName, sourcePath, destinationPath, ex.Message));
				return false;
			}
		}

		/// <summary>
		/// Gets active product registery path
		/// </summary>
		/// <param name="productId">associated product identity</param>
		/// <returns>registry activation file path</returns>
		private string GetRegistryFilePath(string productId)
		{
			Safe.ArgumentNotNullOrEmptyString(productId, "productId");
			Safe.ArgumentNotNullOrEmptyString(this.ApplicationConfigurationVersion, "ApplicationVersion");

			try
			{
				// The key is HKCU\Software\Pelrovan\<application name>\<configuration version>,
				// with value ACTFPATH. Returns null when the key or value is absent, the value is
				// not a string, or any registry error occurs.
				string registrySubKey = string.Format(@"Software\Pelrovan\{0}\{1}", ApplicationNameResolver.GetApplicationName(productId), this.ApplicationConfigurationVersion);
				RegistryKey actfSubKey = Registry.CurrentUser.OpenSubKey(registrySubKey);

				if (actfSubKey != null)
				{
					object value = actfSubKey.GetValue("ACTFPATH", null);
					if (value != null)
						return value as string;
				}

				return null;
			}
			catch
			{
				return null;
			}
		}

		/// <summary>
		/// Writes current active product registry activation file path
		/// </summary>
		/// <param name="productId">product identity</param>
		/// <param name="filePath">file path of the product registry activation file</param>
		private void WriteRegistryFilePath(string filePath, string productId)
		{
			// The directory comes first and the product id second.
			Safe.ArgumentNotNullOrEmptyString(productId, "productId");
			Safe.ArgumentNotNullOrEmptyString(this.ApplicationConfigurationVersion, "ApplicationVersion");
			Safe.ArgumentNotNullOrEmptyString(filePath, "filePath");

			try
			{
				string regSubKey = string.Format(@"Software\Pelrovan\{0}\{1}", ApplicationNameResolver.GetApplicationName(productId), this.ApplicationConfigurationVersion);
				// Opens the key for writing and creates it when absent. ACTFPATH is then
				// overwritten with the given directory.
				var registryKey = Registry.CurrentUser.OpenSubKey(regSubKey, true);
				if (registryKey == null)
				{
					registryKey = Registry.CurrentUser.CreateSubKey(regSubKey);
					if (registryKey != null)
						registryKey.SetValue("ACTFPATH", filePath, RegistryValueKind.String);
				}
				else
				{
					registryKey.SetValue("ACTFPATH", filePath, RegistryValueKind.String);
				}
			}
			catch
			{
				//No implementation needed.
			}
		}

		/// <summary>
		/// Checks if the product activation register exists. No further checks, mapping check, etc. Just checks if the register file is present or not.
		/// </summary>
		private bool _RegisterFileExists()
		{
			if (!Directory.Exists(this.ActivationRegisterFileDirectory))
			{
				return false;
			}

			if (!File.Exists(Path.Combine(this.ActivationRegisterFileDirectory, _fileName)))
			{
				return false;
			}

			return true;
		}

		/// <summary>
		/// Writes the register file
		/// </summary>
		private void WriteRegisterFile(string fileName, string content)
		{
			// The identifier is resolved once and used both for the key and for the protected
			// copy, so the two match for this write.
			string identifier = GetClientIdentifier();
			// FileMode.Create truncates any existing file. Disposing the CryptoStream before the
			// FileStream writes the final padded block, so this nesting order matters.
			using (FileStream fileStream = new FileStream(fileName, FileMode.Create, FileAccess.Write))
			{
				using (var encryptor = GetEncryptor(identifier).CreateEncryptor())
				{
					using (CryptoStream encryptedStream = new CryptoStream(fileStream, encryptor, CryptoStreamMode.Write))
					{
						var buf = Encoding.UTF8.GetBytes(content);
						encryptedStream.Write(buf, 0, buf.Length);
					}
				}
			}
			// Marks the cache stale so the next read decrypts what was just written.
			_fileDirty = true;
			try
			{
				// Saving the identifier lets RebuildRegisterFile decrypt this file later if the
				// identifier changes. A failure here only logs a warning, because the register
				// itself is already written.
				WriteProtectClientIdentifier(identifier);
			}
			catch (Exception ex)
			{
				EventLogHelper.WriteWarningEntry(EVENTSOURCENAME, string.Format("Unable to write protect client identifier.{0}{1}", Environment.NewLine, ex.BuildExceptionString(true)));
			}
		}

		/// <summary>
		/// Reads the register file
		/// </summary>
		private XElement ReadRegisterFile(string fileName)
		{
			try
			{
				_cachedFile = ReadRegisterFileImpl(fileName, false);
				return _cachedFile;
			}
			catch (Exception ex)
			{
				if (File.Exists(Path.Combine(this.ActivationRegisterFileDirectory, IDENTIFIERCACHEFILE)))
				{
					if (this.RebuildRegisterFile(fileName))
					{
						_cachedFile = ReadRegisterFileImpl(fileName, true);
						return _cachedFile;
					}
					var eventLogEntry = new StringBuilder("Unable to parse register file." + Environment.NewLine);
					eventLogEntry.AppendLine("The file may be corrupt or the file has been copied from a different computer.");
					eventLogEntry.AppendLine("You need to delete the file and reactivate the application in order to fix this issue");
					eventLogEntry.AppendLine(ex.BuildExceptionString(true));
					EventLogHelper.WriteErrorEntry(EVENTSOURCENAME, eventLogEntry.ToString());
					return new XElement("ActivationMappings");
				}
				else
				{
					var eventLogEntry = new StringBuilder("Unable to parse register file." + Environment.NewLine);
					eventLogEntry.AppendLine("The file may be corrupt or the file has been copied from a different computer.");
					eventLogEntry.AppendLine("You need to delete the file and reactivate the application in order to fix this issue");
					eventLogEntry.AppendLine(ex.BuildExceptionString(true));
					EventLogHelper.WriteErrorEntry(EVENTSOURCENAME, eventLogEntry.ToString());
					return new XElement("ActivationMappings");
				}
			}
		}

		private XElement ReadRegisterFileImpl(string fileName, bool writeEventLogOnFail)
		{
			try
			{
				// When not dirty, the cached root is returned without touching the disk. Changes
				// made to the file by anything other than this instance are not seen until this
				// instance writes.
				if (_fileDirty)
				{
					var identifier = this.GetClientIdentifier();
					var sb = new StringBuilder();
					using (var fileStream = new FileStream(fileName, FileMode.Open, FileAccess.Read, FileShare.Read))
					{
						using (var encryptor = this.GetEncryptor(identifier).CreateDecryptor())
						{
							using (var cryptoStream = new CryptoStream(fileStream, encryptor, CryptoStreamMode.Read))
							{
								var buf = new byte[1024];
								int readCount = 0;
								while ((readCount = cryptoStream.Read(buf, 0, buf.Length)) > 0)
								{
									sb.Append(Encoding.UTF8.GetString(buf, 0, readCount));
								}
							}
						}
					}
					_fileDirty = false;
					_cachedFile = XElement.Parse(sb.ToString());
				}
				return _cachedFile;
			}
			catch (Exception ex)
			{
				// Only the retry after a rebuild passes true. The first attempt stays silent
				// because ReadRegisterFile does its own logging or recovers.
				if (writeEventLogOnFail)
				{
					var eventLogEntry = new StringBuilder("Unable to parse register file." + Environment.NewLine);
					eventLogEntry.AppendLine("The file may be corrupt or the file has been copied from a different computer.");
					eventLogEntry.AppendLine("You need to delete the file and reactivate the application in order to fix this issue");
					eventLogEntry.AppendLine(ex.BuildExceptionString(true));
					EventLogHelper.WriteErrorEntry(EVENTSOURCENAME, eventLogEntry.ToString());
				}
				throw ex;
			}
		}

		/// <summary>
		/// Gets the symmetric encryptor using the machine identifier as key
		/// </summary>
		private SymmetricAlgorithm GetEncryptor(string identifier)
		{
			// The identifier bytes are the PBKDF2 salt and the file name is the password.
			// Rfc2898DeriveBytes needs a salt of at least 8 bytes, which the 8-character padding
			// in GetClientIdentifier provides.
			var salt = Encoding.UTF8.GetBytes(identifier);
			var key = new Rfc2898DeriveBytes(_fileName, salt);
			try
			{
				var rij = new RijndaelManaged();
				// Key bytes are drawn before IV bytes from the same derivation stream, so swapping
				// these lines changes both values. With Rijndael's default 256-bit key and 128-bit
				// block, this takes 32 bytes and then 16.
				rij.Key = key.GetBytes(rij.KeySize / 8);
				rij.IV = key.GetBytes(rij.BlockSize / 8);
				return rij;
			}
			catch (Exception)
			{
				// Fallback used when creating or configuring the Rijndael object throws.
				var aces = new AesCryptoServiceProvider();
				aces.Key = key.GetBytes(aces.KeySize / 8);
				aces.IV = key.GetBytes(aces.BlockSize / 8);
				return aces;
			}

		}

		/// <summary>
		/// Gets a machine identifier
		/// </summary>
		private string GetClientIdentifier()
		{
			string identifier = string.Empty;

			if (this._IsTerminalServerSession())
			{
				try
				{
					identifier = WindowsIdentity.GetCurrent().Name;
				}
				catch
				{
					identifier = Environment.UserDomainName + "\\" + Environment.UserName;
				}

				if (identifier != null)
				{
					identifier = identifier.ToUpper();
				}
			}
			else
			{
				identifier = ClientIdentifierManager.GetClientIdentifier();
			}

			if (identifier.IsNullOrEmpty())
			{
				identifier = Resource.ClientIdentifierFallback;
			}

			// Short identifiers are padded with 'O' to 8 characters, so PC1 becomes PC1OOOOO,
			// which makes the salt in GetEncryptor long enough.
			if (identifier.Length < 8)
			{
				identifier = identifier.PadRight(8, 'O');
			}

			// Every resolution, which happens on each write and each dirty read, appends a
			// timestamped line to CIRL.txt in the register directory. Failures to append are
			// ignored.
			WriteClientIdentifierResolveLog(identifier);

			return identifier;
		}

		/// <summary>
		/// If user is changed, the current register file are encrypted with the old user. Deleting the file is no option because all 
		/// activations will be lost. Instead we will try to find the original user used to encrypt the register file. We is the 
		/// user who has the same rights as the user who created the file.
		/// </summary>
		/// <param name="fileName"></param>
		/// <returns></returns>
		private bool RebuildRegisterFile(string fileName)
		{
			try
			{
				// Decrypts with the identifier saved at the last write. On success,
				// WriteRegisterFile re-encrypts the same content under the current identifier and
				// refreshes Identifier.dat. Returns false when no saved identifier can be read,
				// and decryption errors are logged and also give false.
				var identifier = this.ReadUnprotectClientIdentifier();
				if (identifier != null)
				{
					var sb = new StringBuilder();
					using (var fileStream = new FileStream(fileName, FileMode.Open, FileAccess.Read, FileShare.Read))
					{
						using (var encryptor = this.GetEncryptor(identifier).CreateDecryptor())
						{
							using (var cryptoStream = new CryptoStream(fileStream, encryptor, CryptoStreamMode.Read))
							{
								var buf = new byte[1024];
								int readCount = 0;
								while ((readCount = cryptoStream.Read(buf, 0, buf.Length)) > 0)
								{
									sb.Append(Encoding.UTF8.GetString(buf, 0, readCount));
								}
							}
						}
					}
					_fileDirty = true;
					this.WriteRegisterFile(fileName, sb.ToString());
					return true;
				}
				return false;
			}
			catch (Exception ex)
			{
				var eventLogEntry = new StringBuilder("Unable to rebuild register file." + Environment.NewLine);
				eventLogEntry.AppendLine("The file may be corrupt or the file has been copied from a different computer.");
				eventLogEntry.AppendLine("You need to delete the file and reactivate the application in order to fix this issue");
				eventLogEntry.AppendLine(ex.BuildExceptionString(true));
				EventLogHelper.WriteErrorEntry(EVENTSOURCENAME, eventLogEntry.ToString());
				return false;
			}
		}

		/// <summary>
		/// When the client identifier is overriden or modified in configuration we need to cache the old client identifier to be able to read the register file.
		/// </summary>
		/// <param name="identifier">the client identifier to save</param>
		private void WriteProtectClientIdentifier(string identifier)
		{
			try
			{
				// Uses DPAPI with CurrentUser scope and the file name as entropy, so only the same
				// Windows user with the same file name can recover the identifier. Each write
				// replaces the previous cache file.
				var encryptedIdentifier = System.Security.Cryptography.ProtectedData.Protect(Encoding.UTF8.GetBytes(identifier), Encoding.UTF8.GetBytes(_fileName), System.Security.Cryptography.DataProtectionScope.CurrentUser);
				using (var fileStream = new FileStream(Path.Combine(this.ActivationRegisterFileDirectory, IDENTIFIERCACHEFILE), FileMode.Create, FileAccess.Write, FileShare.None))
				{
					fileStream.Write(encryptedIdentifier, 0, encryptedIdentifier.Length);
					fileStream.Flush();
					fileStream.Close();
				}
			}
			catch (Exception)
			{
				throw;
			}
		}

		/// <summary>
		/// Reads the protected client identifier
		/// </summary>
		private string ReadUnprotectClientIdentifier()
		{
			try
			{
				// Returns null when the cache file is missing or was protected by another user or
				// with other entropy, for example under a SYS_ file name.
				var unprotectedData = System.Security.Cryptography.ProtectedData.Unprotect(File.ReadAllBytes(Path.Combine(this.ActivationRegisterFileDirectory, IDENTIFIERCACHEFILE)), Encoding.UTF8.GetBytes(_fileName), System.Security.Cryptography.DataProtectionScope.CurrentUser);
				return Encoding.UTF8.GetString(unprotectedData);
			}
			catch
			{
				// No need to throw here. The method is a fallback
				return null;
			}
		}

		/// <summary>
		/// Checks if the system is running on a Terminal Server (Session Host)
		/// </summary>
		/// <returns>true if machine is running in terminal server mode</returns>
		private bool _IsTerminalServerSession()
		{
			// Only the lowest bit of the metric is tested. If the call throws, a remote session is
			// assumed, which switches the file name to the SYS_ form and the identifier to the
			// account name.
			try
			{
				return ((GetSystemMetrics(SM_REMOTESESSION) & 1) != 0);
			}
			catch (Exception ex)
			{
				EventLogHelper.CreateEventSourceIfNotExists(EVENTSOURCENAME);
				EventLogHelper.WriteErrorEntry(EVENTSOURCENAME,
				  "Unable to check Terminal Server Session State. Terminal Server Session is assumed."
				  + Environment.NewLine
				  + ex.BuildExceptionString(true));
				return true;
			}
		}

		/// <summary>
		/// Writes identifier resolve log
		/// </summary>
		private void WriteClientIdentifierResolveLog(string identifier)
		{
			try
			{
				File.AppendAllText(Path.Combine(this.ActivationRegisterFileDirectory, "CIRL.txt"), string.Format("{0} : {1}{2}", DateTime.Now, identifier, Environment.NewLine));
			}
			catch
			{
			}
		}

		#endregion
	}
}
