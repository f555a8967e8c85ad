/*
 * Registry of log writer factories keyed by writer type, used to build new LogContext instances.
 * Each registration stores a factory and an optional unload callback, both wrapped to work on
 * ILogWriter, and each type can be registered only once. CreateLogContext calls the factory again
 * for every context it creates. It hands the unload callback to that context, which invokes it on
 * Dispose.
 */
using System;
using System.Collections.Generic;
using System.Threading;

namespace Pelrovan.Common.Logging
{
    public sealed class LogContextProvider
    {
        #region Private variables
        /// <summary>
        /// The key is the registered writer type. The value pairs the factory with the unload
        /// callback, which is null for registrations made without one.
        /// </summary>
        private Dictionary<Type, KeyValuePair<Func<ILogWriter>, Action<ILogWriter>>> _localInits;
        #endregion

        #region Constructors
        public LogContextProvider()
        {
            _localInits = new Dictionary<Type, KeyValuePair<Func<ILogWriter>, Action<ILogWriter>>>();
        }
        #endregion

        #region Public methods
        /// <summary>
        /// The wrappers cast back to TWriter when called, so the stored pair stays untyped while
        /// callers keep their typed delegates. This overload rejects a null onUnload, whereas the
        /// overloads without that parameter store null.
        /// </summary>
        public void RegisterLogWriter<TWriter>(Func<TWriter> localInit, Action<TWriter> onUnload)
            where TWriter : class, ILogWriter
        {
            if (onUnload == null)
                throw new ArgumentNullException("onUnload", "Unload function cannot be null");

            if (_localInits.ContainsKey(typeof(TWriter)))
                throw new ArgumentException("A LogWriter of the same type has already been registered");

            _localInits.Add(typeof(TWriter), new KeyValuePair<Func<ILogWriter>, Action<ILogWriter>>(() => localInit(), 
                                                                                                    d => onUnload((TWriter)d)));
        }

        public void RegisterLogWriter<TWriter>(Func<TWriter> localInit)
            where TWriter : class, ILogWriter
        {
            if (_localInits.ContainsKey(typeof(TWriter)))
                throw new ArgumentException("A LogWriter of the same type has already been registered");

            _localInits.Add(typeof(TWriter), new KeyValuePair<Func<ILogWriter>, Action<ILogWriter>>(() => localInit(), null));
        }

        /// <summary>
        /// For writers with a parameterless constructor; each context gets a new instance.
        /// </summary>
        public void RegisterLogWriter<TWriter>()
            where TWriter : class, ILogWriter, new()
        {
            if (_localInits.ContainsKey(typeof(TWriter)))
                throw new ArgumentException("A LogWriter of the same type has already been registered");

            _localInits.Add(typeof(TWriter), new KeyValuePair<Func<ILogWriter>, Action<ILogWriter>>(() => new TWriter(), null));
        }

        public void RegisterLogWriter<TWriter>(Action<TWriter> onUnload)
            where TWriter : class, ILogWriter, new()
        {
            if (onUnload == null)
                throw new ArgumentNullException("onUnload", "Unload function cannot be null");

            if (_localInits.ContainsKey(typeof(TWriter)))
                throw new ArgumentException("A LogWriter of the same type has already been registered");

            _localInits.Add(typeof(TWriter), new KeyValuePair<Func<ILogWriter>, Action<ILogWriter>>(() => new TWriter(),
                                                                                                    c => onUnload((TWriter)c)));
        }

        public LogContext<TWriter, UBranch> CreateLogContext<TWriter, UBranch>()
            where TWriter : class, ILogWriter
            where UBranch : LogBranch, new()
        {
            return CreateLogContextImpl<TWriter, UBranch>(null);
        }
        
        public LogContext<TWriter, UBranch> CreateLogContext<TWriter, UBranch>(SynchronizationContext synchronizationContext)
            where TWriter : class, ILogWriter
            where UBranch : LogBranch, new()
        {
            return CreateLogContextImpl<TWriter, UBranch>(synchronizationContext);
        }

        /// <summary>
        /// An exact type match wins. Otherwise the first registered key, in dictionary enumeration
        /// order, that derives from or implements TWriter is used. For example, with only
        /// FileLogWriter registered through a factory, a request for ILogWriter finds no exact key,
        /// IsAssignableFrom then matches FileLogWriter, and its factory builds the writer. If
        /// nothing matches, a KeyNotFoundException is thrown.
        /// </summary>
        private LogContext<TWriter, UBranch> CreateLogContextImpl<TWriter, UBranch>(SynchronizationContext synchronizationContext)
            where TWriter : class, ILogWriter
            where UBranch : LogBranch, new()
        {
            Type type = typeof(TWriter);
            if(!_localInits.ContainsKey(type))
            {
                var isAssignable = false;
                foreach(var key in _localInits.Keys)
                {
                    if(type.IsAssignableFrom(key))
                    {
                        type = key;
                        isAssignable = true;
                        break;
                    }
                }

                if (!isAssignable)
                    throw new KeyNotFoundException("A LogWriter of the specified type or base class is not registered");
            }
            
            var localInit = _localInits[type];
            // The stored callback is wrapped only when it exists, so contexts for writers
            // registered without onUnload get a null callback and skip it on Dispose.
            if (localInit.Value != null)
                return new LogContext<TWriter, UBranch>((TWriter)localInit.Key(), c => localInit.Value(c), synchronizationContext);

            return new LogContext<TWriter, UBranch>((TWriter)localInit.Key(), null, synchronizationContext);
        }
        #endregion
    }
}
