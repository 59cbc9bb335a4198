/*
 * Extends FreeFallComponentsBuilder for one game. It swaps in its own multiplier, anticipator and
 * centring components and adds a free-spin sound state machine on top of whatever the base adds.
 */
using Plugin.Common.Slot.Components;
using Plugin.Common.Slot.EnvironmentComponents;
using Plugin.Common.Slot.Factory;
using Plugin.Common.Slot.FreeSpinSoundComponents;
using Plugin.Common.Slot.Slot.Slot71;
using Plugin.Common.Slot.Renvatra.Anticipators;
using Plugin.Common.Slot.CentringSlotComponent;

namespace Plugin.Common.Slot.Factory.Components
{
    public class Slot71Builder : FreeFallComponentsBuilder
    {
        protected override void BuildSimpleMultiplierComponent()
        {
            // Supplies the game's multiplier through the free-fall builder's simple multiplier
            // hook.
            _components.Add(new JosefinaMultiplierComponent());
        }

        protected override void BuildAnticipatorsActivatorComponent()
        {
            _components.Add(new SmAntipatorsActivatorComponent());
        }

        protected override void BuildCentringSlotComponent()
        {
            _components.Add(new SmSlotCentringComponent());
        }

        protected override void BuildAdditionalComponents()
        {
            // The base components are added first, so the free-spin sound component lands after
            // them in _components.
            base.BuildAdditionalComponents();
            _components.Add(new FreeSpinSoundStataMachineComponent());
        }
    }
}
