/*
 * Carries a block of received bytes together with the content-type string that describes them, for
 * handlers of a data-received event. Both values are stored as given; the byte array is held by
 * reference, so a change one handler makes is seen by every other reader of the same instance.
 */
using System;

namespace Pelrovan.Common.Communication.Network
{    
    public class DataStreamReceivedEventArgs : EventArgs
    {                
        private byte[] m_data;
        private string m_contentTypeString;

        /// <summary>
        /// Get or sets the Data.
        /// </summary>
        public byte[] Data
        {
            get
            {
                return m_data;
            }
            set
            {
                m_data = value;
            }
        }

        /// <summary>
        /// Gets or sets the ContentTypeString.
        /// </summary>
        public string ContentTypeString
        {
            get
            {
                return m_contentTypeString;
            }
            set
            {
                m_contentTypeString = value;
            }
        }

        public DataStreamReceivedEventArgs(byte[] data, string contentTypeString)            
        {            
            m_data = data;
            m_contentTypeString = contentTypeString;
        }
    }
}
