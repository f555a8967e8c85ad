/*
 * Base for log nodes that can have children. Each Branch overload creates the child, in one of
 * four ways, and then passes it to ItemBuildUp. There the child gets this node's Id as ParentId
 * and shares its synchronization context and context action. Subclasses extend ItemBuildUp to
 * store the child.
 */
using System;
using System.Runtime.Serialization;

namespace Pelrovan.Common.Logging
{
    [Serializable]
    [DataContract]
    public abstract class LogBranchBase : LogObjectBase
    {
        public virtual T Branch<T>(String message) where T : LogBranchBase, new()
        {
            T branch = new T();

            branch.Message = message;

            // ItemBuildUp runs after the message is set, so an override that stores the child sees
            // it fully initialized.
            ItemBuildUp(branch);

            return branch;
        }

        public virtual T Branch<T>(string messageCode, string message) where T : LogBranchBase, new()
        {
            T branch = new T();

            branch.MessageCode = messageCode;
            branch.Message = message;

            ItemBuildUp(branch);

            return branch;
        }  
        
        public virtual T Branch<T>(Action<T> branchInit) where T : LogBranchBase, new()
        {
            T branch = new T();

            // branchInit must not be null; it may set any property before the child is attached.
            branchInit(branch);

            ItemBuildUp(branch);

            return branch;
        }

        public virtual T Branch<T, U>(Func<U, T> branchInit, U argument) where T : LogBranchBase
        {
            // The factory owns construction, which lets types without a usable parameterless
            // constructor be branched.
            T branch = branchInit(argument);

            ItemBuildUp(branch);

            return branch;
        }

        protected LogBranchBase()
        {
            LogItemType = LogItemTypes.LogItemType_Branch;
        }

        protected virtual void ItemBuildUp(LogObjectBase item)
        {
            item.ParentId = Id;
            
            item.SynchronizationContext = SynchronizationContext;
            item.LogContextAction = LogContextAction;
        }
    }
}
