/*
 * Tests a message format built on MessageSerializerBase's helpers. AlarmSerializer writes one
 * alarm package with the create helpers and reads its content elements back into tuples with the
 * get helpers. The round-trip test checks that values survive, that reading works through
 * IMexFormatSerializer, and that content with another code is skipped. The theory checks that
 * null, empty or unparseable attribute values read back as default values.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml;
using Pelrovan.Common.Communication.Services.Messaging;
using Xunit;

namespace PelroVan.Common.Tests.Communication
{
    public class MessageSerializerTests
    {
        /// <summary>
        /// A monitoring message format as a caller writes one: alarms with a code, a count, a text
        /// and a time.
        /// </summary>
        private sealed class AlarmSerializer : MessageSerializerBase
        {
            /// <summary>
            /// Each Deserialize call adds one tuple per matching content element. The list is never
            /// cleared, so results from several calls pile up.
            /// </summary>
            public readonly List<Tuple<string, int, DateTime>> Alarms = new List<Tuple<string, int, DateTime>>();

            public string Serialize(string code, string text, string count, string raised)
            {
                // Builds a package body named Alarm.v1, then a metadata element for type Alarm
                // with the code, then one content element that holds Text, Count and Raised as
                // attributes. All values are passed as strings, so the tests can write text that
                // does not parse.
                XmlDocument doc = CreatePackageBody("Alarm.v1");
                doc.DocumentElement.AppendChild(CreateMexMetadataElement(doc, "Alarm", code));
                XmlElement content = CreateMexPackageContentBody(doc, "Alarm", code);
                content.Attributes.Append(CreateXmlAttribute("Text", text, doc));
                content.Attributes.Append(CreateXmlAttribute("Count", count, doc));
                content.Attributes.Append(CreateXmlAttribute("Raised", raised, doc));
                doc.DocumentElement.AppendChild(content);
                return doc.OuterXml;
            }

            public override void Deserialize(string message)
            {
                var doc = new XmlDocument();
                doc.LoadXml(message);
                // The reader asks for ALARM and a1, while the writer used Alarm and A1. The tests
                // expect this to match, so the lookup must ignore case, while a message with code
                // B2 yields nothing.
                foreach (XmlElement content in GetMexMessageContentElements("ALARM", "a1", doc.DocumentElement))
                {
                    Alarms.Add(Tuple.Create(GetStringAttributeValue("Text", content),
                        GetIntAttributeValue("Count", content), GetDateTimeAttributeValue("Raised", content)));
                }
            }
        }

        // A monitoring message written with the helpers and read back through IMexFormatSerializer.
        [Fact]
        public void MessageRoundTrips()
        {
            var writer = new AlarmSerializer();
            // The count string "3" and the time string read back as the int 3 and a DateTime.
            string message = writer.Serialize("A1", "Disk full", "3", "2024-05-01T10:00:00");

            var reader = new AlarmSerializer();
            ((IMexFormatSerializer)reader).Deserialize(message);
            Assert.Equal(Tuple.Create("Disk full", 3, new DateTime(2024, 5, 1, 10, 0, 0)), reader.Alarms.Single());

            // This message has code B2, so it adds nothing and the one earlier alarm remains.
            reader.Deserialize(writer.Serialize("B2", "Other", "1", null));
            Assert.Single(reader.Alarms);
        }

        [Theory]
        [InlineData(null, "4.2", "")]
        [InlineData("NULL", "null", "not a date")]
        [InlineData("", "abc", null)]
        public void NullOrBadValuesReadAsDefaults(string text, string count, string raised)
        {
            var writer = new AlarmSerializer();
            var reader = new AlarmSerializer();
            reader.Deserialize(writer.Serialize("A1", text, count, raised));
            // In every row the text reads as null, whether it was null, NULL or empty. The count
            // reads as 0 for 4.2, null or abc, and the time reads as DateTime.MinValue for empty,
            // non-date or null input.
            Assert.Equal(Tuple.Create((string)null, 0, DateTime.MinValue), reader.Alarms.Single());
        }
    }
}
