/*
 * Declares a contract for optimizing anticipator scene objects, with separate passes for
 * backgrounds and borders.
 */
using Evtero.Scene;
using System.Collections.Generic;

namespace Plugin.Common.Slot.ReferenceAnticipators
{
    public interface IAnticipatorOptimizer
    {
        void OptimizeAnticipatorBackgrounds(IEnumerable<SceneObject> objects);
        void OptimizeAnticipatorBorders(IEnumerable<SceneObject> objects);
    }
}
