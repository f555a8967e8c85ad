/*
 * Reads typed values from XML and writes children only when there is something to write. Values
 * from elements and attributes are converted by ConvertT<T>, a converter cached once per target
 * type. Reference types receive the raw string, Nullable<X> types map null or the "x:Null" marker
 * to null, and other value types parse with XmlConvert's culture-independent XML Schema forms. The
 * throwing readers (Value, ElementValue, AttributeValue) fail with NullReferenceException when a
 * node is missing, while the OrDefault variants return default(T).
 */
using System;
using System.Security;
using System.Xml;

namespace System.Xml.Linq
{
    public static class XLINQExtensions
    {
		#region shared

		/// <summary>
		/// Strings go into CDATA; the XCData node is passed as object, so CreateElement's object
		/// overload adds it as the element's content. Other values are added as content using LINQ
		/// to XML's own formatting.
		/// </summary>
		public static void AddElementIfNotNull(this XElement instance, string elementName, object value)
		{
			if (instance != null && value != null)
			{
				var valueString = value as string;
				if (valueString != null)
				{
					instance.Add(XElementHelper.CreateElement(elementName, new XCData(valueString)));
				}
				else
				{
					instance.Add(XElementHelper.CreateElement(elementName, value));
				}
			}
		}

		/// <summary>
		/// Nothing is added for a null value, so readers later see a missing attribute rather than
		/// the "x:Null" marker.
		/// </summary>
		public static void AddAttributeIfNotNull(this XElement instance, string attributeName, object value)
		{
			if ((instance != null) && (value != null))
			{
				instance.Add(new XAttribute(attributeName, value));
			}
		}

		#endregion shared

		#region XElement

        /// <summary>
        /// Reads the element's text content; an empty element gives "". XmlConvert rejects that
        /// with a FormatException for numeric T, while string T returns "".
        /// </summary>
        public static T Value<T>(this XElement instance)
        {
            if (instance == null)
            {
                throw new NullReferenceException("Cannot perform ValueAs<T> conversion. XElement not set to an instance of an object.");
            }

            return ConvertT<T>.Convert(instance.Value);
        }

        public static T ValueOrDefault<T>(this XElement instance)
        {
            // An element with no content, such as <Count/>, returns default(T) (0 for int, null
            // for int?) instead of being parsed.
            if (instance == null || instance.IsEmpty)
            {
                return default(T);
            }

            return ConvertT<T>.Convert(instance.Value);
        }

        /// <summary>
        /// Converts the element's value to the target type.
        /// </summary>
        /// <typeparam name="T">Target type.</typeparam>
        /// <param name="instance">Element being read.</param>
        /// <param name="elementName">Name of the element to read.<param>
        /// <returns>Instance of T.</returns>
        public static T ElementValue<T>(this XElement instance, string elementName)
        {
            // Element looks up a direct child only; deeper descendants are not searched.
            var element = instance.Element(elementName);
            if (element == null)
            {
                throw new NullReferenceException(
                    string.Format("An element with the name '{0}' could not be found.", elementName)
                );
            }

            return element.Value<T>();
        }
        /// <summary>
        /// Converts the element's value to the target type.
        /// </summary>
        /// <typeparam name="T">Target type.</typeparam>
        /// <param name="instance">Element being read.</param>
        /// <param name="elementName">Name of the element to read.<param>
        /// <returns>Instance of T.</returns>
        public static T ElementValue<T>(this XElement instance, XName elementName)
        {
            // The XName overload takes namespaced names; the exception message prints the expanded
            // name, including its namespace in braces.
            var element = instance.Element(elementName);
            if (element == null)
            {
                throw new NullReferenceException(
                    string.Format("An element with the name '{0}' could not be found.", elementName)
                );
            }

            return element.Value<T>();
        }
		/// <summary>
		/// Converts the element's value to the target type.
		/// </summary>
		/// <typeparam name="T">Target type.</typeparam>
		/// <param name="instance">Element being read.</param>
		/// <param name="elementName">Name of the element to read.<param>
		/// <returns>Instance of T.</returns>
		public static T ElementValueOrDefault<T>(this XElement instance, string elementName)
		{
			// A missing child gives null from Element, which ValueOrDefault<T> turns into
			// default(T); instance itself must not be null.
			return instance.Element(elementName).ValueOrDefault<T>();
		}
		/// <summary>
		/// Converts the element's value to the target type.
		/// </summary>
		/// <typeparam name="T">Target type.</typeparam>
		/// <param name="instance">Element being read.</param>
		/// <param name="elementName">Name of the element to read.<param>
		/// <returns>Instance of T.</returns>
		public static T ElementValueOrDefault<T>(this XElement instance, XName elementName)
		{
			return instance.Element(elementName).ValueOrDefault<T>();
		}

        /// <summary>
        /// Converts the attribute's value to the target type.
        /// </summary>
        /// <typeparam name="T">Target type.</typeparam>
        /// <param name="instance">Element being read.</param>
        /// <param name="attributeName">Name of the attribute to read.<param>
        /// <returns>Instance of T.</returns>
        public static T AttributeValue<T>(this XElement instance, string attributeName)
        {
            // Only attributes on this element are searched, never those of its children.
            var attribute = instance.Attribute(attributeName);
            if (attribute == null)
            {
                throw new NullReferenceException(
                    string.Format("An attribute with the name '{0}' could not be found.", attributeName)
                );
            }

            return attribute.Value<T>();
        }
		/// <summary>
		/// Converts the attribute's value to the target type.
		/// </summary>
		/// <typeparam name="T">Target type.</typeparam>
		/// <param name="instance">Element being read.</param>
		/// <param name="attributeName">Name of the attribute to read.<param>
		/// <returns>Instance of T.</returns>
		public static T AttributeValueOrDefault<T>(this XElement instance, string attributeName)
		{
			// A missing attribute returns default(T), but a present one is always converted, so an
			// empty value still reaches the parser.
			return instance.Attribute(attributeName).ValueOrDefault<T>();
		}

		#endregion XElement

		#region XAttribute

        /// <summary>
        /// Converts the attribute's value to the target type.
        /// </summary>
        /// <typeparam name="T">Target type.</typeparam>
        /// <param name="instance">XAttribute being read.</param>
        /// <returns>Instance of T.</returns>
        public static T Value<T>(this XAttribute instance)
        {
            if (instance == null)
            {
                throw new NullReferenceException("Cannot perform ValueAs<T> conversion. XAttribute not set to an instance of an object.");
            }

            // The attribute's raw text is converted with the same cached converter that elements
            // use, so both follow identical rules.
            return ConvertT<T>.Convert(instance.Value);
        }
		/// <summary>
		/// Converts the attribute's value to the target type.
		/// </summary>
		/// <typeparam name="T">Target type.</typeparam>
		/// <param name="instance">XAttribute being read.</param>
		/// <returns>Instance of T or null if not found.</returns>
		public static T ValueOrDefault<T>(this XAttribute instance)
		{
			// Only absence gives default(T); a present "x:Null" value is left to the converter,
			// which maps it to null or throws for non-nullable value types.
			if (instance == null)
			{
				return default(T);
			}

			return ConvertT<T>.Convert(instance.Value);
		}

		#endregion XAttribute
        /// <summary>
        /// Holds one converter per T in a static readonly field. The type inspection and reflection
        /// in Create run once per T on first use, and later calls only invoke the stored delegate.
        /// </summary>
        private static class ConvertT<T>
        {
            internal static readonly Converter<string, T> Convert = ConvertT<T>.Create(typeof(T));

            private static Converter<string, T> Create(Type type)
            {
                // Any reference type takes the raw string. The cast in ReferenceData succeeds for
                // string or object and throws InvalidCastException for other reference types.
                if (!type.IsValueType)
                {
                    return ConvertT<T>.ReferenceData;
                }
                // Closed Nullable<X> types bind NullableData<X> through reflection, because X is
                // known only at run time. For example, T = int? binds NullableData<int>, which
                // returns null for "x:Null" and calls XmlConvert.ToInt32 otherwise.
                if ((type.IsGenericType && !type.IsGenericTypeDefinition) && (typeof(Nullable<>) == type.GetGenericTypeDefinition()))
                {
                    return (Converter<string, T>)Delegate.CreateDelegate(typeof(Converter<string, T>), typeof(ConvertT<T>).GetMethod("NullableData", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Static).MakeGenericMethod(type.GetGenericArguments()[0]));
                }
                // Remaining value types parse through InnerConvertU<T> and reject null or the
                // marker.
                return ConvertT<T>.ValueData;
            }

            private static Nullable<TElem> NullableData<TElem>(string value) where TElem : struct
            {
                // Both a null value and the marker written by CreateAttribute mean an absent value
                // here.
                if ((value == null) || string.Equals(value, "x:Null"))
                {
                    return null;
                }
                return new Nullable<TElem>(ConvertT<T>.InnerConvertU<TElem>.InnerConvert(value));
            }

            private static T ReferenceData(string value)
            {
                if ((value == null) || string.Equals(value, "x:Null"))
                {
                    return default(T);
                }
                return (T)((object)value);
            }

            private static T ValueData(string value)
            {
                if ((value == null) || string.Equals(value, "x:Null"))
                {
                    // A non-nullable value type has no null to return, so the marker is reported
                    // as a cast failure; a Nullable target accepts it instead.
                    throw new InvalidCastException(string.Format("Cannot cast value to type {0}", typeof(T).Name));
                }
                return ConvertT<T>.InnerConvertU<T>.InnerConvert(value);
            }

            /// <summary>
            /// A second cache keyed by the underlying value type U, so Nullable&lt;int&gt; and int
            /// share one int parser. For an unsupported U, Create throws inside the static
            /// initializer, surfacing as TypeInitializationException on this and every later use
            /// with that U.
            /// </summary>
            private static class InnerConvertU<U>
            {
                internal static readonly Converter<string, U> InnerConvert = ConvertT<T>.InnerConvertU<U>.Create(typeof(U));

                /// <summary>
                /// Maps U to the name of one of the private wrappers below by exact type equality;
                /// enums, Guid and other types fall through to the exception.
                /// </summary>
                private static Converter<string, U> Create(Type type)
                {
                    if (typeof(int) == type)
                    {
                        return ConvertT<T>.InnerConvertU<U>.CreateConverter<U>("ToInt32");
                    }
                    if (typeof(short) == type)
                    {
                        return ConvertT<T>.InnerConvertU<U>.CreateConverter<U>("ToInt16");
                    }
                    if (typeof(long) == type)
                    {
                        return ConvertT<T>.InnerConvertU<U>.CreateConverter<U>("ToInt64");
                    }
                    if (typeof(double) == type)
                    {
                        return ConvertT<T>.InnerConvertU<U>.CreateConverter<U>("ToDouble");
                    }
                    if (typeof(decimal) == type)
                    {
                        return ConvertT<T>.InnerConvertU<U>.CreateConverter<U>("ToDecimal");
                    }
                    if (typeof(byte) == type)
                    {
                        return ConvertT<T>.InnerConvertU<U>.CreateConverter<U>("ToByte");
                    }
                    if (typeof(char) == type)
                    {
                        return ConvertT<T>.InnerConvertU<U>.CreateConverter<U>("ToChar");
                    }
                    if (typeof(ushort) == type)
                    {
                        return ConvertT<T>.InnerConvertU<U>.CreateConverter<U>("ToUInt16");
                    }
                    if (typeof(uint) == type)
                    {
                        return ConvertT<T>.InnerConvertU<U>.CreateConverter<U>("ToUInt32");
                    }
                    if (typeof(ulong) == type)
                    {
                        return ConvertT<T>.InnerConvertU<U>.CreateConverter<U>("ToUInt64");
                    }
                    if (typeof(float) == type)
                    {
                        return ConvertT<T>.InnerConvertU<U>.CreateConverter<U>("ToSingle");
                    }
                    if (typeof(DateTime) == type)
                    {
                        return ConvertT<T>.InnerConvertU<U>.CreateConverter<U>("ToDateTime");
                    }
                    if (typeof(TimeSpan) == type)
                    {
                        return ConvertT<T>.InnerConvertU<U>.CreateConverter<U>("ToTimeSpan");
                    }
                    if (typeof(bool) == type)
                    {
                        return ConvertT<T>.InnerConvertU<U>.CreateConverter<U>("ToBoolean");
                    }
                    throw new InvalidCastException(string.Format("Cast to type '{0}' is not supported.", type.Name));
                }

                private static Converter<string, T0> CreateConverter<T0>(string methodName)
                {
                    // Finds the private static wrapper by name on the InnerConvertU<T0> type and
                    // binds it as a Converter. The wrapper must take a string and return T0, or
                    // CreateDelegate throws.
                    return (Converter<string, T0>)Delegate.CreateDelegate(typeof(Converter<string, T0>), typeof(ConvertT<T>.InnerConvertU<T0>).GetMethod(methodName, System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Static));
                }

                private static int ToInt32(string value)
                {
                    // Parses with invariant rules; values outside the Int32 range throw
                    // OverflowException.
                    return XmlConvert.ToInt32(value);
                }

                private static long ToInt64(string value)
                {
                    return XmlConvert.ToInt64(value);
                }

                private static short ToInt16(string value)
                {
                    return XmlConvert.ToInt16(value);
                }

                private static double ToDouble(string value)
                {
                    // Culture-independent: "1.5" parses, "1,5" throws FormatException, and "INF"
                    // or "-INF" give infinities.
                    return XmlConvert.ToDouble(value);
                }

                private static decimal ToDecimal(string value)
                {
                    return XmlConvert.ToDecimal(value);
                }

                private static byte ToByte(string value)
                {
                    return XmlConvert.ToByte(value);
                }

                private static char ToChar(string value)
                {
                    // The value must be exactly one character long, otherwise XmlConvert throws.
                    return XmlConvert.ToChar(value);
                }

                private static ushort ToUInt16(string value)
                {
                    return XmlConvert.ToUInt16(value);
                }

                private static uint ToUInt32(string value)
                {
                    return XmlConvert.ToUInt32(value);
                }

                private static ulong ToUInt64(string value)
                {
                    return XmlConvert.ToUInt64(value);
                }

                private static float ToSingle(string value)
                {
                    return XmlConvert.ToSingle(value);
                }

                private static DateTime ToDateTime(string value)
                {
                    // RoundtripKind keeps the kind written in the text: a trailing Z yields
                    // DateTimeKind.Utc and no zone yields Unspecified.
                    return XmlConvert.ToDateTime(value, XmlDateTimeSerializationMode.RoundtripKind);
                }

                private static TimeSpan ToTimeSpan(string value)
                {
                    // Expects the XML duration form such as "PT1H30M", not "01:30:00".
                    return XmlConvert.ToTimeSpan(value);
                }

                private static bool ToBoolean(string value)
                {
                    // Accepts only "true", "false", "1" and "0" after trimming whitespace; "True"
                    // throws FormatException.
                    return XmlConvert.ToBoolean(value);
                }
            }
        }
    }
}
