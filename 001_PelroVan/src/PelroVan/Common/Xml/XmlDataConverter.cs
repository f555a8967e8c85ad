/*
 * Turns strings read from XML into typed values, throwing on failure rather than falling back.
 * ConvertFromXml picks a parser by the target's full type name, uses XmlConvert's
 * culture-invariant XML Schema formats for most primitives, and deserialises array types from
 * JSON. The nullable entry points treat null or the literal x:Null as a missing value; otherwise
 * they convert the underlying type and wrap the result.
 */
using System;
using System.Globalization;
using System.Linq;
using System.Xml;
using Newtonsoft.Json;

namespace Pelrovan.Common.Xml
{
    public static class XmlDataConverter
    {
		public static Object ConvertFromXml(String value, Type targetType)
		{
			// Nullable<T> goes through ConvertToNullable because its FullName matches none of the
			// names tested in the string overload.
			if (targetType.IsGenericType && targetType.GetGenericTypeDefinition() == typeof(Nullable<>))
			{ 
				return ConvertToNullable(value, targetType);
			}
			else
			{
				return ConvertFromXml(value, targetType.FullName);
			}
		}

		public static Object ConvertFromXmlToNullable(String value, Type targetType)
		{
			if (targetType == typeof(string))
			{
				return (value);
			}
			
			// Empty "" string equals null
			// string values can contain an empty string - don't touch those

			if (value == null || String.Equals(value, "x:Null"))
			{
				// A missing value is returned as an empty nullable, which boxes to null; both int
				// and int? are accepted as the target here.
				if (targetType.IsGenericType && targetType.GetGenericTypeDefinition() == typeof(Nullable<>))
				{
					return Activator.CreateInstance(targetType);
				}

				return Activator.CreateInstance(typeof(Nullable<>).MakeGenericType(targetType));
			}

			// For non-string targets, empty text also counts as missing, so an int target gives
			// null instead of a format error.
			if (String.Equals(value, "") && targetType != typeof(string))
			{
				return Activator.CreateInstance(typeof(Nullable<>).MakeGenericType(Nullable.GetUnderlyingType(targetType) ?? targetType));
			}

			targetType = Nullable.GetUnderlyingType(targetType) ?? targetType;
			Type nullableType = typeof (Nullable<>).MakeGenericType (targetType);

			Object actValue = ConvertFromXml(value, targetType.FullName);

			// Wraps the converted value in Nullable<T>. Boxing that wrapper yields the plain
			// value, so an int target with text 42 returns a boxed 42.
			return Activator.CreateInstance(nullableType, actValue);
		}

		public static Object ConvertFromXml(String value, String typeName)
        {
            // Names are compared exactly, so only CLR full names such as System.Int32 match, not
            // C# aliases such as int.
            if (typeName == "System.Object")
            {
                return (value);
            }

            if (typeName == "System.Double")
            {
                // XmlConvert expects XML Schema lexical forms, which do not depend on culture: 1.5
                // and 1E3 parse, 1,5 does not, and INF and NaN are accepted for the floating-point
                // types.
                return (XmlConvert.ToDouble(value));
            }
            
            if (typeName == "System.Int32")
            {
                return XmlConvert.ToInt32(value);
            }
                
            if (typeName == "System.Int16")
            {
                return XmlConvert.ToInt16(value);
            }
                
            if (typeName == "System.Int64")
            {
                return XmlConvert.ToInt64(value);
            }
                
            if (typeName == "System.Decimal")
            {
                return XmlConvert.ToDecimal(value);
            }
                
            if (typeName == "System.Byte")
            {
                return XmlConvert.ToByte(value);
            }
                
            if (typeName == "System.UInt16")
            {
                return XmlConvert.ToUInt16(value);
            }
                
            if (typeName == "System.UInt32")
            {
                return XmlConvert.ToUInt32(value);
            }
                
            if (typeName == "System.UInt64")
            {
                return XmlConvert.ToUInt64(value);
            }
                
            if (typeName == "System.Single")
            {
                return XmlConvert.ToSingle(value);
            }

            if (typeName == "System.DateTime")
            {
                try
                {
                    // Tries the XML Schema date form first, keeping the kind implied by a Z or an
                    // offset, then retries with invariant-culture parsing for other layouts. If
                    // both fail, the FormatException from the second call propagates.
                    return XmlConvert.ToDateTime(value, XmlDateTimeSerializationMode.RoundtripKind);
                }
                catch
                {
                    return DateTime.Parse(value, CultureInfo.InvariantCulture);
                }
                
            }
                
            if (typeName == "System.TimeSpan")
            {
                // Expects an ISO 8601 duration, such as PT1H30M for ninety minutes; text like
                // 01:30:00 is rejected.
                return XmlConvert.ToTimeSpan(value);
            }
                
            if (typeName == "System.String")
            {
                return (value);
            }

            if (typeName == "System.Char")
            {
                return XmlConvert.ToChar(value);
            }

            if (typeName == "System.Boolean")
            {
                // Boolean.Parse accepts true or false in any letter case; 1 and 0 throw
                // FormatException.
                return Boolean.Parse(value);
            }

            try
            {
                // Without an assembly qualifier, Type.GetType searches only the calling assembly
                // and mscorlib. An unresolved name leaves created null and ends in the catch
                // below.
                Type created = Type.GetType(typeName);

                if(created.IsArray)
                {
                    if(value == null)
                    {
                        value = "[]";
                    }
                    else
                    {
                        // Brackets are added where missing, so a bare list such as 1,2,3 becomes
                        // the JSON array [1,2,3], and null becomes [], an empty array.
                        if(value.StartsWith("[") == false)
                        {
                            value = "[" + value;
                        }

                        if(value.EndsWith("]") == false)
                        {
                            value += "]";
                        }
                    }

                    return JsonConvert.DeserializeObject(value, created, new JsonSerializerSettings());
                }
                else
                {
                    // Non-array types are unsupported; this exception is caught just below and
                    // wrapped in a second NotSupportedException.
                    throw new NotSupportedException(String.Format("Unable to create object from xml string '{0}' / '{1}'", typeName, value));
                }
            }
            catch (Exception exception)
            {
                // Every failure here, JSON errors included, reaches the caller as a
                // NotSupportedException with the cause as its inner exception.
                throw new NotSupportedException(String.Format("Unable to create object from xml string '{0}' / '{1}'", typeName, value), exception);
            }
        }

        private static Object ConvertToNullable(String value, Type targetType)
        {
            // Empty "" string equals null
            // string values can contain an empty string - don't touch those

            if (value == null || String.Equals(value, "x:Null"))
            {
                // targetType must be a Nullable<T>. Activator creates an empty instance, which
                // boxes to null, for a missing value.
                return Activator.CreateInstance(targetType);
            }

            Type targetVariableType = targetType.GetGenericArguments()[0];

            return Activator.CreateInstance(targetType, ConvertFromXml(value, targetVariableType.FullName));
        }
    }
}
