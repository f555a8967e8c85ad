/*
 * Checks three logging paths: SimpleLogger and MessageLogger collecting formatted messages, the
 * static MessageSink forwarding writes to its subscribers, and EventLogHelper writing entries that
 * are read back through System.Diagnostics.EventLog. The event log test points MONO_EVENTLOG_TYPE
 * at a fresh temporary folder and restores the variable and deletes the folder afterwards, even
 * when an assertion fails.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using Pelrovan.Common;
using Pelrovan.Common.Diagnostics;
using Pelrovan.Common.Logging;
using Xunit;

namespace PelroVan.Common.Tests.Logging
{
#pragma warning disable 618 // SimpleLogger and MessageLogger are marked obsolete
    public class MessageLoggingTests
    {
        [Fact]
        public void SimpleLogger_collects_messages_and_skips_trace()
        {
            var logger = new SimpleLogger();
            var added = new List<string>();
            // EntryAdded sees each message as stored. A warning becomes "Warning : " plus its
            // title, a newline and its text; an error becomes "Error : " plus its message, a
            // newline and the exception's message. The trace message raises no event and does not
            // reach Log.
            logger.EntryAdded += (s, e) => added.Add(e.Data);
            logger.LogStatus("started");
            logger.LogTraceMessage("hidden");
            logger.LogWarning("Disk", "almost full");
            logger.LogError("ns", "cls", "m", "failed", new InvalidOperationException("boom"));

            Assert.Equal(new[] { "started", "Warning : Disk" + Environment.NewLine + "almost full", "Error : failed" + Environment.NewLine + "boom" }, added);
            Assert.DoesNotContain("hidden", logger.Log);
            Assert.Contains("Error : failed", logger.Log);

            // MessageLogger, unlike SimpleLogger, keeps trace messages, which it prefixes with
            // "Message: ".
            var messages = new MessageLogger();
            messages.LogTraceMessage("traced");
            Assert.Contains("Message: traced", messages.ToString());
        }

        [Fact]
        public void MessageSink_forwards_to_subscribers()
        {
            var received = new List<string>();
            EventHandler<GenericEventArgs<string>> handler = (s, e) => received.Add(e.Data);
            // Written before any handler is attached, so it must not throw and must not reach the
            // handler added next.
            MessageSink.Write("nobody listens");
            MessageSink.MessageWritten += handler;
            try
            {
                MessageSink.Write("hello");
            }
            finally
            {
                // Removing the handler in finally keeps the static event free of this test's
                // handler for later tests, even when Write throws.
                MessageSink.MessageWritten -= handler;
            }
            Assert.Equal(new[] { "hello" }, received);
        }

        // Mono keeps the event log in a folder named by MONO_EVENTLOG_TYPE=local:DIR
        [Fact]
        public void EventLogHelper_writes_entries_to_the_event_log()
        {
            // A new folder per run keeps entries from earlier runs out of the read-back.
            string folder = Path.Combine(Path.GetTempPath(), "pvevents_" + Guid.NewGuid().ToString("N"));
            string before = Environment.GetEnvironmentVariable("MONO_EVENTLOG_TYPE");
            Environment.SetEnvironmentVariable("MONO_EVENTLOG_TYPE", "local:" + folder);
            try
            {
                // The source is registered under the name PelroVanTests, yet the entries are read
                // from the log named Pelrovan, so the helper is expected to place its sources in
                // that log.
                EventLogHelper.CreateEventSourceIfNotExists("PelroVanTests");
                EventLogHelper.WriteErrorEntry("PelroVanTests", "disk failed");
                EventLogHelper.WriteInformationEntry("PelroVanTests", "all fine");

                using (var log = new EventLog("Pelrovan"))
                {
                    // other tests running meanwhile may log to the same folder from their own sources
                    var entries = log.Entries.Cast<EventLogEntry>().Where(e => e.Source == "PelroVanTests").ToList();
                    // Only this source's entries are compared. They are expected in write order,
                    // and the first must carry the Error type.
                    Assert.Equal(new[] { "disk failed", "all fine" }, entries.Select(e => e.Message));
                    Assert.Equal(EventLogEntryType.Error, entries[0].EntryType);
                }
            }
            finally
            {
                // Restores the previous value; when it was null, setting null removes the variable
                // again.
                Environment.SetEnvironmentVariable("MONO_EVENTLOG_TYPE", before);
                if (Directory.Exists(folder)) Directory.Delete(folder, true);
            }
        }
    }
#pragma warning restore 618
}
