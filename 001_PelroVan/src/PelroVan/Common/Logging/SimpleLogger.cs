/*
 * Two in-memory ILogTraceMessages loggers that gather entries as text in a StringBuilder.
 * MessageLogger stores every message, trace messages included, under a "Message: " prefix and
 * returns the text through ToString. SimpleLogger marks errors and warnings with a prefix and
 * discards trace messages. It returns its text through Log and raises EntryAdded after each entry.
 * In both, the namespace, class, method, level and ok arguments are accepted but never written,
 * and the indent calls do nothing. Entries are separated by blank lines, and nothing in either
 * class ever clears the builder.
 */
using Pelrovan.Common.Localization;
using System;
using System.Linq;
using System.Text;

namespace Pelrovan.Common.Logging
{
	[Obsolete("Not to be used..")]
	public class MessageLogger : ILogTraceMessages
	{
		/// <summary>
		/// Holds every entry added since construction; only ToString reads it.
		/// </summary>
		private StringBuilder builder;
		
		public MessageLogger()
		{
			this.builder = new StringBuilder();
		}

		#region ILogger Members

		/// <summary>
		/// This and the overloads below store only the message text. The location arguments, the
		/// exception, the level and the ok flag are dropped, so two errors from different places
		/// look the same in the output.
		/// </summary>
		public void LogError(string nameSpace, string className, string methodName, string message)
		{
			AddMessage(message);
		}

		public void LogError(string nameSpace, string className, string methodName, string message, Exception ex)
		{
			AddMessage(message);
		}

		/// <summary>
		/// Stores nothing for this overload.
		/// </summary>
		public void LogError(PelroVanException ex)
		{
			
		}

		public void LogWarning(string nameSpace, string className, string methodName, string message)
		{
			AddMessage(message);
		}

		public void LogWarning(string header, string message)
		{
			AddMessage(message);
		}

		public void LogWarning(LogLevel level, string nameSpace, string className, string methodName, string message)
		{
			AddMessage(message);
		}

		public void LogWarning(LogLevel level, string header, string message)
		{
			AddMessage(message);
		}

		public void LogStatus(string nameSpace, string className, string methodName, string message)
		{
			AddMessage(message);
		}

		public void LogStatus(string message)
		{
			AddMessage(message);
		}

		public void LogStatus(LogLevel level, string nameSpace, string className, string methodName, string message)
		{
			AddMessage(message);
		}

		public void LogStatus(LogLevel level, string message)
		{
			AddMessage(message);
		}

		public void LogTraceMessage(string nameSpace, string className, string methodName, string message)
		{
			AddMessage(message);
		}

		public void LogTraceMessage(string message)
		{
			AddMessage(message);
		}

		public void LogTraceMessage(LogLevel level, string nameSpace, string className, string methodName, string message)
		{
			AddMessage(message);
		}

		public void LogTraceMessage(LogLevel level, string message)
		{
			AddMessage(message);
		}

		/// <summary>
		/// Indent and unindent change nothing, so nested trace output is not indented.
		/// </summary>
		public void LogTraceIndent()
		{ }

		public void LogTraceUnindent()
		{ }

		public void LogCompletionStatus(string message, bool ok)
		{
			AddMessage(message);
		}

		public void LogCompletionStatus(string message)
		{
			AddMessage(message);
		}

		public void LogCompletionStatus(LogLevel level, string message, bool ok)
		{
			AddMessage(message);
		}

		#endregion

		/// <summary>
		/// AppendLine(Environment.NewLine) writes two line breaks. Logging "a" then "b" gives
		/// "Message: a", two empty lines, then "Message: b". The first entry gets no separator
		/// because the builder is still empty.
		/// </summary>
		private void AddMessage(string message)
		{
			if (this.builder.Length > 0)
				builder.AppendLine(Environment.NewLine);
			builder.AppendLine(string.Format("Message: {0}", message));
		}

		/// <summary>
		/// Returns all text collected so far, including the trailing line break of the last entry.
		/// </summary>
		public override string ToString()
		{
			return builder.ToString();
		}
	}

	[Obsolete("Not to be used..")]
	public class SimpleLogger : ILogTraceMessages
	{
		private StringBuilder m_builder;

		/// <summary>
		/// Raised once per stored entry, after the text is appended. The argument carries the
		/// formatted entry, prefix included, without the separator.
		/// </summary>
		public event EventHandler<GenericEventArgs<string>> EntryAdded;

		/// <summary>
		/// Builds a new string from the whole buffer on each read.
		/// </summary>
		public string Log
		{
			get { return m_builder.ToString(); }
		}

		public SimpleLogger()
		{
			m_builder = new StringBuilder();
		}

		#region ILogger Members

		public void LogError(string nameSpace, string className, string methodName, string message)
		{
			AddMessage(string.Format("Error : {0}", message));
		}

		public void LogError(string nameSpace, string className, string methodName, string message, Exception ex)
		{
			// The exception's Message goes on its own line under the same "Error : " prefix; ex
			// must not be null or this throws.
			AddMessage(string.Format("Error : {0}", 
				string.Concat(message, Environment.NewLine, ex.Message)));
		}

		public void LogError(PelroVanException ex)
		{
			// Writes the exception's message and its details on separate lines under one "Error :
			// " prefix.
			AddMessage(string.Format("Error : {0}", 
				string.Concat(ex.PelroVanMessage, Environment.NewLine, ex.GetDetailsMessage())));
		}

		public void LogWarning(string nameSpace, string className, string methodName, string message)
		{
			AddMessage(string.Format("Warning : {0}", message));
		}

		public void LogWarning(string header, string message)
		{
			// Header and message go on two lines under a single "Warning : " prefix.
			AddMessage(string.Format("Warning : {0}",
				string.Concat(header, Environment.NewLine, message)));
		}

		public void LogWarning(LogLevel level, string nameSpace, string className, string methodName, string message)
		{
			AddMessage(string.Format("Warning : {0}", message));
		}

		public void LogWarning(LogLevel level, string header, string message)
		{
			AddMessage(string.Format("Warning : {0}",
				string.Concat(header, Environment.NewLine, message)));
		}

		/// <summary>
		/// Status and completion messages get no prefix, so in Log they cannot be told apart from
		/// each other.
		/// </summary>
		public void LogStatus(string nameSpace, string className, string methodName, string message)
		{
			AddMessage(message);
		}

		public void LogStatus(string message)
		{
			AddMessage(message);
		}

		public void LogStatus(LogLevel level, string nameSpace, string className, string methodName, string message)
		{
			AddMessage(message);
		}

		public void LogStatus(LogLevel level, string message)
		{
			AddMessage(message);
		}

		/// <summary>
		/// All trace overloads discard their message and raise no event.
		/// </summary>
		public void LogTraceMessage(string nameSpace, string className, string methodName, string message)
		{ }

		public void LogTraceMessage(string message)
		{ }

		public void LogTraceMessage(LogLevel level, string nameSpace, string className, string methodName, string message)
		{ }

		public void LogTraceMessage(LogLevel level, string message)
		{ }

		public void LogTraceIndent()
		{ }

		public void LogTraceUnindent()
		{ }

		public void LogCompletionStatus(string message, bool ok)
		{
			AddMessage(message);
		}

		public void LogCompletionStatus(string message)
		{
			AddMessage(message);
		}

		public void LogCompletionStatus(LogLevel level, string message, bool ok)
		{
			AddMessage(message);
		}

		#endregion

		/// <summary>
		/// The separator works as in MessageLogger. The event is raised after the append, so a
		/// handler that reads Log already sees the new entry.
		/// </summary>
		private void AddMessage(string message)
		{
			if (m_builder.Length > 0)
				m_builder.AppendLine(Environment.NewLine);
			m_builder.AppendLine(message);
			OnEntryAdded(message);
		}

		/// <summary>
		/// With no subscribers nothing happens.
		/// </summary>
		private void OnEntryAdded(string message)
		{
			if (EntryAdded != null)
				EntryAdded(this, new GenericEventArgs<string>(message));
		}
	}
}
