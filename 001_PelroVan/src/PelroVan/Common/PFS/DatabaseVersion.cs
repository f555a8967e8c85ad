/*
 * Holds a three-part database version (major, minor, revision) that is built from integers or
 * parsed from a dot-separated string, then compared and formatted. The string constructor goes
 * through Parse, which first checks the whole string with CanParse and leaves 0.0.0 when the check
 * fails. Equality and ordering compare major, then minor, then revision, while
 * EqualsExceptRevision ignores the revision. ToString pads minor and revision to three digits, so
 * 1.2.3 prints as "1.002.003".
 */
using System;

using System.Globalization;
namespace Pelrovan.Common.PFS
{
    public struct DatabaseVersion
    {
        #region Properties
        private int _majorVersion;
        private int _minorVersion;
        private int _revision;

        public int MajorVersion
        {
            get
            {
                return _majorVersion;
            }
            set
            {
                if (_majorVersion != value)
                {
                    _majorVersion = value;
                }
            }
        }

        public int MinorVersion
        {
            get
            {
                return _minorVersion;
            }
            set
            {
                if (_minorVersion != value)
                {
                    _minorVersion = value;
                }
            }
        }

        public int Revision
        {
            get
            {
                return _revision;
            }
            set
            {
                if (_revision != value)
                {
                    _revision = value;
                }
            }
        }
        #endregion

        public DatabaseVersion(int majorVersion, int minorVersion, int revision)
        {
            _majorVersion = majorVersion;
            _minorVersion = minorVersion;
            _revision = revision;
        }
        /// <summary>
        /// Input that Parse rejects leaves the version at 0.0.0 rather than throwing. The catch
        /// also resets all three fields to zero if Parse itself throws.
        /// </summary>
        public DatabaseVersion(string dbVersion)
        {
            try
            {
                Parse(dbVersion, out _majorVersion, out _minorVersion, out _revision);
            }
            catch (Exception)
            {
                _majorVersion = 0;
                _minorVersion = 0;
                _revision = 0;
            }
        }

        /// <summary>
        /// Compares only major and minor, so 2.1.5 and 2.1.9 match but 2.2.0 does not.
        /// </summary>
        public bool EqualsExceptRevision(DatabaseVersion version)
        {
            return ((version._majorVersion == _majorVersion) &&
                    (version._minorVersion == _minorVersion));
        }

        public static bool CanParse(string dbVersion)
        {
            // Validate arguments
            if (String.IsNullOrEmpty(dbVersion))
            {
                return false;
            }
            // Make sure the inbound string is of the correct format
            string[] versionParts = dbVersion.Split(new char[] {'.'});
            if (versionParts.Length == 0)
            {
                return false;
            }

            int dummy = 0;

            for (int index=0; index < versionParts.Length;index++)
            {
                // One bad part rejects the whole string. For example, "1..2" has an empty middle
                // part that fails TryParse.
                if (!Int32.TryParse(versionParts[index], 
                    System.Globalization.NumberStyles.Any, 
                    CultureInfo.InvariantCulture, out dummy))
                {
                    return false;
                }
            }

            return true;
        }

        /// <summary>
        /// Sets every out value to zero first, so each early return yields zero for any field it
        /// has not parsed.
        /// </summary>
        private static void Parse(string dbVersion, out int majorVersion, out int minorVersion, out int revision)
        {
            // set default values
            majorVersion = 0;
            minorVersion = 0;
            revision = 0;

            if (!CanParse(dbVersion))
            {
                return;
            }

            // Validate arguments
            if (String.IsNullOrEmpty(dbVersion))
            {
                return;
            }

            // Make sure the inbound string is of the correct format
            string[] versionParts = dbVersion.Split(new char[] { '.' });
            if (versionParts.Length == 0)
            {
                return;
            }

            if (versionParts.Length > 2)
            {
                if (!Int32.TryParse(versionParts[0],
                    System.Globalization.NumberStyles.Any,
                    CultureInfo.InvariantCulture, out majorVersion))
                {
                    majorVersion = 0;
                }

                if (!Int32.TryParse(versionParts[1], 
                    System.Globalization.NumberStyles.Any, 
                    CultureInfo.InvariantCulture, 
                    out minorVersion))
                {
                    minorVersion = 0;
                }

                if (!Int32.TryParse(versionParts[2], 
                    System.Globalization.NumberStyles.Any, 
                    CultureInfo.InvariantCulture, 
                    out revision))
                {
                    revision = 0;
                    return;
                }
            }
            else
            {
                // With one or two parts the revision stays 0: "5" gives 5.0.0 and "5.2" gives
                // 5.2.0.
                if (!Int32.TryParse(versionParts[0],
                    System.Globalization.NumberStyles.Any,
                    CultureInfo.InvariantCulture, out majorVersion))
                {
                    majorVersion = 0;
                }

                // The length test short-circuits, so a single-part string never reaches
                // versionParts[1].
                if (versionParts.Length < 2 || !Int32.TryParse(versionParts[1],
                    System.Globalization.NumberStyles.Any,
                    CultureInfo.InvariantCulture,
                    out minorVersion))
                {
                    minorVersion = 0;
                } return;
            }
    }

        /// <summary>
        /// D3 pads to at least three digits without truncating, so 2.5.12 prints as "2.005.012".
        /// Because leading zeros parse back, that string round-trips to 2.5.12.
        /// </summary>
        public override string ToString()
        {
            return String.Format(CultureInfo.InvariantCulture, "{0}.{1:D3}.{2:D3}", this._majorVersion, this._minorVersion, this._revision);
        }

        /// <summary>
        /// Versions that are equal field by field always get the same XOR hash. Different versions
        /// can share one: 1.2.3 and 3.2.1 both hash to 0.
        /// </summary>
        public override int GetHashCode()
        {
            return (this._majorVersion ^ this._minorVersion ^ this._revision);
        }

        /// <summary>
        /// Returns false for null or any type other than DatabaseVersion; otherwise the comparison
        /// defers to the == operator.
        /// </summary>
        public override bool Equals(object obj)
        {
            if (obj == null)
            {
                return false;
            }
            if (typeof(DatabaseVersion) != obj.GetType())
            {
                return false;
            }
            if (ReferenceEquals(this, obj))
            {
                return true;                
            }
            DatabaseVersion version = (DatabaseVersion)obj;
            return (version == this);
        }

        /// <summary>
        /// Two versions are equal only when all three fields match.
        /// </summary>
        public static bool operator ==(DatabaseVersion version1, DatabaseVersion version2)
        {
            if (ReferenceEquals(version1, version2))
            {
                return true;
            }
            return ((version1._majorVersion == version2._majorVersion) && (version1._minorVersion == version2._minorVersion) && (version1._revision == version2._revision));
        }

        public static bool operator !=(DatabaseVersion version1, DatabaseVersion version2)
        {
            if (ReferenceEquals(version1, version2))
            {
                return false;
            }
            return ((version1._majorVersion != version2._majorVersion) || (version1._minorVersion != version2._minorVersion) || (version1._revision != version2._revision));
        }

        /// <summary>
        /// Compares in lexicographic order by field. For example, 2.0.0 &gt; 1.9.999 is decided by
        /// major, and 1.3.0 &gt; 1.2.9 by minor once the majors tie.
        /// </summary>
        public static bool operator >(DatabaseVersion version1, DatabaseVersion version2)
        {
            // if the two instances are the same instance, they cannot be greater.
            if (ReferenceEquals(version1, version2))
            {
                return false;
            }

            // if the first instance has a major version greater than the second instance
            // it is a greater version
            if (version1._majorVersion > version2._majorVersion)
            {
                return true;
            }

            // if the major versions are the same, consider the minor version
            if (version1._majorVersion == version2._majorVersion)
            {
                // if minor version of the first instance is greater then minor version of
                // the second instance, the first version is greater
                if (version1._minorVersion > version2._minorVersion)
                {
                    return true;
                }

                // if the minor versions are the same, consider the revisions
                if (version1._minorVersion == version2._minorVersion)
                {
                    // if the revision of the first instance is greater then the revision of
                    // the second instance, the first instance is greater 
                    if (version1._revision > version2._revision)
                    {
                        return true;
                    }
                }
            }
            return false;
        }

        public static bool operator <(DatabaseVersion version1, DatabaseVersion version2)
        {
            if (ReferenceEquals(version1, version2))
            {
                return false;
            }

            if (version1._majorVersion < version2._majorVersion)
            {
                return true;
            }

            if (version1._majorVersion == version2._majorVersion)
            {
                if (version1._minorVersion < version2._minorVersion)
                {
                    return true;
                }

                if (version1._minorVersion == version2._minorVersion)
                {
                    if (version1._revision < version2._revision)
                    {
                        return true;
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// Combines &gt; and ==, so 1.2.3 &gt;= 1.2.3 is true through the equality branch.
        /// </summary>
        public static bool operator >=(DatabaseVersion version1, DatabaseVersion version2)
        {
            if (ReferenceEquals(version1, version2))
            {
                return true;
            }

            if (version1 > version2)
            {
                return true;
            }

            if (version1 == version2)
            {
                return true;
            }
            return false;
        }

        public static bool operator <=(DatabaseVersion version1, DatabaseVersion version2)
        {
            if (ReferenceEquals(version1, version2))
            {
                return true;
            }

            if (version1 < version2)
            {
                return true;
            }
            if (version1 == version2)
            {
                return true;
            }
            return false;
        }
    }
}
