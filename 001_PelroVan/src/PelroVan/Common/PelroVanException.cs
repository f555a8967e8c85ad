/*
 * Defines the library's single exception type. It adds a caller location (Namespace, ClassName,
 * MethodName) and a longer PelroVanMessage to the usual message and inner exception.
 * ExceptionContextInvocation uses the six-argument constructor when it wraps a failure; the
 * shorter constructors leave the location fields null. GetObjectData and the protected constructor
 * carry the four extra values across serialization, and ToString and GetDetailsMessage turn them
 * into readable text.
 */
using System;
using System.Runtime.Serialization;

namespace Pelrovan.Common
{
    /// <summary>
    /// Pelrovan Exception class.  Use this exception to wrap another exception
    /// or other details about an error.
    /// </summary>
    [Serializable]
    public class PelroVanException : Exception
    {
        private string _Namespace; //namespace name that the exception occured in
        private string _className; // Pelrovan classname
        private string _methodName; // Pelrovan method the exception occurred in
        private string _pelroVanMessage; // Pelrovan message regarding the exception
        #region Properties

        public string Namespace
        {
            get { return _Namespace; }
            set { _Namespace = value; }
        }

        public string ClassName
        {
            get { return _className; }
            set { _className = value; }
        }

        public string MethodName
        {
            get { return _methodName; }
            set { _methodName = value; }
        }

        public string PelroVanMessage
        {
            get { return _pelroVanMessage; }
            set { _pelroVanMessage = value; }
        }

        #endregion

        #region Constructors

        public PelroVanException()
        {
        }

        public PelroVanException(string message) : base(message)
        {
        }

        protected PelroVanException(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
            // Reads the same four keys that GetObjectData writes. Renaming a key on only one side
            // makes GetString throw during deserialization. Namespace travels under the key
            // NamespaceName.
            _pelroVanMessage = info.GetString("PelroVanMessage");
            _methodName = info.GetString("MethodName");
            _className = info.GetString("PelroVanClassName");
            _Namespace = info.GetString("NamespaceName");
        }

        public PelroVanException(string message, Exception innerException) : base(message, innerException)
        {
        }

        public PelroVanException(string namespaceId, string className, string methodName, string pbMessage,
            string message, Exception innerException)
            : base(message, innerException)
        {
            _Namespace = namespaceId;
            _className = className;
            _methodName = methodName;
            _pelroVanMessage = pbMessage;
        }

        public PelroVanException(string namespaceId, string className, string methodName, string pbMessage,
            string message) : base(message)
        {
            _Namespace = namespaceId;
            _className = className;
            _pelroVanMessage = pbMessage;
            _methodName = methodName;
        }

        #endregion


        #region Utility Methods

        public string GetDetailsMessage()
        {
            var sb = new System.Text.StringBuilder();
            // Output begins with one labeled line each for namespace, class and method, which read
            // as empty when the fields are null, then the CLR message if it is not empty.
            sb.Append(string.Format("Namespace: {0} ", _Namespace) + Environment.NewLine);
            sb.Append(string.Format("Class: {0} ", _className) + Environment.NewLine);
            sb.Append(string.Format("Method: {0} ", _methodName) + Environment.NewLine);
            if (!string.IsNullOrEmpty(Message))
            {
                sb.AppendFormat("CLR Message: {0} " + Environment.NewLine, Message);
            }
            // Any failure in BuildExceptionString(true) is swallowed and replaced by the raw stack
            // trace, if there is one; the blank line added just before stays in either case.
            try
            {
                sb.AppendLine();
                sb.Append(this.BuildExceptionString(true));
            }
            catch
            {
                if (!string.IsNullOrEmpty(StackTrace))
                {
                    sb.AppendFormat("Stack Trace: {0} " + Environment.NewLine, StackTrace);
                }
            }
            return sb.ToString();
        }

        public override void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            // The base call writes the standard Exception data; the four values added after it
            // must keep the key names that the protected constructor reads.
            base.GetObjectData(info, context);
            // Add the exception properties to serialization info
            info.AddValue("PelroVanMessage", _pelroVanMessage);
            info.AddValue("MethodName", _methodName);
            info.AddValue("PelroVanClassName", _className);
            info.AddValue("NamespaceName", _Namespace);
        }

        public override string ToString()
        {
            // Returns the ExceptionStringBuilder text instead of the default exception text, so
            // anything that calls ToString shows PelroVanMessage and the location before the stack
            // trace.
            return ExceptionStringBuilder.BuildExceptionString(this);
        }

        #endregion
    }
}
