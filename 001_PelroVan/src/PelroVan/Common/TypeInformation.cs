/*
 * Describes .NET types by namespace and class name, and sorts types into primitive, nullable,
 * numeric or date groups. The static constructor builds two fixed type lists and parallel arrays
 * of their full names, so callers can test either a Type or a full-name string with an array
 * lookup. Create splits a type name string into the parts held by Classname and Namespace, and
 * Fullname, equality, hashing and ToString are all derived from those two values. FromSqlType maps
 * a SQL column type name to the CLR type used to hold its values.
 */
using System;
using System.Linq;
using System.Text;
using System.ComponentModel;
using System.Reflection;

namespace Pelrovan.Common
{
    /// <summary>
    /// Class that keeps type information. Contains data about namespace, classname, name and fullname (fullname is eg. System.String)
    /// </summary>
    public sealed class TypeInformation : INotifyPropertyChanged
    {
        /// <summary>
        /// Full names of SystemPrimitiveTypes, index for index. The static constructor fills it,
        /// and the string overload of IsSystemPrimitiveType searches it.
        /// </summary>
        public static readonly string[] SystemPrimitiveTypeNames;
        /// <summary>
        /// Full names of SystemPrimitiveNullableTypes. A nullable's FullName embeds the
        /// assembly-qualified argument, in the form System.Nullable`1[[System.Int32, mscorlib,
        /// ...]], so a short name such as int? or System.Nullable`1[System.Int32] is never found
        /// here.
        /// </summary>
        public static readonly string[] SystemPrimitiveNullableTypeNames;

        /// <summary>
        /// Runs once, before the class is first used. The two type arrays must be assigned before
        /// the loops below, because the name arrays are sized from them and copy their FullName
        /// values.
        /// </summary>
        static TypeInformation()
        {
            SystemPrimitiveTypes = new Type[]
                                     {
                                         typeof (decimal),
                                         typeof (double),
                                         typeof (string),
                                         typeof (DateTime),
                                         typeof (bool),
                                         typeof (short),
                                         typeof (int),
                                         typeof (long),
                                         typeof (char),
                                         typeof (float),
                                         typeof (TimeSpan),
                                         typeof (DBNull),
                                         typeof (UInt16),
                                         typeof (UInt32),
                                         typeof (UInt64),
                                         typeof (Byte),
                                         typeof (Guid),
                                         typeof (object)
                                     };

            // string, char, object, DBNull, Guid and byte have no nullable entry, so
            // IsSystemPrimitiveNullableType reports false for char?, byte? or Guid?.
            SystemPrimitiveNullableTypes = new Type[]
                                              {
                                                  typeof (decimal?),
                                                  typeof (double?),
                                                  typeof (DateTime?),
                                                  typeof (bool?),
                                                  typeof (short?),
                                                  typeof (int?),
                                                  typeof (long?),
                                                  typeof (float?),
                                                  typeof (TimeSpan?),
                                                  typeof (UInt16?),
                                                  typeof (UInt32?),
                                                  typeof (UInt64?)
                                              };

            SystemPrimitiveTypeNames = new string[SystemPrimitiveTypes.Length];

            for (int i = 0; i < SystemPrimitiveTypes.Length; i++)
            {
                SystemPrimitiveTypeNames[i] = SystemPrimitiveTypes[i].FullName;
            }

            SystemPrimitiveNullableTypeNames = new string[SystemPrimitiveNullableTypes.Length];

            for (int i = 0; i < SystemPrimitiveNullableTypes.Length; i++)
            {
                SystemPrimitiveNullableTypeNames[i] = SystemPrimitiveNullableTypes[i].FullName;
            }
        }

        /// <summary>
        /// Backing delegate for the explicit PropertyChanged accessors; OnPropertyChanged reads it
        /// to raise the event.
        /// </summary>
        private PropertyChangedEventHandler _propertyChanged;

        public event PropertyChangedEventHandler PropertyChanged
        {
            add
            {
                _propertyChanged += value;
            }

            remove
            {
                _propertyChanged -= value;
            }
        }

        /// <summary>
        /// A null type throws here, unlike the IsSystemPrimitive checks, which return false for
        /// null.
        /// </summary>
        public static bool IsDateTimeOrNullableDateType(Type type)
        {
            if (type == null)
            {
                throw new ArgumentNullException("type");
            }

            if (type == typeof(DateTime) || type == typeof(DateTime?))
            {
                return (true);
            }

            return (false);
        }

        public static bool IsNumericOrNullableNumeric(Type type)
        {
            if (type == null)
            {
                throw new ArgumentNullException("type");
            }

            // GetTypeCode reports Object for Nullable<T>, so nullable types fall to the default
            // branch. An enum reports the code of its underlying integer type, so enum types also
            // count as numeric.
            switch (Type.GetTypeCode(type))
            {
                case TypeCode.SByte:
                case TypeCode.Byte:
                case TypeCode.Int16:
                case TypeCode.UInt16:
                case TypeCode.Int32:
                case TypeCode.UInt32:
                case TypeCode.Int64:
                case TypeCode.UInt64:
                case TypeCode.Single:
                case TypeCode.Double:
                case TypeCode.Decimal:
                    return true;

                default:

                    // Unwraps one Nullable level and tests its argument. For example, int? gives
                    // TypeCode.Object, its argument int gives Int32, so the result is true;
                    // List<int> fails the Nullable<> test and returns false.
                    return (type.IsGenericType && type.GetGenericTypeDefinition() == typeof(Nullable<>) &&
                           IsNumericOrNullableNumeric(type.GetGenericArguments()[0]));
            }
        }

        /// <summary>
        /// Matches only the exact full-name strings built in the static constructor. The comparison
        /// is ordinal and case-sensitive, so system.int32 does not match.
        /// </summary>
        public static bool IsSystemPrimitiveTypeOrNullable(String typeFullName)
        {
            return IsSystemPrimitiveType(typeFullName) ||
                   IsSystemPrimitiveNullableType(typeFullName);
        }

        public static bool IsSystemPrimitiveType(String typeFullName)
        {
            // A null, empty or whitespace name counts as not primitive rather than as an error.
            if (string.IsNullOrWhiteSpace(typeFullName))
            {
                return (false);
            }

            return (Array.IndexOf(SystemPrimitiveTypeNames, typeFullName) > -1);
        }

        public static bool IsSystemPrimitiveNullableType(String typeFullName)
        {
            if (string.IsNullOrWhiteSpace(typeFullName))
            {
                return (false);
            }

            return (Array.IndexOf(SystemPrimitiveNullableTypeNames, typeFullName) > -1);
        }

        public static bool IsSystemPrimitiveTypeOrNullable(Type type)
        {
            return IsSystemPrimitiveType(type) ||
                   IsSystemPrimitiveNullableType(type);
        }

        public static bool IsSystemPrimitiveType(Type type)
        {
            if (type == null)
            {
                return (false);
            }

            // Matches only types in the list, so typeof(object) counts as primitive while byte[]
            // or an enum does not.
            return (Array.IndexOf(SystemPrimitiveTypes, type) > -1);
        }

        public static bool IsSystemPrimitiveNullableType(Type type)
        {
            if (type == null)
            {
                return (false);
            }

            return (Array.IndexOf(SystemPrimitiveNullableTypes, type) > -1);
        }

        /// <summary>
        /// Uses the name-based overload, so the type's FullName is split in the same way.
        /// </summary>
        public static TypeInformation Create(Type type)
        {
            return Create(type.FullName);
        }

        /// <summary>
        /// Splits at the last dot before any type arguments and the first comma behind them.
        /// Pelrovan.Common.Tests.Fakes.Order+OrderLine, Pelrovan.Common.Tests gives Namespace
        /// Pelrovan.Common.Tests.Fakes and Classname Order+OrderLine, so a nested class keeps its
        /// outer class in Classname.
        /// </summary>
        public static TypeInformation Create(String typeFullName)
        {
            // http://stackoverflow.com/questions/3162427/gettype-return-null-for-type-in-another-assembly

            // See if the string is a fully qualified name

            StringBuilder typeStringBuilder = new StringBuilder(typeFullName);

            // Remove brackets that occur if nested classes are used [Pelrovan.Common.Tests.Fakes.Order+OrderLine, Pelrovan.Common.Tests, ...]
            // Only brackets around the whole name go; a generic type keeps those of its type arguments.

            if (typeFullName.StartsWith("[") && typeFullName.EndsWith("]"))
            {
                typeStringBuilder.Remove(typeStringBuilder.Length - 1, 1).Remove(0, 1);
            }

            // Everything after the first comma behind the type arguments is assembly information
            // and is dropped; a plain name such as System.String yields a single element.
            string typeName = typeStringBuilder.ToString();
            int typeArgumentsEnd = typeName.LastIndexOf(']') + 1;
            string[] splittedFullType = typeName.Substring(typeArgumentsEnd).Split(new char[] { ',' });
            splittedFullType[0] = typeName.Substring(0, typeArgumentsEnd) + splittedFullType[0];

            // Find where the class name starts: the last '.' before any type arguments
            int classnameIndex = splittedFullType[0].Split('[')[0].LastIndexOf('.');

            // Everything after the '.' belongs to the class name.
            string classname = splittedFullType[0].Substring(classnameIndex + 1);

            // Get the namespace; a name without a '.' has an empty one
            string namespaceName = splittedFullType[0].Substring(0, Math.Max(0, classnameIndex));

            TypeInformation typeInfo = new TypeInformation();

            typeInfo.Classname = classname;
            typeInfo.Namespace = namespaceName;

            return (typeInfo);
        }

        /// <summary>
        /// Matching ignores case because the name is upper-cased first. Exact names are tried
        /// before the prefix rules in the default branch, so BIT matches directly while
        /// DECIMAL(18,2) or NVARCHAR(50) reach the prefix tests.
        /// </summary>
        public static Type FromSqlType(string sqlType)
        {
            string normalizedType = sqlType.ToUpper();

            // An empty or whitespace type name falls back to string.
            if (string.IsNullOrWhiteSpace(normalizedType) || string.IsNullOrWhiteSpace(normalizedType.Trim()))
            {
                return typeof(string);
            }

            switch (normalizedType)
            {
                case "BIT":
                    return typeof(bool);
                case "TINYINT":
                    return typeof(byte);
                case "SMALLINT":
                    return typeof(short);
                case "INT":
                    return typeof(int);
                case "BIGINT":
                    return typeof(long);
                case "SMALLMONEY":
                    return typeof(decimal);
                case "MONEY":
                    return typeof(decimal);
                // A bare FLOAT has the default precision of 53 bits and maps to double, as do forms
                // with a precision, such as FLOAT(53), through the prefix test below; REAL maps to
                // float.
                case "FLOAT":
                    return typeof(double);
                case "REAL":
                    return typeof(float);
                // Only the exact length-one forms map to char; CHAR(10) or NCHAR(2) fall through
                // to the string prefix rule.
                case "CHAR(1)":
                case "NCHAR(1)":
                    return typeof(char);
                case "TEXT":
                case "NTEXT":
                case "XML":
                    return typeof(string);
                case "SMALLDATETIME":
                case "DATETIME":
                case "DATETIME2":
                case "DATE":
                    return typeof(DateTime);
                case "TIME":
                    return typeof(TimeSpan);
                case "DATETIMEOFFSET":
                    return typeof(DateTimeOffset);
                case "IMAGE":
                case "TIMESTAMP":
                    return typeof(byte[]);
                case "UNIQUEIDENTIFIER":
                    return typeof(Guid);
                case "SQL_VARIANT":
                    return typeof(object);
                default:
                    // Parameterised types are matched by prefix. DECIMAL and NUMERIC are checked
                    // first, and the CHAR prefix also covers every CHAR(n) length other than one.
                    if (normalizedType.StartsWith("DECIMAL") || normalizedType.StartsWith("NUMERIC"))
                    {
                        return typeof(decimal);
                    }
                    else if (normalizedType.StartsWith("FLOAT"))
                    {
                        return typeof(double);
                    }
                    else if (normalizedType.StartsWith("CHAR") || normalizedType.StartsWith("NCHAR") ||
                            normalizedType.StartsWith("VARCHAR") || normalizedType.StartsWith("NVARCHAR"))
                    {
                        return typeof(string);
                    }
                    else if (normalizedType.StartsWith("BINARY") || normalizedType.StartsWith("VARBINARY"))
                    {
                        return typeof(byte[]);
                    }

                    // Any other name, such as GEOGRAPHY, throws with the upper-cased name in the
                    // message.
                    throw new Exception(string.Format("Type converstion from sql type '{0}' to CLR type not supported", normalizedType));
            }
        }

        public string Classname
        {
            get
            {
                return (_className);
            }

            set
            {
                // Events fire only on an actual change; setting the same string again raises
                // nothing.
                if (_className != value)
                {
                    _className = value;
                    // Inside the setter GetCurrentMethod returns set_Classname, and dropping the
                    // four-character set_ prefix gives Classname as the property name. Fullname is
                    // raised as well because it is derived from this value.
                    OnPropertyChanged(MethodInfo.GetCurrentMethod().Name.Substring(4));
                    OnPropertyChanged("Fullname");
                }
            }
        }

        public String Namespace
        {
            get
            {
                return _namespace;
            }

            set
            {
                if (_namespace != value)
                {
                    _namespace = value;
                    OnPropertyChanged(MethodInfo.GetCurrentMethod().Name.Substring(4));
                    OnPropertyChanged("Fullname");
                }
            }
        }

        public String Fullname
        {
            get
            {
                // Joins with a dot even when a part is null or empty, so an empty Namespace yields
                // .Classname.
                return (Namespace + "." + Classname);
            }
        }

        public override bool Equals(object obj)
        {
            TypeInformation ti = obj as TypeInformation;

            if (ti == null)
            {
                return (false);
            }

            // Two instances are equal when their joined names match ordinally. GetHashCode uses
            // the same Fullname, so equal instances hash alike.
            return string.Equals(Fullname, ti.Fullname);
        }

        public override int GetHashCode()
        {
            // Derived from the current Namespace and Classname, so it changes whenever either
            // setter changes them.
            return (Fullname.GetHashCode());
        }

        public override string ToString()
        {
            return (Fullname);
        }

        /// <summary>
        /// Raised synchronously on the setter's calling thread, once for each property name.
        /// </summary>
        private void OnPropertyChanged(String propertyName)
        {
            if (_propertyChanged != null)
            {
                _propertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }

        private string _className;
        private string _namespace;

        /// <summary>
        /// Assigned only in the static constructor. Readonly stops the field from being reassigned
        /// but does not stop its elements from being changed.
        /// </summary>
        public static readonly System.Type[] SystemPrimitiveTypes;
        public static readonly System.Type[] SystemPrimitiveNullableTypes;
    }
}
