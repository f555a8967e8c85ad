/*
 * ILogWriter implementation whose Write ignores every entry, discarding all output.
 */
namespace Pelrovan.Common.Logging
{
    public sealed class DummyLogWriter : ILogWriter
    {
        public void Write(LogObjectBase logEntity)
        {
        }
    }
}
