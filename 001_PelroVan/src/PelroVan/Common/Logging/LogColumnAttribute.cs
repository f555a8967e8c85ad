/*
 * Attribute that marks a property as a log column and carries its column name, whether it is a
 * key, an optional property path and an optional value expression. Only one may be applied per
 * property, and overriding properties inherit it.
 */
using System;

namespace Pelrovan.Common.Logging
{
    [AttributeUsage(AttributeTargets.Property, AllowMultiple = false, Inherited = true)]
    public class LogColumnAttribute : Attribute
    {
        #region Private variables
        private String _columnName;
        private String _propertyPath;
        private Boolean _isKey;
        #endregion

        #region Public methods
        public String ColumnName
        {
            get
            {
                return _columnName;
            }
            set
            {
                _columnName = value;
            }
        }

        public String PropertyPath
        {
            get
            {
                return _propertyPath;
            }
            set
            {
                _propertyPath = value;
            }
        }

        public Boolean IsKey
        {
            get
            {
                return _isKey;
            }
            set
            {
                _isKey = value;
            }
        }

        public String ValueExpression { get; set; }
        #endregion

        #region Constructors
        /// <summary>
        /// The shorter constructors chain to the three-argument one, with isKey defaulting to false
        /// and propertyPath to null. ValueExpression is set only through a named argument, as
        /// LastChanged does.
        /// </summary>
        public LogColumnAttribute(String columnName)
            : this(columnName, false)
        { }

        public LogColumnAttribute(String columnName, Boolean isKey)
            : this(columnName, isKey, null)
        { }

        public LogColumnAttribute(String columnName, Boolean isKey, String propertyPath)
        {
            _columnName = columnName;
            _isKey = isKey;
            _propertyPath = propertyPath;
        }
        #endregion
    }
}
