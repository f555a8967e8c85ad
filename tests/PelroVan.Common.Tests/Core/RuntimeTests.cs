/*
 * Checks ThreadJob background runs, the Scope and UnsafeScope current-value stacks, culture lookup
 * from a short name, and cleaning of folder names. Run attaches handlers for a job's progress and
 * completion events, starts the job and blocks up to ten seconds for completion, so the job tests
 * read results only after the worker has finished.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Threading;
using Pelrovan.Common;
using Pelrovan.Common.Runtime;
using Pelrovan.Common.Threading;
using Pelrovan.Common.Utility;
using Xunit;

namespace PelroVan.Common.Tests.Core
{
    public class RuntimeTests
    {
        /// <summary>
        /// Progress events can arrive on another thread, so the list is locked while adding. The
        /// completion handler stores its arguments before setting the event, so the waiting thread
        /// sees them once WaitOne returns. A timeout fails the assert instead of hanging the test.
        /// </summary>
        private static RunWorkerCompletedEventArgs Run(ThreadJob job, List<int> progress)
        {
            RunWorkerCompletedEventArgs done = null;
            var finished = new ManualResetEvent(false);
            job.ProgressChanged += (s, e) => { lock (progress) progress.Add(e.ProgressPercentage); };
            job.JobCompleted += (s, e) => { done = e; finished.Set(); };
            job.RunAsync();
            Assert.True(finished.WaitOne(10000));
            return done;
        }

        // A background job reports progress and hands back its result.
        [Fact]
        public void JobReportsProgressAndResult()
        {
            // The constructor argument 21 reaches the handler as e.Argument. The doubled 42 must
            // show up both in the completion arguments and in job.Result, and progress must arrive
            // in report order.
            var job = new ThreadJob(21);
            var progress = new List<int>();
            job.RunJob += (s, e) =>
            {
                var self = (ThreadJob)s;
                self.ReportProgress(50);
                self.ReportProgress(100, "done");
                e.Result = (int)e.Argument * 2;
            };

            var done = Run(job, progress);

            Assert.Null(done.Error);
            Assert.False(done.Cancelled);
            Assert.Equal(42, done.Result);
            Assert.Equal(42, job.Result);
            Assert.Equal(new[] { 50, 100 }, progress);
        }

        [Fact]
        public void JobErrorsAndCancellationReachCompletion()
        {
            var failing = new ThreadJob();
            // An exception thrown in the handler comes back as the completion Error rather than
            // being thrown to the caller. RunWorkerCompletedEventArgs.Result throws when Error is
            // set, so the result is read from the job instead.
            failing.RunJob += (s, e) => { throw new InvalidOperationException("broken"); };
            var failed = Run(failing, new List<int>());
            Assert.Equal("broken", failed.Error.Message);
            Assert.Null(failing.Result);

            var started = new ManualResetEvent(false);
            var cancelling = new ThreadJob();
            // The handler polls CancellationPending and sets e.Cancel, which makes completion
            // report Cancelled.
            cancelling.RunJob += (s, e) =>
            {
                started.Set();
                while (!((ThreadJob)s).CancellationPending) Thread.Sleep(5);
                e.Cancel = true;
            };
            RunWorkerCompletedEventArgs done = null;
            var finished = new ManualResetEvent(false);
            cancelling.JobCompleted += (s, e) => { done = e; finished.Set(); };
            cancelling.RunAsync();
            // Waiting for started ensures the cancel request lands while the handler is polling,
            // not before it runs.
            Assert.True(started.WaitOne(10000));
            cancelling.RequestCancel();
            Assert.True(finished.WaitOne(10000));
            Assert.True(done.Cancelled);

            // The next run starts without the earlier cancellation and waits for its own.
            started.Reset();
            finished.Reset();
            cancelling.RunAsync();
            Assert.True(started.WaitOne(10000));
            // This 300 ms wait must time out. That shows the second run began with the
            // cancellation flag cleared and keeps running until it is asked again. The earlier
            // completion handler still fills done.
            Assert.False(finished.WaitOne(300));
            cancelling.RequestCancel();
            Assert.True(finished.WaitOne(10000));
            Assert.True(done.Cancelled);
        }

        /// <summary>
        /// Records Dispose so the test can tell which scope disposed its value.
        /// </summary>
        class Context : IDisposable
        {
            public string Name;
            public bool Disposed;
            public void Dispose() { Disposed = true; }
        }

        // The innermost scope is current; leaving it restores the outer one.
        [Fact]
        public void ScopesNest()
        {
            var outer = new Context { Name = "outer" };
            var inner = new Context { Name = "inner" };
            // The false argument stops the outer scope from disposing its value, while the inner
            // scope disposes its value on exit. The current value is per thread, so a new thread
            // sees null.
            using (new Scope<Context>(outer, false))
            {
                using (new Scope<Context>(inner))
                {
                    Assert.Same(inner, Scope<Context>.Current);
                    Context seenElsewhere = outer;
                    var t = new Thread(() => seenElsewhere = Scope<Context>.Current);
                    t.Start();
                    t.Join();
                    Assert.Null(seenElsewhere);
                }
                Assert.True(inner.Disposed);
                Assert.Same(outer, Scope<Context>.Current);
            }
            Assert.False(outer.Disposed);
            Assert.Null(Scope<Context>.Current);
            // A null value is rejected when the scope is created.
            Assert.Throws<ArgumentNullException>(() => new Scope<Context>(null));
        }

        class Shared { }

        [Fact]
        public void UnsafeScopeIsSeenByOtherThreads()
        {
            var shared = new Shared();
            // UnsafeScope's current value is visible from another thread and is cleared once the
            // scope is disposed.
            using (new UnsafeScope<Shared>(shared))
            {
                Shared seen = null;
                var t = new Thread(() => seen = UnsafeScope<Shared>.Current);
                t.Start();
                t.Join();
                Assert.Same(shared, seen);
            }
            Assert.Null(UnsafeScope<Shared>.Current);
        }

        // A culture from a two-letter language name.
        [Fact]
        public void CultureFromShortName()
        {
            // A bare language name expands to a specific culture ("it" to it-IT), and a full name
            // is kept. ToString is the name in parentheses followed by the native name, and an
            // unknown name gets "???" as its text.
            var it = new pbCultureInfoWrapper("it");
            Assert.Equal("it-IT", it.CultureInfo.Name);
            Assert.Equal("(it) italiano", it.ToString());
            Assert.Equal("de-CH", new pbCultureInfoWrapper("de-CH").CultureInfo.Name);
            Assert.Equal("(zz-QQ-x) ???", new pbCultureInfoWrapper("zz-QQ-x").Text);
        }

        // A folder name cleaned of the characters folders may not hold.
        [Fact]
        public void FolderNameIsCleaned()
        {
            // Each of / : * ? " is replaced by the given text, and < > | \ are removed when the
            // replacement is empty. A null name returns null.
            Assert.Equal("Report_2024_Q1_a_b_", RegexHelper.ReplaceIllegalFolderLiterals("Report/2024:Q1*a?b\"", "_"));
            Assert.Equal("ab", RegexHelper.ReplaceIllegalFolderLiterals("a<>|\\b", string.Empty));
            Assert.Null(RegexHelper.ReplaceIllegalFolderLiterals(null, "_"));
        }
    }
}
