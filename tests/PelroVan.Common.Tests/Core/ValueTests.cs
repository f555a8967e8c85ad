/*
 * Checks string parsing extensions, null fallbacks and StringBuilder search, typed LINQ to XML
 * reads and writes with "x:Null" null markers, XmlDataConverter's text-to-type conversion, and
 * ValueConverterHelper's lenient conversion. Culture-dependent cases pass their culture
 * explicitly. The last test swaps CurrentCulture and restores it in finally.
 */
using System;
using System.Globalization;
using System.Text;
using System.Xml.Linq;
using Pelrovan.Common;
using Pelrovan.Common.Xml;
using Xunit;

namespace PelroVan.Common.Tests.Core
{
    public class ValueTests
    {
        // Text to values, nullable fallbacks, StringBuilder search.
        [Fact]
        public void StringNullableAndBuilderHelpers()
        {
            // 3000000000 is above int.MaxValue (2147483647), so ToInt gives null while ToInt64
            // holds it. "yes" gives a null bool, and under de-DE the comma in "1,5" is the decimal
            // mark. A whitespace-only string takes the fallback.
            Assert.Equal(42, "42".ToInt());
            Assert.Null("3000000000".ToInt());
            Assert.Equal(3000000000L, "3000000000".ToInt64());
            Assert.Null("yes".ToBool());
            Assert.Equal(1.5, "1,5".ToDouble(NumberStyles.Float, new CultureInfo("de-DE")));
            Assert.Equal("x", "  ".Coalesce("x"));
            Assert.True("B".EqualsAny(StringComparison.OrdinalIgnoreCase, "a", "b"));

            // Null falls back to false, 0, 0L and 1 January 1900.
            Assert.False(NullableExtensions.ToBool(null));
            Assert.Equal(0, NullableExtensions.ToInt(null));
            Assert.Equal(0L, NullableExtensions.ToLong(null));
            Assert.Equal(new DateTime(1900, 1, 1), NullableExtensions.ToDateTime(null));

            // The builder holds "abc-ABC" plus a newline. Ordinal "AB" is at 4, and ignoring case
            // finds index 0. Searching from 1 skips index 0 and finds 4. The range from 2 of
            // length 2 is "c-", so "bc" is not found.
            var sb = new StringBuilder().AppendFormatLine("{0}-{1}", "abc", "ABC");
            Assert.Equal("abc-ABC" + Environment.NewLine, sb.ToString());
            Assert.Equal(4, sb.IndexOf("AB"));
            Assert.Equal(0, sb.IndexOf("AB", StringComparison.OrdinalIgnoreCase));
            Assert.Equal(4, sb.IndexOf("ab", 1, StringComparison.CurrentCultureIgnoreCase));
            Assert.Equal(-1, sb.IndexOf("bc", 2, 2, StringComparison.Ordinal));
        }

        // Typed values written and read with LINQ to XML, null markers included.
        [Fact]
        public void XmlValuesRoundTripWithNullMarkers()
        {
            // A null value is written as a null marker, and text containing '<' goes into CDATA.
            // The IfNotNull helpers add nothing for null. Parsing root.ToString() shows the
            // markers survive a text round trip.
            var root = new XElement("Order",
                XAttributeHelper.CreateAttribute("Id", 12),
                XAttributeHelper.CreateAttribute("Discount", null),
                XElementHelper.CreateElement("Note", "a < b"),
                XElementHelper.CreateElement("Due", (object)null));
            root.AddElementIfNotNull("Total", 10.5m);
            root.AddElementIfNotNull("Skipped", null);
            root.AddAttributeIfNotNull("Ref", null);

            var read = XElement.Parse(root.ToString());
            Assert.Equal(12, read.AttributeValue<int>("Id"));
            Assert.Null(read.AttributeValue<int?>("Discount"));
            Assert.Null(XAttributeHelper.GetAttributeValue<string>(read, "Discount"));
            Assert.Equal("a < b", read.ElementValue<string>("Note"));
            Assert.Contains("<![CDATA[a < b]]>", root.ToString());
            Assert.Equal(10.5m, XElementHelper.GetElementValue<decimal>(read, "Total"));
            Assert.Null(read.ElementValueOrDefault<DateTime?>("Due"));
            // The OrDefault readers give the type's default, 0, for a missing element or
            // attribute.
            Assert.Equal(0, read.ElementValueOrDefault<int>("Skipped"));
            Assert.Equal(0, read.AttributeValueOrDefault<int>("Ref"));
        }

        [Fact]
        public void XmlReadersReportMissingAndBadValues()
        {
            // Values use XML schema forms: PT1H30M is 90 minutes and a trailing Z gives a UTC
            // kind. "True" with a capital T fails with FormatException, and "x:Null" read as int
            // fails with InvalidCastException. A missing element or attribute surfaces as
            // NullReferenceException.
            var e = XElement.Parse("<a n=\"x:Null\" b=\"True\" d=\"PT1H30M\" u=\"2024-01-02T03:04:05Z\"><c>1.5</c></a>");
            Assert.Throws<InvalidCastException>(() => e.AttributeValue<int>("n"));
            Assert.Throws<FormatException>(() => e.AttributeValue<bool>("b"));
            Assert.Throws<NullReferenceException>(() => e.ElementValue<int>("missing"));
            Assert.Throws<NullReferenceException>(() => e.AttributeValue<int>("missing"));
            Assert.Equal(1.5, e.ElementValue<double>("c"));
            Assert.Equal(TimeSpan.FromMinutes(90), e.AttributeValue<TimeSpan>("d"));
            Assert.Equal(DateTimeKind.Utc, e.AttributeValue<DateTime>("u").Kind);
        }

        // XML text to a typed value.
        [Fact]
        public void XmlTextConvertsToTypes()
        {
            // A comma list fills an array, "02/03/2024" is read month first as 3 February, and a
            // target type can also be named by string.
            Assert.Equal(1.5, XmlDataConverter.ConvertFromXml("1.5", typeof(double)));
            Assert.Equal(42, XmlDataConverter.ConvertFromXml("42", typeof(int?)));
            Assert.Null(XmlDataConverter.ConvertFromXml("x:Null", typeof(int?)));
            Assert.Equal(new[] { 1, 2, 3 }, XmlDataConverter.ConvertFromXml("1,2,3", typeof(int[])));
            Assert.Equal(new DateTime(2024, 2, 3), XmlDataConverter.ConvertFromXml("02/03/2024", typeof(DateTime)));
            Assert.True((bool)XmlDataConverter.ConvertFromXml("True", "System.Boolean"));
        }

        [Fact]
        public void XmlTextNullsAndFailures()
        {
            // Empty text gives null even for plain int, while a string target keeps "". A null
            // array text gives an empty array, and "1,5" as double fails with FormatException. An
            // unsupported type such as Version throws NotSupportedException wrapping another
            // NotSupportedException.
            Assert.Null(XmlDataConverter.ConvertFromXmlToNullable("", typeof(int)));
            Assert.Null(XmlDataConverter.ConvertFromXmlToNullable("", typeof(int?)));
            Assert.Null(XmlDataConverter.ConvertFromXmlToNullable(null, typeof(int?)));
            Assert.Equal("", XmlDataConverter.ConvertFromXmlToNullable("", typeof(string)));
            Assert.Equal(7, XmlDataConverter.ConvertFromXmlToNullable("7", typeof(int)));
            Assert.Equal(7, XmlDataConverter.ConvertFromXmlToNullable("7", typeof(int?)));
            Assert.Empty((int[])XmlDataConverter.ConvertFromXml(null, typeof(int[])));
            Assert.Throws<FormatException>(() => XmlDataConverter.ConvertFromXml("1,5", typeof(double)));
            var ex = Assert.Throws<NotSupportedException>(() => XmlDataConverter.ConvertFromXml("x", typeof(Version)));
            Assert.IsType<NotSupportedException>(ex.InnerException);
        }

        // Lenient conversion of loosely typed values.
        [Fact]
        public void LenientConversion()
        {
            // Under en-US "1,000" reads with a group separator as 1000, and de-DE reads "1,5" as
            // 1.5. Failed conversions give 0, null for nullable targets, or 1900-01-01 for
            // DateTime. NaN into decimal? gives null, "1" into bool gives false, any value into
            // DBNull gives DBNull.Value, and "1" into sbyte gives null.
            var us = CultureInfo.GetCultureInfo("en-US");
            Assert.Equal(1000, ValueConverterHelper.ConvertValueOrDefault("1,000", typeof(int), us));
            Assert.Equal(1.5m, ValueConverterHelper.ConvertValueOrDefault("1,5", typeof(decimal), new CultureInfo("de-DE")));
            Assert.Equal(0, ValueConverterHelper.ConvertValueOrDefault("abc", typeof(int), us));
            Assert.Null(ValueConverterHelper.ConvertValueOrDefault("abc", typeof(int?), us));
            Assert.Equal(5, ValueConverterHelper.ConvertValueOrDefault(5, typeof(int?), us));
            Assert.Equal(new DateTime(1900, 1, 1), ValueConverterHelper.ConvertValueOrDefault("never", typeof(DateTime), us));
            Assert.Equal(TimeSpan.FromMinutes(90), ValueConverterHelper.ConvertValueOrDefault("01:30:00", typeof(TimeSpan), us));
            Assert.Equal(2.5, ValueConverterHelper.ConvertValueOrDefault(2.5m, typeof(double), us));
            Assert.Null(ValueConverterHelper.ConvertValueOrDefault(double.NaN, typeof(decimal?), us));
            Assert.Equal(false, ValueConverterHelper.ConvertValueOrDefault("1", typeof(bool), us));
            Assert.Equal('A', ValueConverterHelper.ConvertValueOrDefault("A", typeof(char), us));
            Assert.Equal(DBNull.Value, ValueConverterHelper.ConvertValueOrDefault(3, typeof(DBNull), us));
            Assert.Equal("1.5", ValueConverterHelper.ConvertValueOrDefault(1.5, typeof(string), us));
            Assert.Null(ValueConverterHelper.ConvertValueOrDefault("1", typeof(sbyte), us));
        }

        // A value converted to its nullable form is written and read back with the given provider,
        // whatever the current culture.
        [Fact]
        public void NullableTargetsKeepTheValueUnderAnotherCulture()
        {
            // The current culture is en-US while the provider is de-DE. If de-DE text "1,5" were
            // parsed under en-US, the comma would read as a group separator and give 15, so equal
            // results show both steps use the same provider.
            var saved = CultureInfo.CurrentCulture;
            CultureInfo.CurrentCulture = new CultureInfo("en-US");
            try
            {
                var de = new CultureInfo("de-DE");
                Assert.Equal(1.5m, ValueConverterHelper.ConvertValueOrDefault(1.5m, typeof(decimal?), de));
                Assert.Equal(1.5f, ValueConverterHelper.ConvertValueOrDefault(1.5f, typeof(float?), de));
                Assert.Equal(new DateTime(2024, 2, 3), ValueConverterHelper.ConvertValueOrDefault(new DateTime(2024, 2, 3), typeof(DateTime?), de));
            }
            finally
            {
                CultureInfo.CurrentCulture = saved;
            }
        }
    }
}
