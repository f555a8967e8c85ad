/*
 * Carries the data for a database upgrade notification: the database name, a version string and a
 * success flag, plus ErrorInHandler and ErrorHandlerMessage, which a handler can set to report its
 * own failure. The constructor starts ErrorInHandler at false.
 */
using System;

namespace Pelrovan.Common.PFS.Deployment
{
    public class PfsUpgradeEventArgs : EventArgs
    {
        public string DatabaseName
        {
            get;
            set;
        }

        public string Version
        {
            get;
            set;
        }

        public bool Ok
        {
            get;
            set;
        }

        public bool ErrorInHandler
        {
            get;
            set;
        }

        public string ErrorHandlerMessage
        {
            get;
            set;
        }

        public PfsUpgradeEventArgs(string dbName, string version, bool ok)
        {
            DatabaseName = dbName;
            Version = version;
            Ok = ok;
            ErrorInHandler = false;
        }
    }
}
