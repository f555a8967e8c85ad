using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;

/// <summary>
/// This module contains the PropertyStringBuilder class, which facilates 
/// the construction of Pelrovan Property strings. The property string format is 
/// in the format of key=value pairs separated by a delimiter - itself normally a semilcolon.
/// </summary>

namespace Pelrovan.Common.Licensing
{
    /// <summary>
    /// Resoponsible for the creation and editing of property strings
    /// </summary>
    public class LicensedProductPropertyStringBuilder
    {
        #region Constants

        static string m_namespaceName = "Pelrovan.Common.Licensing";
        static string m_className = "LicensedProductPropertyStringBuilder";

        #endregion

        #region Private Members
        
        private string m_propertyString;


        private bool m_runCountPropCheck;
        private string m_count;

        private int m_productGroupTypeCount;
        private bool m_runProdGroupTypeCountPropCheck;

        private string m_productType;
        private bool m_runProdTypePropCheck;
        #endregion

        #region Public Properties

        /// <summary>
        /// The property string
        /// </summary>
        /// <value>The property string</value>
        public string PropertyString
        {
            get
            {
                return m_propertyString;
            }
            set
            {
                m_propertyString = value;
                m_runCountPropCheck = true;
                m_runProdGroupTypeCountPropCheck = true;
                m_runProdTypePropCheck = true;
            }
        }

        /// <summary>
        /// The Count
        /// </summary>
        /// <value>The Count property value. If the property is not found or not an integer, "-1" is returned</value>
        public string Count
        {
            get
            {
                if (m_runCountPropCheck)
                {
                    m_count = GetPropertyValue("Count");
                }
                m_runCountPropCheck = false;

                int valueCheck;
                if (int.TryParse(m_count, out valueCheck))
                    return m_count;

                return "-1";
            }
            set
            {
                //Ensure that the value is an integer
                int valueCheck;
                if (!int.TryParse(value, out valueCheck))
                {
                    throw new InvalidCastException("Can not convert the value to an integer");
                }

                m_count = value;
                UpdatePropertyValue("Count", value);

                //Set the Bool value to false. We do not want to re-read the value from file
                m_runCountPropCheck = false;
            }
        }

        /// <summary>
        /// The Product Group Type Count
        /// </summary>
        /// <value>The ProductGroupTypeCount property value</value>
        public int ProductGroupTypeCount
        {
            get
            {
                if (m_runProdGroupTypeCountPropCheck)
                {
                    m_productGroupTypeCount = int.Parse(GetPropertyValue("ProductGroupTypeCount"));
                }
                m_runProdGroupTypeCountPropCheck = false;
                return m_productGroupTypeCount;
            }
            set
            {
                //Init the property
                m_productGroupTypeCount = value;

                UpdatePropertyValue("ProductGroupTypeCount", value.ToString());
                //Set the Bool value to false. We do not want to re-read the value from file
                m_runProdGroupTypeCountPropCheck = false;
            }
        }

        /// <summary>
        /// The Product Type 
        /// </summary>
        /// <value>The Product Type</value>
        public string ProductType
        {
            get
            {
                if (m_runProdTypePropCheck)
                {
                    m_productType = GetPropertyValue("ProductType");
                }

                m_runProdTypePropCheck = false;
                return m_productType;
            }
            set
            {
                //we do not want to re-read the value from file
                m_productType = value;

                UpdatePropertyValue("ProductType", value);
                //Set the Bool value to false. 
                m_runProdTypePropCheck = false;
            }
        }
        #endregion
        
        #region Constructors

        /// <summary>
        /// Constructor
        /// </summary>
        public LicensedProductPropertyStringBuilder()
        {
            m_propertyString = string.Empty;
        }

        /// <summary>
        /// Constructor accepting the string
        /// </summary>
        /// <param name="propertyString"></param>
        public LicensedProductPropertyStringBuilder(string propertyString)
        {
            m_propertyString = propertyString;
            m_runCountPropCheck = true;
            m_runProdGroupTypeCountPropCheck = true;
            m_runProdTypePropCheck = true;
        }

        #endregion            

        #region Public Methods

        /// <summary>
        /// ToString method
        /// </summary>
        /// <returns>The property string</returns>
        public override string ToString()
        {
            return m_propertyString;
        }

        #endregion

        #region Private Methods

        #region GetPropertyValue

        /// <summary>
        /// Returns the property value from the property string
        /// </summary>
        /// <param name="property">The property to return from the string</param>
        /// <returns>The property value from the string</returns>
        private string GetPropertyValue(string property)
        {
            string returnValue;

            try
            {
                if (string.IsNullOrEmpty(m_propertyString))
                {
                    returnValue = string.Empty;
                    return returnValue;
                }
                //We cannot use string.ToLower or ToUpper since its culture sensitive
                //The key must start the string or follow a delimiter, so "Count" is not found inside "ProductGroupTypeCount"
                Match key = Regex.Match(m_propertyString, "(?<![^;])" + Regex.Escape(property) + "=", RegexOptions.IgnoreCase | RegexOptions.CultureInvariant);
                int startPropIdx = key.Success ? key.Index : -1;
                if (startPropIdx > -1)
                {
                    //Get the startdex of the delimiter
                    int endPropIndex = m_propertyString.IndexOf(";", startPropIdx);
                    
                    string propValue = string.Empty;
                    //Check if there is a delimiter , that is we are not at the last item in the string
                    if (endPropIndex > -1)
                    {
                        //Get the startdex of the value. Use the property index
                        int valueStartIndex = m_propertyString.IndexOf("=", startPropIdx) + 1;

                        //Use the start index of the Value and lenght of the string to get the actual value   
                        propValue = m_propertyString.Substring(valueStartIndex, endPropIndex - valueStartIndex);  //This is the property value

                    }
                    else
                    {
                        //Determine the value start index
                        int valueStartIndex = m_propertyString.IndexOf("=", startPropIdx) + 1;
                        //There's not semicolon - we are at the last item - just return whats left
                        propValue = m_propertyString.Substring(valueStartIndex, m_propertyString.Length - valueStartIndex);  //This is the property value
                    }
                    returnValue = propValue;
                }
                else
                {
                    returnValue = string.Empty;
                }
            }
            catch (PelroVanException pe)
            {
                throw pe;
            }
            catch (Exception e)
            {
                string msg = string.Format("Unable to get the value of the Property {0}", property);
                throw new PelroVanException(m_namespaceName, m_className, "GetPropertyValue", msg, e.Message, e);
            }

            return returnValue;
        }

        #endregion

        #region UpdatePropertyValue

        /// <summary>
        /// Responsible for updating the Property value
        /// </summary>
        /// <param name="property">The property</param>
        /// <param name="value">The new value for the property</param>
        private void UpdatePropertyValue(string property, string value)
        {
            try
            {
                if (string.IsNullOrEmpty(m_propertyString))
                {
                    m_propertyString = string.Format("{0}={1};", property, value);
                }
                else
                {
                    //Find the start character

                    Match key = Regex.Match(m_propertyString, "(?<![^;])" + Regex.Escape(property) + "=", RegexOptions.IgnoreCase | RegexOptions.CultureInvariant);
                    int startPropIdx = key.Success ? key.Index : -1;           //The start index
                    if (startPropIdx > -1)
                    {
                        //Get the startdex of the delimiter
                        int delimIdx = m_propertyString.IndexOf(";", startPropIdx);

                        //Check if there is a delimiter , that is we are not at the last item in the string
                        if (delimIdx > -1)
                        {
                            //Create a stringbuilder
                            StringBuilder builder = new StringBuilder(m_propertyString);

                            //Remove the prop and the value from the string
                            builder.Remove(startPropIdx, delimIdx - startPropIdx);

                            //Insert the new property value
                            builder.Insert(startPropIdx, string.Format("{0}={1}", property, value));

                            //Reinit the property string 
                            m_propertyString = builder.ToString();
                        }
                        else
                        {
                            //The property is the last item: replace it up to the end of the string
                            m_propertyString = m_propertyString.Substring(0, startPropIdx) + string.Format("{0}={1};", property, value);
                        }

                    }
                    else
                    {
                        //Just add the item to the string        
                        m_propertyString += string.Format("{0}={1};", property, value);
                    }
                }
            }
            catch (PelroVanException pe)
            {
                throw pe;
            }
            catch (Exception e)
            {
                string msg = string.Format("Unable to update the property value {0} for the property {1}", value, property);
                throw new PelroVanException(m_namespaceName, m_className, "UpdatePropertyValue", msg, e.Message, e);
            }
        }

        #endregion
        #endregion
    }
}
