using System;
using System.ComponentModel;
using System.Data;
using System.Data.SqlClient;
using System.Globalization;
using Pelrovan.Common.Taskbar;
using Pelrovan.Common.Core;


namespace Pelrovan.Common.Data.SqlClient
{
	public sealed class AsyncDataLoader:IDisposable
	{
		#region Events
		/// <summary>
		/// Fires when a row block is imported
		/// </summary>
		public event EventHandler<GenericEventArgs<int>> RowBlockLoaded;

		/// <summary>
		/// Fires when the async loading operation is complete
		/// </summary>
		public event EventHandler<GenericEventArgs<DataTable>> LoadCompleted;

		#endregion

		#region Constants and Fields

		private BackgroundWorker _backgroundWorker;
		private AsyncSqlExecuter _asyncExecuter;
		private object _tag;

		private string _connectionString;
		private int _rowBlockSize;
		private string _sqlExpression;
		private int _commandTimeout;

		private bool _cancelled;

		#endregion

		#region Properties

		/// <summary>
		/// A user defined tag property.
		/// </summary>
		public object Tag
		{
			get { return _tag; }
			set { _tag = value; }
		}

		/// <summary>
		/// Gets or sets the connection string.
		/// </summary>
		/// <value>The connection string.</value>
		public string ConnectionString
		{
			get { return _connectionString; }
			set { _connectionString = value; }
		}

		/// <summary>
		/// Gets or sets the size of the row block.
		/// </summary>
		/// <value>The size of the row block.</value>
		public int RowBlockSize
		{
			get { return _rowBlockSize; }
			set
			{
				if (value < 1)
				{
					_rowBlockSize = 1;
				}
				else
				{
					_rowBlockSize = value;
				}
			}
		}

		/// <summary>
		/// Gets or sets the SQL expression.
		/// </summary>
		/// <value>The SQL expression.</value>
		public string SqlExpression
		{
			get { return _sqlExpression; }
			set { _sqlExpression = value; }
		}

		/// <summary>
		/// Gets or sets the command timeout.
		/// </summary>
		/// <value>The command timeout.</value>
		public int CommandTimeout
		{
			get { return _commandTimeout; }
			set
			{
				if (value < 0)
				{
					_commandTimeout = 0;
				}
				else
				{
					_commandTimeout = value;
				}
			}
		}

		/// <summary>
		/// Gets a value indicating whether this instance is busy.
		/// </summary>
		/// <value><c>true</c> if this instance is busy; otherwise, <c>false</c>.</value>
		public bool IsBusy
		{
			get
			{
				return _backgroundWorker != null && _backgroundWorker.IsBusy;
			}
		}

		/// <summary>
		/// Gets a value indicating whether this instance is cancelled.
		/// </summary>
		/// <value><c>true</c> if this instance is cancelled; otherwise, <c>false</c>.</value>
		public bool Cancelled
		{
			get { return _cancelled; }
		}

		#endregion

		#region Constructors

		/// <summary>
		/// Initializes a new instance of the AsyncDataLoader class.
		/// </summary>
		public AsyncDataLoader()
			: this(null, 100, 18000)
		{
			
		}

		/// <summary>
		/// Initializes a new instance of the AsyncDataLoader class.
		/// </summary>
		/// <param name="connectionString">The connection string.</param>
		/// <param name="rowBlockSize">Size of the row block.</param>
		/// <param name="commandTimeout">The command timeout.</param>
		public AsyncDataLoader(string connectionString, int rowBlockSize, int commandTimeout)
		{
			_connectionString = connectionString;
			_rowBlockSize = rowBlockSize;
			CommandTimeout = commandTimeout;
		}

		#endregion

		#region Public Methods

		public void RunAsync()
		{
			Safe.ArgumentNotNullOrEmptyString(_connectionString, "ConnectionString");
			_cancelled = false;
			_backgroundWorker = new BackgroundWorker();
			_backgroundWorker.WorkerReportsProgress = true;
			_backgroundWorker.WorkerSupportsCancellation = true;
			_backgroundWorker.DoWork += _backgroundWorker_DoWork;
			_backgroundWorker.RunWorkerCompleted += _backgroundWorker_RunWorkerCompleted;
			_backgroundWorker.ProgressChanged += _backgroundWorker_ProgressChanged;
			_backgroundWorker.RunWorkerAsync();
		}

		public void CancelAsync()
		{
			if (_asyncExecuter != null)
			{
				_asyncExecuter.CancelExecution = true;
				_cancelled = true;
			}
		}

		#endregion

		#region Private Methods

		/// <summary>
		/// Handles the DoWork event of the _backgroundWorker control.
		/// </summary>
		/// <param name="sender">The source of the event.</param>
		/// <param name="e">The <see cref="System.ComponentModel.DoWorkEventArgs"/> instance containing the event data.</param>
		private void _backgroundWorker_DoWork(object sender, DoWorkEventArgs e)
		{
			try
			{
				if (String.IsNullOrEmpty(_sqlExpression))
					return;
				//Setup the connection string for async processing.
				var cnnStringBuilder = new SqlConnectionStringBuilder(_connectionString);
				cnnStringBuilder.AsynchronousProcessing = true;

				_asyncExecuter = new AsyncSqlExecuter(cnnStringBuilder.ConnectionString);
				_asyncExecuter.CommandTimeout = _commandTimeout;
				_asyncExecuter.OnRowBlockImported += _asyncExecuter_OnRowBlockImported;
				e.Result = _asyncExecuter.ExecuteStatement(_sqlExpression, _rowBlockSize, 200000);


			}
			catch (Exception)
			{

				throw;
			}

		}

		/// <summary>
		/// Handles the OnRowBlockImported event of the _asyncExecuter control.
		/// </summary>
		/// <param name="sender">The source of the event.</param>
		/// <param name="e">The <see cref="Pelrovan.Common.Data.SqlClient.AsyncSqlExecuter.AsyncExecuterEventArgs&lt;System.Int32&gt;"/> instance containing the event data.</param>
		private void _asyncExecuter_OnRowBlockImported(object sender, AsyncSqlExecuter.AsyncExecuterEventArgs<int> e)
		{
			_backgroundWorker.ReportProgress(e.Data);
		}

		/// <summary>
		/// Handles the ProgressChanged event of the _backgroundWorker control.
		/// </summary>
		/// <param name="sender">The source of the event.</param>
		/// <param name="e">The <see cref="System.ComponentModel.ProgressChangedEventArgs"/> instance containing the event data.</param>
		private void _backgroundWorker_ProgressChanged(object sender, ProgressChangedEventArgs e)
		{
			if (RowBlockLoaded != null)
				RowBlockLoaded(this, new GenericEventArgs<int>(e.ProgressPercentage));
		}

		/// <summary>
		/// Handles the RunWorkerCompleted event of the _backgroundWorker control.
		/// </summary>
		/// <param name="sender">The source of the event.</param>
		/// <param name="e">The <see cref="System.ComponentModel.RunWorkerCompletedEventArgs"/> instance containing the event data.</param>
		private void _backgroundWorker_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
		{
			//Remove the event handlers
			if (_asyncExecuter != null)
			{
				_asyncExecuter.OnRowBlockImported -= _asyncExecuter_OnRowBlockImported;
				_asyncExecuter.Dispose();
			}
			_backgroundWorker.ProgressChanged -= _backgroundWorker_ProgressChanged;
			_backgroundWorker.RunWorkerCompleted -= _backgroundWorker_RunWorkerCompleted;
			_backgroundWorker.DoWork -= _backgroundWorker_DoWork;
			_backgroundWorker.Dispose();


			if (LoadCompleted != null)
			{
				if (e.Error == null)
				{
					LoadCompleted(this, new GenericEventArgs<DataTable>(e.Result as DataTable));
				}
				else
				{
					var errorTable = new DataTable{Locale = CultureInfo.InvariantCulture};
					errorTable.Columns.Add(new DataColumn("Execution Error", typeof(string)));

					var errorMessage = e.Error.BuildExceptionString();

					errorTable.Rows.Add(new object[] { errorMessage });

					LoadCompleted(this, new GenericEventArgs<DataTable>(errorTable));
				}

			}


		}



		#endregion

		#region IDisposable Members

		private bool m_disposed;

		/// <summary>
		/// Releases unmanaged and - optionally - managed resources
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
					// Dispose managed resources
					if (_asyncExecuter != null)
					{
						_asyncExecuter.Dispose();
					}

					if (_backgroundWorker != null)
					{
						_backgroundWorker.Dispose();
					}
				}

				// Release unmanaged resources. If disposing is false,
				// only the following code is executed.
				// Indicate that the instance has been disposed.
				m_disposed = true;
			}
		}


		#endregion
	}
}
