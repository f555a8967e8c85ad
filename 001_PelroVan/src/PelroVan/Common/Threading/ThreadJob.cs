/*
 * Runs a job handler on a thread-pool thread and raises progress and completion events back on the
 * user interface thread. RunAsync starts the RunJob handler asynchronously with a DoWorkEventArgs
 * holding Argument. When the handler ends, ReportCompletion collects its result, error and cancel
 * flag and raises JobCompleted. Progress and completion both go through ProcessDelegate, which
 * calls each subscriber separately and marshals it through ISynchronizeInvoke when the handler's
 * target object, such as a Windows Forms control, requires it. Cancellation is cooperative:
 * RequestCancel sets a locked flag that the job must poll.
 */
using System;
using System.Threading;
using System.ComponentModel;
using System.Runtime.Remoting.Messaging;

namespace Pelrovan.Common.Threading
{
	/// <summary>
	/// Class used to run time consuming jobs in another thread. Based on functionality of the <see cref="System.ComponentModel.BackgroundWorker"/>.
	/// </summary>
	public class ThreadJob : IDisposable
	{
		/// <summary>
		/// Executed in a background thread
		/// </summary>
		public event DoWorkEventHandler RunJob;

		/// <summary>
		/// Executed in UI thread
		/// </summary>
		public event ProgressChangedEventHandler ProgressChanged;
		
		/// <summary>
		/// Executed in UI thread
		/// </summary>
		public event RunWorkerCompletedEventHandler JobCompleted;

		/// <summary>
		/// Guards m_cancellationPending, which one thread writes and the job thread reads.
		/// </summary>
		private object m_lockObject = new object();
		private bool m_cancellationPending = false;
		private object m_argument = null;
		/// <summary>
		/// Set only when the job ends without an exception; otherwise it stays null.
		/// </summary>
		private object m_result = null;
		private bool m_disposed = false;

		/// <summary>
		/// Constructor.
		/// </summary>
		public ThreadJob()
			: base()
		{
		}

		/// <summary>
		/// Constructor.
		/// </summary>
		/// <param name="argument">
		/// Argument passed to the job in the DoWorkEventArgs.  The default is null.
		/// </param>
		/// <remarks>
		/// An argument can also be set later through the Argument property.
		/// </remarks>
		public ThreadJob(object argument)
			: base()
		{
			m_argument = argument;
		}

		/// <summary>
		/// Indicates whether the application has requested cancellation of a background operation.
		/// </summary>
		/// <value>
		/// true, if the application has requested cancellation; otherwise, false.
		/// </value>
		/// <remarks>
		/// When your background operation periodically checks this value and finds true set,
		/// cease execution of your background operation.
		/// </remarks>
		public bool CancellationPending
		{
			get
			{
				lock (m_lockObject)
				{
					return (m_cancellationPending);
				}
			}

			set
			{
				lock (m_lockObject)
				{
					m_cancellationPending = value;
				}
			}
		}

		/// <summary>
		/// Gets or sets the value of the argument passed to the job in the DoWorkEventArgs. 
		/// </summary>
		/// <value>
		/// The value of the argument.  The default is null.
		/// </value>
		public object Argument
		{
			get
			{
				return (m_argument);
			}

			set
			{
				m_argument = value;
			}
		}

		/// <summary>
		/// Gets a value that represents the result of a background operation.  Use in the JobCompleted event handler.
		/// </summary>
		/// <value>
		/// The value of the result.  This value should be read in the JobCompleted event handler.
		/// </value>
		/// <remarks>
		/// Be sure to check the Cancelled property in the RunWorkerCompletedEventArgs before 
		/// accessing the result.
		/// </remarks>
		/// <seealso cref="JobCompleted" />
		public object Result
		{
			get
			{
				return (m_result);
			}
		}

		/// <summary>
		/// Reports the progress of the background job.
		/// </summary>
		/// <param name="percent">Percentage complete of the background job.</param>
		/// <remarks>
		/// Calling this method raises the ProgressChanged event.
		/// </remarks>
		public void ReportProgress(int percent)
		{
			ReportProgress(percent, null);
		}

		/// <summary>
		/// Reports the progress of the background job.
		/// </summary>
		/// <param name="percent">Percentage complete of the background job.</param>
		/// <param name="stateInfo">State object.  The default is null.</param>
		/// <remarks>
		/// Calling this method raises the ProgressChanged event.
		/// </remarks>
		public void ReportProgress(int percent, object stateInfo)
		{
			// Create the event argument
			ProgressChangedEventArgs progressArgs = new ProgressChangedEventArgs(percent, stateInfo);
			
			// Raise the ProgressChanged event
			ProcessDelegate(ProgressChanged, new object[] { this, progressArgs } );
		}

		public void Dispose()
		{
			Dispose(true);
			GC.SuppressFinalize(this);
		}

		/// <summary>
		/// Second and later calls do nothing. Clearing the events stops further callbacks from
		/// reaching subscribers, but a job that has already started keeps running.
		/// </summary>
		protected virtual void Dispose(bool disposing)
		{
			if (m_disposed == false)
			{
				if (disposing)
				{
					m_result = null;
					m_argument = null;
					RunJob = null;
					ProgressChanged = null;
					JobCompleted = null;
				}

				m_disposed = true;
			}
		}

		/// <summary>
		/// Escalates all events to synchronized targets to UI Thread
		/// </summary>
		/// <param name="del">Delegate to call</param>
		/// <param name="args">Arguments to pass</param>
		[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
		private void ProcessDelegate(System.Delegate del, params object[] args)
		{
			if (del == null)
			{
				return;
			}

			// Each subscriber is called separately, so each can be marshalled to its own target's
			// thread.
			foreach (System.Delegate d in del.GetInvocationList())
			{
				InvokeDelegate(d, args);
			}
		}
		
		private void InvokeDelegate(System.Delegate del, params object[] args)
		{
			// Only a handler whose Target implements ISynchronizeInvoke is marshalled. A static
			// method, or a handler on an object that is not a control, runs directly on the
			// calling worker thread, and there its exceptions propagate wrapped in
			// TargetInvocationException.
			System.ComponentModel.ISynchronizeInvoke isynch = del.Target as System.ComponentModel.ISynchronizeInvoke;

			// Target is already on its own thread
			if (isynch != null && !isynch.InvokeRequired)
			{
				// Exceptions thrown by the handler are caught and dropped, both here and in the
				// next branch.
				try
				{
					del.DynamicInvoke(args);
				}
				catch
				{
				}
				return;
			}

			// Target supports asynchronous calls
			if (isynch != null)
			{
				try
				{
					// Invoke blocks the worker thread until the UI thread has run the handler, so
					// events arrive in order and the job waits for each one.
					isynch.Invoke(del, args);
				}
				catch
				{
				}
				return;
			}

			// No asynchronous call support
			del.DynamicInvoke(args);
			return;
		}

        /// <summary>
        /// Executes the action
        /// </summary>
        public void RunAsync()
        {
            // With no RunJob subscriber, nothing starts and JobCompleted is never raised.
            if (RunJob != null)
            {
				// The same args object is passed as the async state, so ReportCompletion can read
				// the Result and Cancel values the job set on it.
				System.ComponentModel.DoWorkEventArgs args = new System.ComponentModel.DoWorkEventArgs(m_argument);

				// Delegate BeginInvoke runs the handler on a thread-pool thread and requires a
				// single target, so RunJob should have exactly one subscriber.
				AsyncCallback cb = new AsyncCallback(ReportCompletion);

				// A cancellation requested for an earlier run does not carry over
				CancellationPending = false;

				// Start the thread job
				RunJob.BeginInvoke(this, args, cb, args);
			}
		}

		/// <summary>
		/// Should only be called from async completion method.
		/// </summary>
		/// <param name="asyncResult"></param>
		private void ReportCompletion(IAsyncResult asyncResult)
		{
			// Runs on the thread-pool thread once the job returns; the cast to AsyncResult gives
			// back the RunJob delegate on which BeginInvoke was called.
			AsyncResult asynch = (AsyncResult)asyncResult;

			DoWorkEventHandler del = (DoWorkEventHandler)asynch.AsyncDelegate;

			DoWorkEventArgs workerEventArgs = (DoWorkEventArgs)asynch.AsyncState;
			Exception error = null;
			object result = null;

			// EndInvoke rethrows any exception from the job. That exception becomes the Error of
			// the completion args, with a null result.
			try
			{
				// Wait for the invocation to complete
				del.EndInvoke(asyncResult);
				result = workerEventArgs.Result;
				m_result = result;
				
			}
			catch (Exception exception)
			{
				// Save the error
				error = exception;
			}

			// Create the event arguments
			RunWorkerCompletedEventArgs eventArgs = new RunWorkerCompletedEventArgs(result, error, workerEventArgs.Cancel);

			// Transfer back to main thread
			ProcessDelegate(JobCompleted, new object[] { this, eventArgs } );
		}

		/// <summary>
		/// Requests cancellation of a pending background operation.
		/// </summary>
		/// <remarks>
		/// When this method is called, the CancellationPending property of the ThreadJob is set to true.
		/// The background operation should poll the value of CancellationPending and stop its
		/// execution accordingly.
		/// </remarks>
		public void RequestCancel()
		{
			// Only sets the flag. The job must check CancellationPending, set e.Cancel and return,
			// and that choice then appears as Cancelled in JobCompleted.
			CancellationPending = true;
		}
	}
}
