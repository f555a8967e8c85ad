/*
 * Keeps four descriptive strings, an optional XML element and a payload string in step with each
 * other. Setting a string property, setting Data, or using the four-argument constructor rebuilds
 * the payload as a VersionInfo element that carries attributes and a Data child. Setting Payload,
 * or using the one-string constructor, parses that text back into the fields. CreatePayload is a
 * one-call route from the four strings to the payload text.
 */
using System;
using System.Linq;
using System.Xml.Linq;

namespace Pelrovan.Common.Communication.Network
{
    /// <summary>
    /// This class encapsulates installed applicaton data
    /// </summary>
    public sealed class PayloadBuilder
    {
        /// <summary>
        /// These four strings become attributes of the compiled element; _payload holds the text
        /// that Payload returns.
        /// </summary>
        private string _appVersion;
        private string _appType;
        private string _sqlServerInstance;
        private string _database;
        private string _payload;
        private XElement _data;

        public string AppVersion
        {
            get { return _appVersion; }
            set
            {
                // Assigning a value equal to the current one skips the rebuild, so setting null on
                // a field that is already null does nothing.
                if (value != _appVersion)
                {
                    _appVersion = value;
                    CompilePayload();
                }
            }
        }

        public string AppType
        {
            get { return _appType; }
            set
            {
                if (value != _appType)
                {
                    _appType = value;
                    CompilePayload();
                }
            }
        }

        public string SqlServerInstance
        {
            get { return _sqlServerInstance; }
            set
            {
                if (value != _sqlServerInstance)
                {
                    _sqlServerInstance = value;
                    CompilePayload();
                }
            }
        }

        public string Database
        {
            get { return _database; }
            set
            {
                if (value != _database)
                {
                    _database = value;
                    CompilePayload();
                }
            }
        }

        /// <summary>
        /// Gets or sets the payload.
        /// </summary>
        /// <value>
        /// The payload.
        /// </value>
        public string Payload
        {
            get { return _payload; }
            set
            {
                // Assigning the same text again does not parse it a second time.
                if (value != _payload)
                {
                    _payload = value;
                    DecompilePayload();
                }
            }
        }

        /// <summary>
        /// Gets or sets the data.
        /// </summary>
        /// <value>
        /// The data.
        /// </value>
        public XElement Data
        {
            get { return _data; }
            set
            {
                // Unlike the string setters, Data has no equality check, so assigning any element,
                // even the current one, rebuilds the payload.
                _data = value;
                CompilePayload();
            }
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="PayloadBuilder"/> class.
        /// </summary>
        public PayloadBuilder()
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="PayloadBuilder"/> class.
        /// </summary>
        /// <param name="appType">Type of the app.</param>
        /// <param name="appVersion">The app version.</param>
        /// <param name="sqlServerInstance">The SQL server instance.</param>
        /// <param name="database">The database.</param>
        public PayloadBuilder(string appType, string appVersion, string sqlServerInstance, string database)
        {
            _appType = appType;
            _appVersion = appVersion;
            _database = database;
            _sqlServerInstance = sqlServerInstance;

            // Compiling here makes Payload ready right after construction: ("Server", "2.1", null,
            // "Main") yields a VersionInfo element with AppType, AppVersion and Database
            // attributes and an empty Data child.
            CompilePayload();
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="PayloadBuilder"/> class.
        /// </summary>
        /// <param name="payload">The payload.</param>
        public PayloadBuilder(string payload)
        {
            _payload = payload;

            // Parsing here fills the fields from the given text; null, empty or invalid text
            // leaves them null.
            DecompilePayload();
        }

        public static string CreatePayload(string appType, string appVersion, string sqlServerInstance, string database)
        {
            // Only the Payload text of the temporary builder is returned.
            return new PayloadBuilder(appType, appVersion, sqlServerInstance, database).Payload;
        }

        private void CompilePayload()
        {
            //create the container element for the version info
            XElement versionInfoElement = new XElement("VersionInfo");

            // Null and empty values are left out as attributes, so a builder parsed from this
            // payload reads them back as null.
            if (!string.IsNullOrEmpty(_appType))
            {
                versionInfoElement.Add(new XAttribute("AppType", _appType));
            }

            if (!string.IsNullOrEmpty(_appVersion))
            {
                versionInfoElement.Add(new XAttribute("AppVersion", _appVersion));
            }

            if (!string.IsNullOrEmpty(_database))
            {
                versionInfoElement.Add(new XAttribute("Database", _database));
            }

            if (!string.IsNullOrEmpty(_sqlServerInstance))
            {
                versionInfoElement.Add(new XAttribute("SqlServerInstance", _sqlServerInstance));
            }

            // The Data child is written even when _data is null, and it is then empty.
            XElement additionalDataElement = new XElement ("Data");
            if (_data != null)
            {
                additionalDataElement.Add(_data);
            }

            versionInfoElement.Add(additionalDataElement);

            // XElement.ToString produces indented text, so the payload may span several lines.
            _payload = versionInfoElement.ToString();
        }

        private void DecompilePayload()
        {
            // A null or empty payload clears every field, Data included.
            if (!string.IsNullOrEmpty(_payload))
            {
                XElement versionInfoElement;

                try
                {
                    // On text that is not valid XML, the four strings and the payload itself are
                    // set to null, so Payload then reads null.
                    versionInfoElement = XElement.Parse(_payload);
                }
                catch (Exception)
                {
                    _appType = null;
                    _appVersion = null;
                    _database = null;
                    _payload = null;
                    _sqlServerInstance = null;

                    return;
                }

                // Each field is overwritten only if its attribute is present; an absent attribute
                // leaves the field holding its earlier value.
                if (versionInfoElement != null)
                {
                    XAttribute attr = versionInfoElement.Attribute("AppType");

                    if (attr != null)
                    {
                        _appType = attr.Value;
                    }

                    attr = versionInfoElement.Attribute("AppVersion");

                    if (attr != null)
                    {
                        _appVersion = attr.Value;
                    }

                    attr = versionInfoElement.Attribute("Database");

                    if (attr != null)
                    {
                        _database = attr.Value;
                    }

                    
                    attr = versionInfoElement.Attribute("SqlServerInstance");

                    if (attr != null)
                    {
                        _sqlServerInstance = attr.Value;
                    }

                    try
                    {
                        // This takes the first child element found under the Data elements, so a
                        // Data element with two children yields only the first. Where no Data
                        // element has children, the result is null.
                        _data = versionInfoElement.Elements("Data").Elements().FirstOrDefault();
                    }
                    catch {}
                }
            }
            else
            {
                _appType = null;
                _appVersion = null;
                _database = null;
                _payload = null;
                _sqlServerInstance = null;
                _data = null;
            }
        }
    }
}
