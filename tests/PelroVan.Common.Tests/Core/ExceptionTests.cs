/*
 * Checks how exceptions become text and how failing calls are wrapped. BuildExceptionString is run
 * on a plain chain with Data entries and on a SqlException built through reflection.
 * ExceptionContextInvocation is checked for passing results through, rethrowing PelroVanException
 * unchanged and wrapping other exceptions with namespace, class and method. A PelroVanException
 * must keep its fields through ObjectCloner.DeepClone, and the Safe guards must throw the
 * exception types named by the asserts.
 */
using System;
using System.Data.SqlClient;
using System.Reflection;
using Pelrovan.Common;
using Xunit;

namespace PelroVan.Common.Tests.Core
{
    public class ExceptionTests
    {
        // An error report with its inner chain and Data entries.
        [Fact]
        public void ExceptionTextHoldsChainAndData()
        {
            // A three-level chain. The text must open with the outer message, list each Data entry
            // as "key : value", then give every inner message under an "Inner Exception:" label,
            // outermost first. A null exception yields an empty string.
            var inner = new InvalidOperationException("Disk full");
            var ex = new ApplicationException("Boom", new Exception("Write failed", inner));
            ex.Data["File"] = "a.txt";

            string text = ex.BuildExceptionString();

            string nl = Environment.NewLine;
            Assert.StartsWith("Boom" + nl, text);
            Assert.Contains("File : a.txt" + nl, text);
            Assert.Contains("Inner Exception:" + nl + "Write failed" + nl, text);
            Assert.Contains("Inner Exception:" + nl + "Disk full" + nl, text);
            Assert.True(text.IndexOf("Write failed") < text.IndexOf("Disk full"));
            Assert.Equal(string.Empty, ((Exception)null).BuildExceptionString());
        }

        // A SQL error anywhere in the chain is shown with server, procedure and number.
        [Fact]
        public void SqlErrorTextHoldsServerDetails()
        {
            var errors = (SqlErrorCollection)Activator.CreateInstance(typeof(SqlErrorCollection), true);
            var error = (SqlError)typeof(SqlError).GetConstructor(BindingFlags.NonPublic | BindingFlags.Instance, null,
                new[] { typeof(int), typeof(byte), typeof(byte), typeof(string), typeof(string), typeof(string), typeof(int), typeof(Exception) }, null)
                .Invoke(new object[] { 208, (byte)1, (byte)16, "db01", "Invalid object name 'T'.", "pLoad", 3, null });
            typeof(SqlErrorCollection).GetMethod("Add", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(errors, new object[] { error });
            var sql = (SqlException)typeof(SqlException).GetMethod("CreateException", BindingFlags.NonPublic | BindingFlags.Static,
                null, new[] { typeof(SqlErrorCollection), typeof(string) }, null).Invoke(null, new object[] { errors, "11.0" });

            string nl = Environment.NewLine;
            // The SQL block gives the error message first, then Server, Procedure and Error Code
            // lines, with the SQL error number as the code.
            string text = sql.BuildExceptionString();
            Assert.StartsWith("Invalid object name 'T'.", text);
            Assert.Contains(nl + "Server: db01" + nl, text);
            Assert.Contains(nl + "Procedure: pLoad" + nl + "Error Code: 208" + nl, text);

            // In a chain the SQL block stands without the "Inner Exception:" label.
            string wrapped = new Exception("Load failed", sql).BuildExceptionString();
            Assert.StartsWith("Load failed" + nl + "Invalid object name 'T'.", wrapped);
            Assert.Contains("Error Code: 208", wrapped);
            Assert.DoesNotContain("Inner Exception:", wrapped);
        }

        // A failing call wrapped with its location, then shown as text.
        [Fact]
        public void FailureIsWrappedWithLocation()
        {
            // The wrapper keeps the inner message as Message and the original exception as
            // InnerException. PelroVanMessage puts an "An error occurred in method Load;" line
            // before it, ToString carries the Ns.Loader.Load location, and GetDetailsMessage lists
            // namespace, method and CLR message.
            var pex = Assert.Throws<PelroVanException>(() =>
                ExceptionContextInvocation.InvokeReturnTypeDelegate<int>(
                    () => { throw new InvalidOperationException("bad"); }, "Ns", "Loader", "Load"));

            Assert.Equal("bad", pex.Message);
            Assert.IsType<InvalidOperationException>(pex.InnerException);
            Assert.StartsWith("An error occurred in method Load;" + Environment.NewLine + "bad", pex.PelroVanMessage);
            Assert.Contains("Error occurred at :Ns.Loader.Load", pex.ToString());
            string details = pex.GetDetailsMessage();
            Assert.Contains("Namespace: Ns ", details);
            Assert.Contains("Method: Load ", details);
            Assert.Contains("CLR Message: bad ", details);
        }

        [Fact]
        public void InvocationPassesResultsAndRethrowsOwnExceptions()
        {
            // Without a failure the delegate's result is returned as it is.
            Assert.Equal(7, ExceptionContextInvocation.InvokeReturnTypeDelegate(() => 7));

            // A PelroVanException thrown inside is rethrown as the same instance, not wrapped a
            // second time.
            var own = new PelroVanException("own");
            Assert.Same(own, Assert.Throws<PelroVanException>(() =>
                ExceptionContextInvocation.InvokeVoidDelegate(() => { throw own; })));

            // The last argument replaces the default first line of PelroVanMessage.
            var wrapped = Assert.Throws<PelroVanException>(() =>
                ExceptionContextInvocation.InvokeVoidDelegate(() => { throw new ArgumentException("x"); }, "N", "C", "M", "Saving failed"));
            Assert.StartsWith("Saving failed" + Environment.NewLine, wrapped.PelroVanMessage);

            Assert.Throws<ArgumentNullException>(() => ExceptionContextInvocation.InvokeVoidDelegate(null));
        }

        [Fact]
        public void WrappedExceptionSurvivesSerialization()
        {
            // Arguments are namespace, class, method, details, message and inner exception. The
            // clone must carry the details as PelroVanMessage along with Namespace and MethodName.
            var pex = new PelroVanException("Ns", "C", "M", "details", "msg", null);
            var copy = ObjectCloner.DeepClone(pex);
            Assert.Equal("details", copy.PelroVanMessage);
            Assert.Equal("Ns", copy.Namespace);
            Assert.Equal("M", copy.MethodName);
        }

        // Argument guards as a method uses them.
        [Fact]
        public void GuardsThrowTheirExceptions()
        {
            // A blank string passes, because only null and empty fail. Empty gives
            // ArgumentException carrying the parameter name, and null gives ArgumentNullException.
            // ThrowIfNull throws exactly System.Exception, since Assert.Throws matches the exact
            // type. ArgumentNotNull appends the extra text after "can not be null.".
            Safe.ArgumentNotNullOrEmptyString(" ", "name");
            var empty = Assert.Throws<ArgumentException>(() => Safe.ArgumentNotNullOrEmptyString("", "name"));
            Assert.Equal("name", empty.ParamName);
            Assert.Throws<ArgumentNullException>(() => Safe.ArgumentNotNullOrEmptyString(null, "name"));
            Assert.Throws<Exception>(() => Safe.ThrowIfNull(null, "missing"));
            Assert.Contains("can not be null. Needed", Assert.Throws<ArgumentNullException>(() => Safe.ArgumentNotNull(null, "a", "Needed")).Message);
        }

        [Fact]
        public void GuardsOnDefaultsAndTypes()
        {
            // The int default 0 fails with ArgumentException, while a null reference value fails
            // with ArgumentNullException instead.
            Assert.Throws<ArgumentException>(() => Safe.NotDefaultValue<int>(0, "count"));
            Safe.NotDefaultValue<int>(5, "count");
            Assert.Throws<ArgumentNullException>(() => Safe.NotDefaultValue<string>(null, "name"));

            // An ArgumentException passes when SystemException is the required type.
            Safe.ArgumentNotNullAndOfType(new ArgumentException(), typeof(SystemException));
            Assert.Throws<InvalidCastException>(() => Safe.ArgumentNotNullAndOfType(new ArgumentNullException(), typeof(SystemException)));
        }
    }
}
