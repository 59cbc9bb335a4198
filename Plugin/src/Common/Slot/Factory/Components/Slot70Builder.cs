/*
 * Configures a four-row multiplier slot by overriding builder hooks. GetSlotParameters returns the
 * reel layout and the wild icons, and BuildFeatureManager returns a MultiplierManager wired to the
 * builder's EventAggregator. The remaining overrides push a multiplier state machine, the Tiger
 * action plan builder, a start-slot popup, anticipators, centring, an iPad offset and a free-spin
 * sound component into _components. The wild activator hook is left empty.
 */
using System.Collections.Generic;
using Evtero;
using Plugin.Common.Slot.Components;
using Plugin.Common.Slot.EnvironmentComponents;
using Plugin.Common.Slot.Factory;
using Plugin.Common.Slot.FreeSpinSoundComponents;
using Plugin.Common.Slot.Slot;
using Plugin.Common.Slot.Slot.Slot70;
using Plugin.Common.Slot.Renvatra.Anticipators;
using Plugin.VideoSlot;
using ReelsEngine;
using Slots.Common;
using Slots.Common.Plugin.Model;
using Plugin.Common.Slot.CentringSlotComponent;
using Plugin.Common.Slot.Footer;

namespace Plugin.Common.Slot.Factory.Components
{
    class Slot70Builder: CommonGameStateMachineBuilder
    {
        public override IGraphicsSlotParams GetSlotParameters()
        {
            // A new TigerSlotParams is built on every call, so callers never share or mutate one
            // instance.
            return new TigerSlotParams
            {
                SlotRows = 4,
                WildIcons = new List<IconDescr>
                            {
                                new IconDescr(2, 1),
                                new IconDescr(14, 1),
                                new IconDescr(15, 1)
                            }
            };
        }

        protected override void BuildGameLogicComponent()
        {
            // Replaces the base game logic hook with a multiplier state machine, matching the
            // MultiplierManager returned by BuildFeatureManager.
            _components.Add(new MultiplierStateMachineComponent());
        }

        protected override void BuildActionPlanBuilderComponent()
        {
            _components.Add(new TigerActionPlanBuilderComponent());
        }

        public override GameFeatureManager BuildFeatureManager(int gameSubTypeId, StartGameResponse startGame, GameSession gameSession)
        {
            // The manager gets the builder's EventAggregator, which lets it exchange events with
            // the components added to _components.
            return new MultiplierManager(gameSubTypeId, startGame, gameSession, EventAggregator);
        }
        /// <summary>
        /// Empty override: no wild activator component is added for this game.
        /// </summary>
        protected override void BuildWildActivatorComponent() { }

        protected override void BuildStartSlotAnimationComponent()
        {
            // The first argument is the popup's animation name and the second the scene object
            // path it loads.
            _components.Add(new StartSlotPopupComponent("default", "slot/popups/start-slot/scene.object"));
        }
        protected override IEnumerable<FiveOAKFeatureComponent> BuildFiveOfAKindSpinComponents()
        {
            // Iterator: a new multiplier five-of-a-kind component is created on each enumeration.
            yield return new FiveOAKMultiplierSpinComponent();
        }

        protected override void BuildIPadComponent(SlotsGame game)
        {
            // The component is always added; only its offset depends on the device, (0, 45) on an
            // iPad and Vector2D.Zero elsewhere, so non-iPad screens get no shift.
            _components.Add(new IPadComponent(game.DeviceScreen.IsIPad ? new Vector2D(0, 45) : Vector2D.Zero));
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
            _components.Add(new FreeSpinSoundComponent());
        }
    }
}
