/*
 * Carries one interrupt flag that one party sets and another reads to decide whether to stop its
 * work.
 */
namespace Pelrovan.Common
{
    /// <summary>
    /// Class OperationExecutionSignaler
    /// This class is used to allow one thread (client) to signal another thread (service) 
    /// to stop execution.
    /// This class is often used in scenarios where both threads access the same 
    /// instance during execution but in general, that's not necessary with a bit 
    /// of extra work to share the instance.   				  
    /// </summary>
    public class OperationExecutionSignaler
    {
        private volatile bool m_interruptExecution;

        /// <summary>
        /// This class never resets the flag, so once it is set to true it stays true until someone
        /// assigns false. A new instance starts at false.
        /// </summary>
        public bool InterruptExecution
        {
            get { return m_interruptExecution; }
            set { m_interruptExecution = value; }
        }

        public OperationExecutionSignaler()
        {
        }
    }
}
