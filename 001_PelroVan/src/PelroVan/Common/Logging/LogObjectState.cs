/*
 * Change-tracking state of a log object; Unchanged is the zero default for a new value.
 */
namespace Pelrovan.Common.Logging
{
    public enum LogObjectState
    {
        /// <summary>
        /// Implies the entity has not changed.
        /// </summary>
        Unchanged,

        /// <summary>
        /// Implies the entity has been modified.
        /// </summary>
        Modified

    }
}
