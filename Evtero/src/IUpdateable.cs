/*
 * Something updated with a GameTime, with an active flag, an update order and change events for
 * each.
 */
using System;

namespace Evtero
{
    public interface IUpdateable
    {
        bool Active { get; }

        int UpdateOrder { get; }

        event Action<IUpdateable> UpdateOrderChanged;

        event Action<IUpdateable> ActiveChanged;

        void Update(GameTime time);
    }
}
