/*
 * Carries a process's id, start time, integer status and description as a data contract. Each
 * property is serialized under the member name given in its attribute, within the contract
 * namespace on the class. Through IExtensibleDataObject, the serializer can keep incoming elements
 * that match no member and write them back out.
 */
using System.Runtime.Serialization;

namespace Pelrovan.Common.Diagnostics {
    /// <summary>
    /// Describes a running process.
    /// </summary>
    [DataContract(Name = "ProcessData", Namespace = "http://schemas.pelrovan.com/DataContracts/200810")]
    public class ProcessData : IExtensibleDataObject {
        private int _processId;
        private System.DateTime _started;
        private int _status;
        private string _description;

        [DataMember(Name = "ProcessId")]
        public int ProcessId {
            get {
                return _processId;
            }
            set {
                _processId = value;
            }
        }
        [DataMember(Name = "Started")]
        public System.DateTime Started {
            get {
                return _started;
            }
            set {
                _started = value;
            }
        }
        [DataMember(Name = "Status")]
        public int Status {
            get {
                return _status;
            }
            set {
                _status = value;
            }
        }
        [DataMember(Name = "Description")]
        public string Description {
            get {
                return _description;
            }
            set {
                _description = value;
            }
        }

        #region IExtensibleDataObject Members
        /// <summary>
        /// The serializer fills this with received data that has no matching member and emits it
        /// again on serialization. It stays null if nothing unknown arrived.
        /// </summary>
        private System.Runtime.Serialization.ExtensionDataObject _extensionDataObject;

        public System.Runtime.Serialization.ExtensionDataObject ExtensionData {
            get {
                return _extensionDataObject;
            }
            set {
                _extensionDataObject = value;
            }
        }
        #endregion
    }    
}
