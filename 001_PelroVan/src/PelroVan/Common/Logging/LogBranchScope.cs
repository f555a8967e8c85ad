/*
 * Makes a log branch the current one for type T through a Scope of a private wrapper type. The
 * static CurrentLogBranch reads whichever scope is current for that T, or null. Disposing or
 * calling Exit ends the scope once.
 */
using System;
using Pelrovan.Common.Logging;
using Pelrovan.Common.Runtime;

namespace Pelrovan.Common.Logging
{
    public sealed class LogBranchScope<T> : IDisposable
        where T : LogBranchBase
    {
        /// <summary>
        /// Wrapping the branch gives each T its own Scope type, so current branches of different
        /// types never mix.
        /// </summary>
        private sealed class InnerBranchScope<TType> where TType : LogBranchBase
        {
            private TType _logBranch;

            internal TType LogBranch
            {
                get { return _logBranch; }
            }

            internal InnerBranchScope(TType logBranch)
            {
                _logBranch = logBranch;
            }
        }

        private Scope<InnerBranchScope<T>> _scope;
        private bool _disposed;

        /// <summary>
        /// Being static in a generic class, there is one lock per closed type T.
        /// </summary>
        private static object _scopelock = new object();

        public static T CurrentLogBranch
        {
            get
            {
                lock (_scopelock)
                {
                    return Scope<InnerBranchScope<T>>.Current != null
                               ? Scope<InnerBranchScope<T>>.Current.LogBranch
                               : null;
                }
            }
        }

        public T LogBranch
        {
            get { return _scope.Instance.LogBranch; }
        }

        public LogBranchScope(T branch)
        {
            _scope = new Scope<InnerBranchScope<T>>(new InnerBranchScope<T>(branch));
        }

        public void Exit()
        {
            Dispose();
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        private void Dispose(bool disposing)
        {
            // _disposed makes repeated Dispose or Exit calls do nothing.
            if (!_disposed)
            {
                if (disposing)
                {
                    if (_scope != null) _scope.Dispose();
                }
                _disposed = true;
            }
        }
    }
}
