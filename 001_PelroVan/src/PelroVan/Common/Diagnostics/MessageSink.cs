using System;

namespace Pelrovan.Common.Diagnostics {
    /// <summary>
    /// Forwards messages to the subscribers of <see cref="MessageWritten"/>.
    /// </summary>
    public static class MessageSink {
        /// <summary>
        /// Occurs when a message has been written
        /// </summary>
        public static event EventHandler<GenericEventArgs<string>> MessageWritten;
        /// <summary>
        /// Writes a message to the subscribers.
        /// </summary>
        /// <param name="message">Message to write.</param>
        public static void Write(string message) {
            var messageWritten = MessageWritten;
            if (messageWritten != null) {
                messageWritten(null, new GenericEventArgs<string>(message));
            }
        }
    }
}
