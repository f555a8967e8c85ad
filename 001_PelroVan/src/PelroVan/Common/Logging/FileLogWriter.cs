/*
 * Appends log entries as text lines to a file chosen at construction, creating the file with a
 * one-line header if it does not exist yet. Every file error, in the constructor or in Write, is
 * caught and dropped, so logging never throws to the caller.
 */
using System;
using System.IO;

namespace Pelrovan.Common.Logging
{
    public class FileLogWriter : ILogWriter
    {
        #region Private variables
        private String _fileName = @"c:\temp\pbErrorLog.txt";
        #endregion

        #region Constructors
        public FileLogWriter(String fileName)
        {
            _fileName = fileName;
            try
            {
                FileInfo info = new FileInfo(_fileName);
                if (!info.Exists)
                {
                    using (StreamWriter sw = info.CreateText())
                        sw.WriteLine("File created " + DateTime.Now.ToShortDateString());
                }
            }
            catch (Exception)
            {

            }
        }
        #endregion

        #region Public methods
        public void Write(LogObjectBase logEntity)
        {
            try
            {
                FileInfo info = new FileInfo(_fileName);
                // The file is reopened for append on every call, so each entry is written and
                // closed on its own. Each line holds the short date, the short time, MessageCode,
                // a tab, then Message.
                using (StreamWriter sw = info.AppendText())
                {
                    String message = String.Format("{0} {1} {2} \t{3}",
                                                    DateTime.Now.ToShortDateString(), DateTime.Now.ToShortTimeString(), logEntity.MessageCode, logEntity.Message);
                    sw.WriteLine(message);
                    sw.Flush();
                    sw.Close();
                }
            }
            catch (Exception)
            {

            }
        }
        #endregion
    }
}
