/*
 * Hosts the activation manager contract as a single WCF service instance that answers status,
 * activation, deactivation and identifier requests for one product and one license user. Each
 * public operation takes a shared lock and hands off to a private worker, so concurrent calls run
 * one at a time. Every worker first checks that an active license user is set. It then builds a
 * fresh ProductActivationRegister over the activation file directory and application version, and
 * queries or updates it for the ProductId and ActiveLicenseUserId pair. Successful activation and
 * deactivation raise events that the hosting application can subscribe to.
 */
using System;
using System.ServiceModel;

namespace Pelrovan.Common.Licensing.ProductActivation
{
    /// <summary>
    /// Service to be used by an applicaton for communicating activation status.
    /// </summary>
    [ServiceBehavior(InstanceContextMode = InstanceContextMode.Single, IncludeExceptionDetailInFaults = true)]
    public sealed class ApplicationActivationService : IAppActivationManagerService
    {
        /// <summary>
        /// Guards every public operation. Because the service is hosted as one instance, all
        /// callers share this lock, and no two operations of this instance use the register at the
        /// same time.
        /// </summary>
        private object _lockObject = new object();
        /// <summary>
        /// Passed to each new ProductActivationRegister. It is fixed at construction, while
        /// ProductId and ActiveLicenseUserId can still be changed later through their setters.
        /// </summary>
        private string _activationFileDirectory;

        /// <summary>
        /// Gets or set the active license user identifier
        /// </summary>
        public string ActiveLicenseUserId
        {
            get;
            set;
        }

        /// <summary>
        /// Gets or sets the product identifier
        /// </summary>
        public string ProductId
        {
            get;
            set;
        }

        /// <summary>
        /// Gets the application version
        /// </summary>
        public string ApplicationVersion
        {
            get;
            private set;
        }

        /// <summary>
        /// Is raised when the product has been successfully activated
        /// </summary>
        public event EventHandler ApplicationActivated;

        /// <summary>
        /// Is raised when the product has been successfully deactivated
        /// </summary>
        public event EventHandler ApplicationDeactivated;

        /// <summary>
        /// Initializes an instance of the class
        /// </summary>
        /// <param name="activationFileDirectory">Specifies the absolute path of the directory containing the activation files</param>
        /// <param name="activeLicenseUserId">Specifies the current active license user identifier</param>
        /// <param name="productId">Specifies the calling products identifier</param>
        /// <param name="applicationVersion">Specifies the applications version</param>
        public ApplicationActivationService(string activationFileDirectory, string activeLicenseUserId, string productId, string applicationVersion)
        {
            _activationFileDirectory = activationFileDirectory;
            ProductId = productId;
            ActiveLicenseUserId = activeLicenseUserId;
            ApplicationVersion = applicationVersion;
        }

        public ProductActivationStatus GetStatus()
        {
            lock (_lockObject)
            {
                return _GetStatus();
            }
        }

        public void Deactivate()
        {
            lock (_lockObject)
            {
                _Deactivate();
            }
        }

        public ProductActivationStatus Activate(string key, Guid activationIdentifier)
        {
            lock (_lockObject)
            {
                return _Activate(key, activationIdentifier);
            }
        }

        public Guid GetActivationIdentifier()
        {
            lock (_lockObject)
            {
                return _GetActivationIdentifier();
            }
        }

        private ProductActivationStatus _GetStatus()
        {
            // An unset license user counts as not activated rather than as an error, unlike
            // deactivation and identifier lookup, which throw in that case.
            if (ActiveLicenseUserId.IsNullOrEmpty())
                return ProductActivationStatus.NotActivated;

            // A new register is built on every call, so nothing is cached in this service between
            // status queries.
            ProductActivationRegister register = new ProductActivationRegister(_activationFileDirectory, ApplicationVersion);

            if (register.IsProductRegistered(ProductId, ActiveLicenseUserId))
                return ProductActivationStatus.Activated;
            else
                return ProductActivationStatus.NotActivated;
        }

        private void _Deactivate()
        {
            if (ActiveLicenseUserId.IsNullOrEmpty())
                throw new Exception("Can not deactivate the Product when no active license is set");

            ProductActivationRegister register = new ProductActivationRegister(_activationFileDirectory, ApplicationVersion);

            // Unregisters without first checking that the product is registered; the deactivation
            // event below is raised whenever this call returns without throwing.
            register.UnregisterProduct(ProductId, ActiveLicenseUserId);

            OnDeactivated();
        }

        private ProductActivationStatus _Activate(string key, Guid activationIdentifier)
        {
            // Here and on an invalid key, failure is reported through the return value rather than
            // an exception, and no event is raised.
            if (ActiveLicenseUserId.IsNullOrEmpty())
                return ProductActivationStatus.NotActivated;

            // Check input key validity
            if (!ProductKeyValidator.IsKeyValid(key))
                return ProductActivationStatus.NotActivated;

            ProductActivationRegister activationRegister = new ProductActivationRegister(_activationFileDirectory, ApplicationVersion);

            // An existing registration is kept as it is. A second activation with another key or
            // identifier does not overwrite it, yet still raises ApplicationActivated and reports
            // Activated. For example, activating with identifier A and then with B leaves A
            // stored, so GetActivationIdentifier returns A.
            if (!activationRegister.IsProductRegistered(ProductId, ActiveLicenseUserId))
                activationRegister.RegisterProduct(ProductId, ActiveLicenseUserId, key, activationIdentifier);

            OnActivated();

            return ProductActivationStatus.Activated;
        }

        private Guid _GetActivationIdentifier()
        {
            if (ActiveLicenseUserId.IsNullOrEmpty())
                throw new Exception("The active license could not be resolved");

            ProductActivationRegister activationRegister = new ProductActivationRegister(_activationFileDirectory, ApplicationVersion);

            // Check input
            if (!activationRegister.IsProductRegistered(ProductId, ActiveLicenseUserId))
                throw new Exception("The Product is not registered for the license " + ActiveLicenseUserId);

            // Reached only when a license user is set and the product is registered for that user;
            // both other cases throw instead of returning an identifier.
            return activationRegister.GetActivationIdentifier(ProductId, ActiveLicenseUserId);
        }

        private void OnActivated()
        {
            // Copying the delegate to a local before the null check means a handler removed on
            // another thread cannot cause a null invocation. Handlers run on the calling thread
            // while the service lock is still held, so other service calls wait until they return.
            var handler = ApplicationActivated;
            if (handler != null)
                handler(this, new EventArgs());
        }

        private void OnDeactivated()
        {
            var handler = ApplicationDeactivated;
            if (handler != null)
                handler(this, new EventArgs());
        }
    }
}
