/*
 * Single-method sink that writes one log object to its target.
 */
namespace Pelrovan.Common.Logging
{    
    public interface ILogWriter 
    {
        void Write(LogObjectBase logEntity);
    }
}
