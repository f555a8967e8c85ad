/*
 * Wraps a language short name and resolves it to a CultureInfo and native display name on first
 * use. Every public getter calls SetCultInfo while no culture is cached, so the lookup runs on
 * whichever property is read first and the result is kept afterward. Text and ToString give the
 * short name in parentheses followed by the native name.
 */
using System;
using System.Globalization;

namespace Pelrovan.Common
{
    public class pbCultureInfoWrapper
    {
        CultureInfo m_cultInfo;

        /// <summary>
        /// Will lazily create and return a CultureInfo instance based on
        /// the language shortname(i.e. it = Italian). The constructor only
        /// sets the language shortname
        /// </summary>
        public CultureInfo CultureInfo
        {
            get
            {
                if (m_cultInfo == null)
                    SetCultInfo();
                return m_cultInfo;
            }
        }

        // stores the language shortname which doesn't change
        string m_languageShortName;

        /// <summary>
        /// Stores the languages 2-4 letter shortname (i.e. it = Italian)
        /// </summary>
        public String LanguageShortName
        {
            get
            {
                // Reading the short name also triggers the culture lookup, so it can raise the
                // same exceptions that the CultureInfo constructors raise for a name they reject.
                if (m_cultInfo == null)
                    SetCultInfo();
                return m_languageShortName;
            }
        }

        // stores the language longname
        string m_languageLongName;

        /// <summary>
        /// Returns the language shortname in parentheses followed by the CultureInfo's native name.
        /// If no CultureInfo is available, the shortname in parentheses is followed by "???".
        /// For example, for the shortname "xy" the Text property would return "(xy) ???"
        /// </summary>
        public string Text
        {
            get
            {
                try
                {
                    if (m_cultInfo == null)
                        SetCultInfo();
                }
                catch (CultureNotFoundException)
                {
                }

                if (m_cultInfo == null)
                    return "(" + m_languageShortName + ") " + "???";
                else
                    return "(" + m_languageShortName + ") " + m_languageLongName;
            }
        }

        /// <summary>
        /// Sets the shortname of the language (i.e. it = Italian).
        /// </summary>
        /// <param name="name">Short name of language (i.e. it = Italian)</param>
        public pbCultureInfoWrapper(String name)
        {
            m_languageShortName = name;
        }

        /// <summary>
        /// Equal to the Text property
        /// </summary>
        /// <returns></returns>
        public override string ToString()
        {
            return Text;
        }

        #region private methods

        /// <summary>
        /// A null short name fails on the Length check. Any exception leaves m_cultInfo null, so
        /// the next getter tries again.
        /// </summary>
        private void SetCultInfo()
        {
            if (m_languageShortName.Length == 2)
            {
                CultureInfo currCult = new CultureInfo(m_languageShortName);
                // The display name comes from the culture built directly from the short name,
                // before any conversion, so it is the neutral culture's native name.
                m_languageLongName = currCult.NativeName;
                // A neutral language ID (LCID below 0x400 (1024)) is turned into
                // the specific culture by adding 0x400.
                if (currCult.LCID < 0x400)
                {
                    // Example: a neutral culture with LCID 0x10 is replaced by the culture with
                    // LCID 0x410.
                    m_cultInfo = new CultureInfo(currCult.LCID + 0x400);
                }
                else
                {
                    m_cultInfo = currCult;
                }
            }
            else
            {
                // Names of any other length are used exactly as given, with no neutral-to-specific
                // step, and the display name comes from that same culture.
                m_cultInfo = new CultureInfo(m_languageShortName);
                m_languageLongName = m_cultInfo.NativeName;

            }
        }
        #endregion
    }
}
