/*
 * When free spins end, walks every stopped cell of every engine and turns free-spins wild icons
 * back into an ordinary icon by rewriting each entity's drawable index. The component index is
 * resolved in Initialize and reused in the handler, so Initialize has to run before the first
 * StopFreeSpins event. Subscribe and Unsubscribe add and remove the handler on the slot state.
 */
using Evtero.Entities;
using Plugin.Common.Slot.Components;
using Plugin.Common.Slot.MultiEngine;
using ReelsEngine;
using ReelsEngine.BaseGame.ReelNetAPI;
using ReelsEngine.Components;

namespace Plugin.Common.Slot.Slot.Slot107
{
    internal class CheeseBurgerChangeWildsIconsComponent : SlotComponent
    {
        /// <summary>
        /// Drawable value 2 is the free-spins wild and 4 is its replacement; no other drawable
        /// value is changed.
        /// </summary>
        private const int FREE_SPINS_WILD_INDEX = 2;
        private const int ORDINARY_ICON_INDEX = 4;

        private Index _drawableIndex;

        public override void Subscribe()
        {
            MachineEnvironment.SlotState.StopFreeSpins += OnStopFreeSpins;
        }

        public override void Unsubscribe()
        {
            MachineEnvironment.SlotState.StopFreeSpins -= OnStopFreeSpins;
        }

        public override void Initialize()
        {
            _drawableIndex = MachineEnvironment.ReelEngine.EntitiesEngine.GetComponentIndex(ComponentNames.DrawableIndex);
        }

        private void OnStopFreeSpins(SpinResponse spinResponse)
        {
            var multiEnvironment = (MultiEngineMachineEnvironment)MachineEnvironment;

            for (int i = 0; i < multiEnvironment.EnginesCount; i++)
            {
                ReelEngine engine = multiEnvironment.MultiReelEngines.ReelEngines[i];
                for (int y = 0; y < multiEnvironment.MultiSlotParams.Params[i].SlotRows; y++)
                {
                    for (int x = 0; x < multiEnvironment.MultiSlotParams.Params[i].SlotColumns; x++)
                    {
                        // Cells with no stopped entity are skipped. Each engine's own row and
                        // column counts bound the loops, so for the 3x3 anim engine all nine cells
                        // are checked.
                        Entity entity = engine.GetStopedEntity(x, y);
                        if (entity != null && entity.Get<int>(_drawableIndex) == FREE_SPINS_WILD_INDEX)
                        {
                            entity.Set(_drawableIndex, ORDINARY_ICON_INDEX);
                        }
                    }
                }
            }
        }
    }
}
