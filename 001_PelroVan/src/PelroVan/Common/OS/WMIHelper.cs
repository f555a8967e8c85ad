/*
 * Collects operating system and processor details from WMI once, inside the constructor, and keeps
 * them in settable properties that run no further queries. The constructor first gives every value
 * a default of "NA" or Unknown. It then runs a Win32_OperatingSystem query and a Win32_Processor
 * query, each in its own try block with an empty catch. A failing query therefore leaves its
 * defaults in place and does not stop the other. Is64BitOS and Platform only read the stored
 * values, so they reflect the machine at construction time, or whatever a caller has assigned
 * since.
 */
using System;
using System.Management;

namespace Pelrovan.Common.OS
{
    /// <summary>
    /// Class WMIHelper
    /// </summary>
    public class WMIHelper
    {
        /// <summary>
        /// Initialize class and get the data for the running os.
        /// <para>Use the properties to get the data in the class</para>
        /// </summary>
        public WMIHelper()
        {
            #region Get os Info

            try
            {
                // Defaults are set before any query so that a property that WMI does not return,
                // returns as null or fails to read still holds a defined value rather than null;
                // callers can test for "NA" or Unknown.
                this.OSName = "NA";
                this.OSArchitecture = OSArchitectures.Unknown;   ;
                this.OSProductSuite = "NA";
                this.CodeSet = "NA";
                this.CountryCode = "NA";
                this.CSName = "NA";
                this.Status = "NA";
                this.FreePhysicalMemory = "NA";
                this.TotalVirtualMemorySize = "NA";
                // Starts as Unknown so that a failed processor query, or an Architecture value
                // that doesn't parse, still leaves a valid enum value.
                this.ProcessorArchitecture = PlatformArchitectures.Unknown;

                try
                {
                    // Every property of every returned instance is visited and matched by name. If
                    // more than one instance comes back, values from a later instance overwrite
                    // those from an earlier one.
                    using (ManagementObjectSearcher searcher = new ManagementObjectSearcher(new ObjectQuery("SELECT * FROM Win32_OperatingSystem")))
                    {
                        foreach (ManagementObject queryObj in searcher.Get())
                        {
                            foreach (var item in queryObj.Properties)
                            {
                                // Null values are skipped, so the matching property keeps its "NA"
                                // or Unknown default.
                                if (item.Value != null)
                                {
                                    switch (item.Name)
                                    {
                                        case "Caption":
                                            this.OSName = item.Value.ToString();
                                            break;
                                        case "OSArchitecture":
                                            // The architecture arrives as text and only its
                                            // leading digits are checked: "64-bit" becomes b64 and
                                            // "32-bit" becomes b32, and any other text gives
                                            // Unknown.
                                            string osArc = item.Value.ToString();
                                            if (osArc.StartsWith("32"))
                                            {
                                                this.OSArchitecture = OSArchitectures.b32;
                                            }
                                            else if (osArc.StartsWith("64"))
                                            {
                                                this.OSArchitecture = OSArchitectures.b64;
                                            }
                                            else
                                            {
                                                this.OSArchitecture = OSArchitectures.Unknown;
                                            }
                                            break;
                                        case "OSProductSuite":
                                            this.OSProductSuite = item.Value.ToString();
                                            break;
                                        case "CodeSet":
                                            this.CodeSet = item.Value.ToString();
                                            break;
                                        case "CountryCode":
                                            this.CountryCode = item.Value.ToString();
                                            break;
                                        case "CSName":
                                            this.CSName = item.Value.ToString();
                                            break;
                                        case "Status":
                                            this.Status = item.Value.ToString();
                                            break;
                                        // The memory figures are stored as the raw WMI text, not
                                        // converted to numbers, so callers must parse them
                                        // themselves.
                                        case "FreePhysicalMemory":
                                            this.FreePhysicalMemory = item.Value.ToString();
                                            break;
                                        case "TotalVirtualMemorySize":
                                            this.TotalVirtualMemorySize = item.Value.ToString();
                                            break;
                                    }
                                }
                            }
                        }
                    }
                }
                catch
                { }

                // Runs even when the operating system query failed, because the empty catch above
                // swallowed that exception.
                try
                {
                    using (ManagementObjectSearcher searcher = new ManagementObjectSearcher(new ObjectQuery("SELECT * FROM Win32_Processor")))
                    {
                        this.ProcessorArchitecture = PlatformArchitectures.Unknown;

                        // When several processor instances are returned, each one overwrites
                        // ProcessorArchitecture, so the value from the last instance is the one
                        // kept.
                        foreach (ManagementObject queryObj in searcher.Get())
                        {
                            foreach (var item in queryObj.Properties)
                            {
                                if (item.Value != null)
                                {
                                    if (item.Name == "Architecture")
                                    {
                                        int procArch = -1;
                                        // The value is converted through its string form. If it
                                        // doesn't parse as an integer, ProcessorArchitecture keeps
                                        // Unknown.
                                        if ( int.TryParse(item.Value.ToString(),out procArch))
                                        {
                                            // Each numeric code maps to one enum member, for
                                            // example 9 gives X64 and 0 gives X86; any code not
                                            // listed here gives Unknown.
                                            switch (procArch)
                                            {
                                                case 0:
                                                    this.ProcessorArchitecture = PlatformArchitectures.X86;
                                                    break;
                                                case 1:
                                                    this.ProcessorArchitecture = PlatformArchitectures.MIPS;
                                                    break;
                                                case 2:
                                                    this.ProcessorArchitecture = PlatformArchitectures.ALPHA;
                                                    break;
                                                case 3:
                                                    this.ProcessorArchitecture = PlatformArchitectures.POWERPC;
                                                    break;
                                                case 6:
                                                    this.ProcessorArchitecture = PlatformArchitectures.IA64;
                                                    break;
                                                case 9:
                                                    this.ProcessorArchitecture = PlatformArchitectures.X64;
                                                    break;
                                                default:
                                                    this.ProcessorArchitecture = PlatformArchitectures.Unknown;
                                                    break;
                                            }

                                        }

                                    }
                                }
                            }
                        }
                    }
                }
                catch
                { }
            }
            catch (Exception ex)
            {
                // Only reached by an exception raised outside the two inner try blocks; the
                // original exception is kept as the inner exception.
                throw new PelroVanException("Error getting system information.", ex);
            }

            #endregion

        }
        /// <summary>
        /// Get or set Operating System Name
        /// </summary>
        public string OSName { get; set; }
        /// <summary>
        /// Get or set OSArchitecture
        /// </summary>
        public OSArchitectures OSArchitecture { get; set; }
        /// <summary>
        /// Get or set OSProductSuite
        /// </summary>
        public string OSProductSuite { get; set; }
        /// <summary>
        /// Get or set CodeSet
        /// </summary>
        public string CodeSet { get; set; }
        /// <summary>
        /// Get or set CountryCode
        /// </summary>
        public string CountryCode { get; set; }
        /// <summary>
        /// Get or set CSName
        /// </summary>
        public string CSName { get; set; }
        /// <summary>
        /// Get or set Status
        /// </summary>
        public string Status { get; set; }
        /// <summary>
        /// Get or set FreePhysicalMemory
        /// </summary>
        public string FreePhysicalMemory { get; set; }
        /// <summary>
        /// Get or set TotalVirtualMemorySize
        /// </summary>
        public string TotalVirtualMemorySize { get; set; }

        /// <summary>
        /// Get or Set the processor architecture
        /// </summary>
        public PlatformArchitectures ProcessorArchitecture { get; set; }

        /// <summary>
        /// Returns true if the running os is 64-bit
        /// </summary>
        public bool Is64BitOS
        {
            get
            {
                try
                {
                    // Compares the value captured in the constructor and runs no new WMI query, so
                    // a failed operating system query makes this false.
                    return OSArchitecture == OSArchitectures.b64;
                }
                catch
                {
                    return false;
                }
            }
        }

        /// <summary>
        /// Returns the processor platform that is reported by windows 
        /// </summary>
        public PlatformArchitectures Platform
        {
            get
            {
                try
                {
                    // Returns the same stored value as ProcessorArchitecture, so assigning that
                    // property changes what Platform reports.
                    return ProcessorArchitecture;
                }
                catch
                {
                    return PlatformArchitectures.Unknown;
                }
            }
        }

    }
}
