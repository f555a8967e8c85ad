using System;
using System.Threading;

namespace Pelrovan.Common.Runtime
{
    /// <summary>
    /// Represents a scope where a certain object instance is active.
    /// </summary>
    /// <typeparam name="T">The type of instance that the scope represents.</typeparam>
    public sealed class Scope<T> : IDisposable where T : class
    {
        private bool m_ownsInstance;
        private T m_instance;
        private Scope<T> m_parent;

        [ThreadStatic]
        private static Scope<T> m_head;

        private bool m_disposed = false;

        /// <summary>
        /// Gets the instance of the scope.
        /// </summary>
        public T Instance
        {
            get { return m_instance; }
        }

        /// <summary>
        /// Initializes a new instance of the Scope class.
        /// </summary>
        /// <param name="instance">The instance of the scope. The scope takes owner ship of the instance.</param>
        public Scope(T instance) : this(instance, true) { }

        /// <summary>
        /// Initializes a new instance of the Scope class.
        /// </summary>
        /// <param name="instance">The instance of the scope.</param>
        /// <param name="ownsInstance">A value indicating wether the scope takes owner ship of the instance or not. If the scopes takes owner ship of the instance it will call Dispose() on the instance when the Dispose() method is called.</param>
        public Scope(T instance, bool ownsInstance)
        {
            if (instance == null)
            {
                throw new ArgumentNullException("instance", "Instance can not be null");
            }

            this.m_instance = instance;
            this.m_ownsInstance = ownsInstance;

            // Make sure the scope is hosted/running on the same thread throughout the lifetime of the scope
            Thread.BeginThreadAffinity();

            // Register this scope as the head of the chain of active scopes
            this.m_parent = m_head;
            m_head = this;
        }

        /// <summary>
        /// Accesses the current instance of this scope.
        /// </summary>
        /// <returns>The current instance of this scope on this thread.</returns>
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

                    // This scope is no longer bound to the thread.
                    Thread.EndThreadAffinity();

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
