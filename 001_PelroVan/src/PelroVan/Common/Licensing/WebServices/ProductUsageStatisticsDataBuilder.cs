using System.Xml.Linq;
using System;

namespace Pelrovan.Common.Licensing.WebServices
{
    /// <summary>
    /// Utility class for assisting in building the data to be logged by a <see cref="ProductUsageStatisticsService"/>
    /// </summary>
    public sealed class ProductUsageStatisticsDataBuilder
    {
        private string _activationKey;
        /// <summary>
        /// Gets or sets the product activation key
        /// </summary>
        public string ActivationKey
        {
            get { return _activationKey; }
            set
            {
                if (value != _activationKey)
                {
                    _activationKey = value;
                    CompileData();
                }
            }
        }

        private string _productName;
        /// <summary>
        /// Gets or sets the name of the product
        /// </summary>
        public string ProductName
        {
            get { return _productName; }
            set
            {
                if (value != _productName)
                {
                    _productName = value;
                    CompileData();
                }
            }
        }

        private string _productVersion;
        /// <summary>
        /// Gets or sets the version of the product
        /// </summary>
        public string ProductVersion
        {
            get { return _productVersion; }
            set
            {
                if (value != _productVersion)
                {
                    _productVersion = value;
                    CompileData();
                }
            }
        }

        private Guid _activationIdentifier;
        /// <summary>
        /// Gets or sets the activation identifier
        /// </summary>
        public Guid ActivationIdentifier
        {
            get { return _activationIdentifier; }
            set
            {
                if (value != _activationIdentifier)
                {
                    _activationIdentifier = value;
                    CompileData();
                }
            }
        }

        private XElement _data;
        /// <summary>
        /// Gets the data as xml
        /// </summary>
        public XElement Data
        {
            get { return _data; }
            set
            {
                _data = value;
                DecompileData();
            }
        }

        public ProductUsageStatisticsDataBuilder()
        {
        }

        /// <summary>
        /// Initializes an instance of the class with the specified data
        /// </summary>
        public ProductUsageStatisticsDataBuilder(XElement data)
        {
            _data = data;
            DecompileData();
        }

        /// <summary>
        /// Initializes an instance of the class with the specified activation key
        /// </summary>
        public ProductUsageStatisticsDataBuilder(string activationKey)
        {
            _activationKey = activationKey;

            CompileData();
        }

        /// <summary>
        /// Initializes an instance of the class with the specified activation key and product info
        /// </summary>
        public ProductUsageStatisticsDataBuilder(string activationKey, string productName, string productVersion)
        {
            _activationKey = activationKey;
            _productName = productName;
            _productVersion = productVersion;

            CompileData();
        }

        private void CompileData()
        {
            _data = new XElement("ProductUsageStatisticsData",
                new XElement("ActivationKey", _activationKey),
                new XElement("ActivationIdentifier", _activationIdentifier),
                new XElement("ProductInfo", 
                    new XAttribute("ProductName", _productName == null ? string.Empty : _productName),
                    new XAttribute("ProductVersion", _productVersion == null ? string.Empty : _productVersion)));
        }

        private void DecompileData()
        {
            if (_data == null)
            {
                _activationKey = null;
                _productName = null;
                _productVersion = null;
                _activationIdentifier = Guid.Empty;
                return;
            }

            var activationKey = _data.Element("ActivationKey");
            if (activationKey != null)
                _activationKey = activationKey.Value;

            var activationIdentifier = _data.Element("ActivationIdentifier");
            Guid parsedIdentifier;
            if (activationIdentifier != null && Guid.TryParse(activationIdentifier.Value, out parsedIdentifier))
                _activationIdentifier = parsedIdentifier;

            var productInfo = _data.Element("ProductInfo");
            if (productInfo != null)
            {
                var productName = productInfo.Attribute("ProductName");
                if (productName != null)
                    _productName = productName.Value;

                var productVersion = productInfo.Attribute("ProductVersion");
                if (productVersion != null)
                    _productVersion = productVersion.Value;
            }
        }

    }
}
