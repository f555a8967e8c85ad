/*
 * Abstract log branch that adopts the items logged through it. Each item is re-parented to this
 * branch's Id and given the branch's LogContextAction if it has none. The branch's own action then
 * runs on the item, and the same item is returned.
 */
using System;
using System.Runtime.Serialization;

namespace Pelrovan.Common.Logging
{
	[Serializable]
	[DataContract]
	public abstract class VirtualLogBranch : LogBranchBase
	{
		protected override void ItemBuildUp(LogObjectBase item)
		{
			base.ItemBuildUp(item);
		}

		public virtual T Log<T>(T logItem) where T : LogObjectBase 
		{
			return AddToLog<T>(logItem);
		}

		protected T AddToLog<T>(T logItem) where T : LogObjectBase 
		{
			if (logItem.ParentId != this.Id)
				logItem.ParentId = this.Id;

			if (logItem.LogContextAction == null)
				logItem.LogContextAction = LogContextAction;

			if (LogContextAction != null)
				LogContextAction(logItem);

			return logItem;
		}

	}
}
