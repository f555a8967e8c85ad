/*
 * Pairs a connection-state flag with a text describing that state, as a mutable value type.
 */
namespace Pelrovan.Common.Communication
{
    public struct CommunicationConnectStateInfo
    {
        private bool _stateValue;
        private string _stateDescription;

        public bool StateValue
        {
            get { return _stateValue; }
            set { _stateValue = value; }
        }

        public string StateDescription
        {
            get { return _stateDescription; }
            set
            {
                _stateDescription = value;
            }
        }

        /// <summary>
        /// A struct constructor must assign every field before it returns, so both fields are set
        /// here.
        /// </summary>
        public CommunicationConnectStateInfo(bool stateValue, string stateDescription)
        {
            _stateValue = stateValue;
            _stateDescription = stateDescription;
        }
    }
}
