using System;

namespace Pelrovan.Common.Runtime
{
    /// <summary>
    /// Represents a scope where a certain object instance is active. In comparison to Scope
    /// this scope is not bound to a certain thread.
    /// </summary>
    /// <typeparam name="T">The type of instance that the scope represents.</typeparam>
    public sealed class UnsafeScope<T> : IDisposable where T : class
    {
        private bool m_ownsInstance;
        private T m_instance;
        private UnsafeScope<T> m_parent;

        private static UnsafeScope<T> m_head;

        private bool m_disposed = false;

        /// <summary>
        /// Initializes a new instance of the Scope class.
        /// </summary>
        /// <param name="instance">The instance of the scope. The scope takes owner ship of the instance.</param>
        public UnsafeScope(T instance) : this(instance, true) { }

        /// <summary>
        /// Initializes a new instance of the Scope class.
        /// </summary>
        /// <param name="instance">The instance of the scope.</param>
        /// <param name="ownsInstance">A value indicating wether the scope takes owner ship of the instance or not. If the scopes takes owner ship of the instance it will call Dispose() on the instance when the Dispose() method is called.</param>
        public UnsafeScope(T instance, bool ownsInstance)
        {
            if (instance == null)
            {
                throw new ArgumentNullException("instance", "Instance can not be null");
            }

            this.m_instance = instance;
            this.m_ownsInstance = ownsInstance;

            // Register this scope as the head of the chain of active scopes
            this.m_parent = m_head;
            m_head = this;
        }

        /// <summary>
        /// Accesses the current instance of this scope.
        /// </summary>
        /// <returns>The current instance of this scope.</returns>
        public static T Current
        {
            get
            {
                return m_head == null ? null : m_head.m_instance;
            }
        }

        /// <summary>
        /// Disposes the Scope instance. Unregisters the current scope.
        /// </summary>
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        private void Dispose(bool disposing)
        {
            if (!m_disposed)
            {
                if (disposing)
                {
                    // Restore the parent scope
                    m_head = m_parent;

                    // If the Scope object owns the instance, try to cast the instance to IDisposable
                    // and call Dispose if the object supports it.
                    if (m_ownsInstance)
                    {
                        IDisposable disposable = m_instance as IDisposable;
                        if (disposable != null)
                        {
                            disposable.Dispose();
                        }
                    }
                }
                m_disposed = true;
            }
        }
    }
}
