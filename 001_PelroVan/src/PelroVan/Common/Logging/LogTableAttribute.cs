/*
 * Class-level attribute that names the log table for a log object type. Only one may be applied
 * per class, derived classes inherit it, and the name can be changed after construction through
 * TableName.
 */
using System;

namespace Pelrovan.Common.Logging
{
    [AttributeUsage(AttributeTargets.Class, AllowMultiple = false, Inherited = true)]
    public class LogTableAttribute : Attribute
    {
        #region Private variables
        private String _tableName;
        #endregion

        #region Public methods
        public String TableName
        {
            get
            {
                return _tableName;
            }
            set
            {
                _tableName = value;
            }
        }
        #endregion

        #region Constructors
        public LogTableAttribute(String tableName)
        {
            _tableName = tableName;
        }
        #endregion
    }
}
