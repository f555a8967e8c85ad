/*
 * Extends PelroVanException with two object slots, one for a package and one for its events, so a
 * failed package run can be reported with the base location and message fields plus those objects.
 * The location, PelroVanMessage and ToString behavior all come unchanged from the base class.
 */
using System;
using System.Runtime.Serialization;

namespace Pelrovan.Common
{
    /// <summary>
    /// Class PelroVanSSISException
    /// This class derives from the PelroVanException class the provides 
    /// additional properties for SSIS package and related event objects references
    /// while doing exception handling when executing SSIS packages.
    /// In getting the SSIS properties refreshed when doing real-time ETL execution, 
    /// calling layers needs to ensure the refreshed objects are set twice on this object
    /// the first set is when the package execution fails.  Then the object model in 
    /// which the package resides on needs to be updated to get the events objects.
    /// </summary>
    [Serializable]
    public class PelroVanSSISException : PelroVanException
    {
        #region Private Declarations

        /// <summary>
        /// Typed as object, so this library needs no reference to the package types, and callers
        /// must cast whatever they read back.
        /// </summary>
        private object m_pelroVanPackage; // SSIS package object is private to keep type safety
        private object m_pelroVanPackageEvents; // SSIS package events object is private to keep type safety
        #endregion

        #region Public Properties

        /// <summary>
        /// Both objects can be replaced after construction, which is what lets callers assign the
        /// refreshed objects a second time.
        /// </summary>
        public object PelroVanPackage
        {
            get { return m_pelroVanPackage; }
            set { m_pelroVanPackage = value; }
        }

        public object PelroVanPackageEvents
        {
            get { return m_pelroVanPackageEvents; }
            set { m_pelroVanPackageEvents = value; }
        }

        #endregion

        #region Constructors

        /// <summary>
        /// Leaves both objects and all base location fields null.
        /// </summary>
        public PelroVanSSISException()
        {
        }

        /// <summary>
        /// Passes the location, both messages and the inner exception to the base six-argument
        /// constructor, so ToString and GetDetailsMessage format this exception exactly like a
        /// PelroVanException; the two objects appear in neither text.
        /// </summary>
        public PelroVanSSISException(string namespaceId, string className,
            string methodName, string pbMessage,
            string message, object package, object packageEvents, Exception innerException)
            : base(namespaceId, className, methodName, pbMessage, message, innerException)
        {
            m_pelroVanPackage = package;
            m_pelroVanPackageEvents = packageEvents;
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="PelroVanSSISException"/> class.
        /// </summary>
        /// <param name="message">The message.</param>
        public PelroVanSSISException(string message) : base(message)
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="PelroVanSSISException"/> class.
        /// </summary>
        /// <param name="message">The message.</param>
        /// <param name="innerException">The inner exception.</param>
        public PelroVanSSISException(string message, Exception innerException) : base(
            message, innerException)
        {
        }

        /// <summary>
        /// Restores the base fields; the two objects are not serialized and come back null.
        /// </summary>
        protected PelroVanSSISException(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
        }

        #endregion
    }
}
