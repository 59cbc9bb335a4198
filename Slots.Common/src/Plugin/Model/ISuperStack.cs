/*
 * A read-only view of a super stack, giving its positions and lead icon id;
 * SuperStackWithMultiplier implements it.
 */
using System.Collections.Generic;

namespace Slots.Common.Plugin.Model
{
    public interface ISuperStack
    {
        List<int> positions { get; }
        int leadIconId { get; }
    }
}
