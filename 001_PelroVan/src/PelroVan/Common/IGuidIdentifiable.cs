/*
 * An object identified by a Guid; GuidIdentifiableCollection finds its items by it.
 */
using System;

namespace Pelrovan.Common
{
    public interface IGuidIdentifiable
    {
        Guid Guid { get; }
    }
}
