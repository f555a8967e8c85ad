/*
 * Carries the result of a license-definition check to event handlers: the license now in effect,
 * the license it was compared with, what changed, and how the detection attempt ended. The setters
 * are internal, so only code in the same assembly fills these in, and handlers only read them.
 */
using System;
using PelroVan.Common.Licensing;

namespace Pelrovan.Common.Licensing.Monitoring
{
	/// <summary>
	/// Holds information about a <see ref="LicenseDefinitionChanged"/> event
	/// </summary>
	public class LicenseDefinitionCheckedEventArgs : EventArgs
	{
		#region Private members
		private PelroVanLicense m_license;
		private PelroVanLicense m_originalLicense;
		private LicenseDefinitionChange m_changes;
		private LicenseDefinitionChangeDetectionAttempt m_changeDetectionAttempt;
		#endregion

		#region Properties

		/// <summary>
		/// The currently active <see cref="PelroVanLicense"/>
		/// </summary>
		public PelroVanLicense License
		{
			get
			{
				return m_license;
			} internal set
			{
				m_license = value;
			}
		}

		/// <summary>
		/// The original <see cref="PelroVanLicense"/>
		/// </summary>
		public PelroVanLicense OriginalLicense
		{
			get
			{
				return m_originalLicense;
			}
			internal set
			{
				m_originalLicense = value;
			}
		}

		/// <summary>
		/// Defines what has changed during the detection
		/// </summary>
		public LicenseDefinitionChange Changes
		{
			get
			{
				return m_changes;
			}
			internal set
			{
				m_changes = value;
			}
		}

		/// <summary>
		/// Defines the result of the license definition check
		/// </summary>
		public LicenseDefinitionChangeDetectionAttempt ChangeDetectionAttempt
		{
			get
			{
				return m_changeDetectionAttempt;
			}
			internal set
			{
				m_changeDetectionAttempt = value;
			}
		}
		#endregion

		/// <summary>
		/// Both enum values start as Undefined, and License and OriginalLicense stay null until
		/// they are set.
		/// </summary>
		public LicenseDefinitionCheckedEventArgs()
		{
			m_changes = LicenseDefinitionChange.Undefined;
			m_changeDetectionAttempt = LicenseDefinitionChangeDetectionAttempt.Undefined;
		}

		/// <summary>
		/// Leaves ChangeDetectionAttempt as Undefined. Use the four-argument form when the outcome
		/// of the attempt is known.
		/// </summary>
		public LicenseDefinitionCheckedEventArgs(PelroVanLicense license, PelroVanLicense originalLicense, LicenseDefinitionChange changes)
		{
			m_license = license;
			m_originalLicense = originalLicense;
			m_changes = changes;
			m_changeDetectionAttempt = LicenseDefinitionChangeDetectionAttempt.Undefined;
		}

		/// <summary>
		/// Sets every value directly and does no checking, so null licenses or Undefined values
		/// pass through unchanged.
		/// </summary>
		public LicenseDefinitionCheckedEventArgs(PelroVanLicense license, PelroVanLicense originalLicense, LicenseDefinitionChange changes,LicenseDefinitionChangeDetectionAttempt  changeDetectionAttempt)
		{
			m_license = license;
			m_originalLicense = originalLicense;
			m_changes = changes;
			m_changeDetectionAttempt = changeDetectionAttempt;
		}
	}
}
