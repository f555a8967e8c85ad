/*
 * Part of the refusing licence service stand-ins: the refusal text, the fault it travels in, and
 * one console line per refused call.
 */
using System;
using System.ServiceModel;

namespace Stubs.LicenseServices
{
    internal static class Refused
    {
        internal const string Message = "Refused: this is a stand-in licence server; it grants nothing.";

        internal static void Log(string operation, string subject)
        {
            Console.WriteLine("{0:u} refused {1} ({2})", DateTime.Now, operation, subject);
        }

        internal static FaultException Fault(string operation, string subject)
        {
            Log(operation, subject);
            return new FaultException(Message);
        }
    }
}
