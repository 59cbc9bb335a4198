/*
 * Configures a slot built on CommonGameStateMachineBuilder rather than CommonComponentsBuilder,
 * with default slot parameters. It swaps in its own footer, icon model, icon enumerator and action
 * plan builder, adds reference anticipators and an alternative free-spin background sound, and
 * adds no wild activator.
 */
using Evtero.Actions;
using Plugin.Common.Slot.Components;
using Plugin.Common.Slot.EnvironmentComponents;
using Plugin.Common.Slot.Footer;
using Plugin.Common.Slot.ReferenceAnticipators;
using Plugin.Common.Slot.Slot;
using Plugin.Common.Slot.Slot.Slot4;
using ReelsEngine;
using ReelsEngine.BaseGame;
using ReelsEngine.BaseGame.ReelNetAPI;
using Slots.Common;
using Slots.Common.Plugin.Model;

namespace Plugin.Common.Slot.Factory.Components
{
    internal class Slot4Builder : CommonGameStateMachineBuilder
    {
        private AlternativeFreeSpinsBgSoundComponent _altFreeSpinsBgSoundComponent;

        public override IGraphicsSlotParams GetSlotParameters()
        {
            // All parameters stay at the DefaultGraphicsSlotParams defaults.
            return new DefaultGraphicsSlotParams();
        }

        protected override FooterComponent BuildFooterComponent()
        {
            return new CleopatraFooterComponent(1) { IsMaxBetMode = true };
        }

        public override void BuildIconModelComponent()
        {
            _components.Add(new RightIconModelComponent());
        }

        protected override void BuildIconEnumeratorComponent()
        {
            _components.Add(new GameConfigIconEnumeratorComponent(new ShiftIconsConfigReelsPreparer()));
        }

        protected override void BuildActionPlanBuilderComponent()
        {
            _components.Add(new CleopatraActionPlanBuilderComponent());
        }

        /// <summary>
        /// An empty override keeps the base hook from running, so whatever it would add is skipped.
        /// </summary>
        protected override void BuildWildActivatorComponent()
        {
            // nothing to do here
        }

        protected override void BuildAnticipatorsActivatorComponent()
        {
            _components.Add(new ReferenceAnticipatorsActivatorComponent());
        }

        protected override void BuildAdditionalComponents()
        {
            // Base components go first; the sound component is then appended and also kept in
            // _altFreeSpinsBgSoundComponent.
            base.BuildAdditionalComponents();
            _altFreeSpinsBgSoundComponent = new AlternativeFreeSpinsBgSoundComponent("sound", "stop_sound", "reels_free_spin");
            _components.Add(_altFreeSpinsBgSoundComponent);
        }
    }
}
