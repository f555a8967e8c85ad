/*
 * Round-trips a data object through XML, SOAP, binary and data contract forms, as strings, bytes,
 * files and a stream, and fills one from a DataRow. Customer adds a City field and a Visits
 * property to DataObjectBase<Customer>, and Note is a plainer SerializableClass<Note> used for
 * SOAP. xUnit makes a new test class instance per test, so each test gets its own temp folder,
 * created in the constructor and deleted with its contents in Dispose.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Runtime.Serialization;
using System.Text;
using PelroVan.Common.Analysis.DataObjects;
using PelroVan.Common.Serialization;
using Xunit;

namespace PelroVan.Common.Tests.Core
{
    /// <summary>
    /// The contract name and namespace set the element names that the contract text is checked
    /// against. City is serialized from its private field under the member name "City", which shows
    /// up as a:City.
    /// </summary>
    [Serializable]
    [DataContract(Name = "Customer", Namespace = "http://tests/Customer")]
    public class Customer : DataObjectBase<Customer>
    {
        [DataMember(Name = "City")]
        private string m_city;
        public string City { get { return m_city; } set { m_city = value; } }

        public int Visits { get; set; }

        public Customer() { }
        public Customer(string id, string name) : base(id, name) { }

        /// <summary>
        /// The base class loads the shared columns first. City then falls back to "unknown" for
        /// DBNull, and Visits is read with GetInt, which the row test shows giving -1 for the text
        /// "x".
        /// </summary>
        public override void Load(DataRow source)
        {
            base.Load(source);
            m_city = GetString(source["City"], "unknown");
            Visits = GetInt(source["Visits"]);
        }

        /// <summary>
        /// Lists Id, Name and City in that order; Visits is left out.
        /// </summary>
        public override object[] ToItemArray() { return new object[] { Id, Name, m_city }; }
    }

    [Serializable]
    public class Note : SerializableClass<Note>
    {
        public string Text;
        public int Count;
    }

    public class SerializationTests : IDisposable
    {
        /// <summary>
        /// The GUID keeps the folder of every test instance apart from the others.
        /// </summary>
        private readonly string m_dir = Path.Combine(Path.GetTempPath(), "core-ser-" + Guid.NewGuid().ToString("N"));

        public SerializationTests() { Directory.CreateDirectory(m_dir); }
        public void Dispose() { Directory.Delete(m_dir, true); }

        private static Customer Sample()
        {
            // The umlauts and the ampersand check escaping and encoding, and Created carries a
            // full time so every form must keep it.
            return new Customer("C1", "Müller & Söhne") { City = "Bern", Visits = 3, Created = new DateTime(2024, 1, 2, 3, 4, 5) };
        }

        /// <summary>
        /// Compares identity fields, the Guid included. Visits is checked separately, only after
        /// the XML round trip.
        /// </summary>
        private static void AssertSame(Customer expected, Customer actual)
        {
            Assert.Equal(expected.Id, actual.Id);
            Assert.Equal(expected.Name, actual.Name);
            Assert.Equal(expected.City, actual.City);
            Assert.Equal(expected.Created, actual.Created);
            Assert.Equal(expected.Guid, actual.Guid);
        }

        // One object through XML, SOAP, binary and data contract forms and back.
        [Fact]
        public void EveryFormRoundTrips()
        {
            var c = Sample();

            string xml = c.XmlSerialize();
            Assert.Contains("<Customer", xml);
            var fromXml = Customer.XmlDeserialize(xml);
            AssertSame(c, fromXml);
            Assert.Equal(3, fromXml.Visits);

            // Mono's SoapFormatter cannot read DateTime fields back, so SOAP goes through a plainer type.
            var note = new Note { Text = "Grüße <b>", Count = 2 };
            string soap = note.SoapSerialize(Encoding.Unicode);
            Assert.Contains("SOAP-ENV:Envelope", soap);
            var noteBack = Note.SoapDeserialize(soap, Encoding.Unicode);
            Assert.Equal("Grüße <b>", noteBack.Text);
            Assert.Equal(2, noteBack.Count);
            // Binary form through a byte array and back.
            AssertSame(c, Customer.BinaryDeserialize(c.BinarySerializeToByte()));

            var known = new List<Type> { typeof(Customer) };
            // Customer is passed as a known type. The ampersand must be escaped as &amp;, and City
            // must appear under the "a" namespace prefix.
            string contract = c.SerializeContractToString(known);
            Assert.Contains("Müller &amp; Söhne", contract);
            Assert.Contains(">Bern</a:City>", contract);
        }

        [Fact]
        public void ContractStringKeepsLongNonAsciiText()
        {
            var c = Sample();
            // 1000 euro signs take 3000 bytes in UTF-8, and the whole string must survive in the
            // contract text.
            c.Comments = new string('\u20ac', 1000);
            Assert.Contains(c.Comments, c.SerializeContractToString(new List<Type> { typeof(Customer) }));
        }

        [Fact]
        public void FileFormsRoundTrip()
        {
            var c = Sample();
            var known = new List<Type> { typeof(Customer) };

            string xmlFile = Path.Combine(m_dir, "c.xml");
            c.XmlSerializeToFile(xmlFile);
            AssertSame(c, Customer.XmlDeserializeFromFile(xmlFile));

            string binFile = Path.Combine(m_dir, "c.bin");
            c.BinarySerializeToFile(binFile);
            AssertSame(c, Customer.BinaryDeserializeFromFile(binFile));

            string dcFile = Path.Combine(m_dir, "c.dc");
            c.SerializeContractToFile(dcFile, known);
            AssertSame(c, Customer.DeserializeContractFromFile(dcFile, known));

            using (var stream = new MemoryStream())
            {
                c.SerializeContractToStream(stream, known);
                // The stream form is only checked for having written something.
                Assert.True(stream.Length > 0);
            }
        }

        [Fact]
        public void BadInputFails()
        {
            // XmlSerializer rejects a root element other than Customer with
            // InvalidOperationException. A missing binary file surfaces as FileNotFoundException.
            Assert.Throws<InvalidOperationException>(() => Customer.XmlDeserialize("<Other/>"));
            Assert.Throws<FileNotFoundException>(() => Customer.BinaryDeserializeFromFile(Path.Combine(m_dir, "missing.bin")));
        }

        // A data object filled from a DataRow, missing columns and DBNull included.
        [Fact]
        public void LoadsFromDataRow()
        {
            // The table has no Id column, so Id keeps "C9" while Name is overwritten. DBNull
            // Description becomes null, Created keeps its milliseconds, the int VerID becomes the
            // string "7", and the text LastChanged is read as a date.
            var table = new DataTable();
            table.Columns.Add("Name", typeof(string));
            table.Columns.Add("Description", typeof(string));
            table.Columns.Add("Created", typeof(DateTime));
            table.Columns.Add("VerID", typeof(int));
            table.Columns.Add("City", typeof(string));
            table.Columns.Add("Visits", typeof(string));
            table.Columns.Add("LastChanged", typeof(string));
            var row = table.Rows.Add("Acme", DBNull.Value, new DateTime(2020, 5, 6, 7, 8, 9, 123), 7, DBNull.Value, "x", "2021-07-08");

            var c = new Customer("C9", "old");
            c.Load(row);

            Assert.Equal("C9", c.Id);
            Assert.Equal("Acme", c.Name);
            Assert.Null(c.Description);
            Assert.Equal(new DateTime(2020, 5, 6, 7, 8, 9, 123), c.Created);
            Assert.Equal("7", c.VersionId);
            Assert.Equal("unknown", c.City);
            Assert.Equal(-1, c.Visits);
            Assert.Equal(new DateTime(2021, 7, 8), c.LastChanged);
            Assert.Equal(new object[] { "C9", "Acme", "unknown" }, c.ToItemArray());
        }
    }
}
