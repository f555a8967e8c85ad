/*
 * Read-only view, outside this assembly, of the answer to a product activation request. Key,
 * message and status are set through the internal constructor or setters, and
 * FromProductActivationResponse copies them from the service response type.
 */
using NetServicesV52;

namespace Pelrovan.Common.Licensing.WebServices
{
    public class ProductActivationResult
    {
        private string m_activationKey;
        public string ActivationKey
        {
            get { return m_activationKey; }
            internal set { m_activationKey = value; }
        }

        private string m_message;
        public string Message
        {
            get { return m_message; }
            internal set { m_message = value; }
        }

        private ProductActivationStatus m_status;
        public ProductActivationStatus ActivationStatus
        {
            get { return m_status; }
            internal set { m_status = value; }
        }

        internal ProductActivationResult(string activationKey, string message, ProductActivationStatus status)
        {
            m_activationKey = activationKey;
            m_message = message;
            m_status = status;
        }

        /// <summary>
        /// Copies the three fields one to one without checks; a null response throws
        /// NullReferenceException at the first property read.
        /// </summary>
        internal static ProductActivationResult FromProductActivationResponse(ProductActivationResponse response)
        {
            var result = new ProductActivationResult(response.ActivationKey, response.Message, response.Status);

            return result;
        }
    }
}
