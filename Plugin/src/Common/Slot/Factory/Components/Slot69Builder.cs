/*
 * Configures one slot game by overriding the hooks of CommonGameStateMachineBuilder, each of which
 * either adds game-specific components to the shared _components list or returns a value the base
 * builder consumes. The wild activator hook is left empty, while the footer, action plan, reel
 * engine, icon model, anticipator, centring and extra feature hooks supply King-of-Gold or Sm
 * variants.
 */
using System.Collections.Generic;
using Plugin.Common.Slot.Components;
using Plugin.Common.Slot.EnvironmentComponents;
using Plugin.Common.Slot.Factory;
using Plugin.Common.Slot.FreeSpinSoundComponents;
using Plugin.Common.Slot.Slot;
using Plugin.Common.Slot.Slot.Slot69;
using Plugin.Common.Slot.Renvatra.Anticipators;
using Plugin.Common.Slot.Footer;
using Plugin.Common.Slot.CentringSlotComponent;

namespace Plugin.Common.Slot.Factory.Components
{
    class Slot69Builder : CommonGameStateMachineBuilder
    {
        /// <summary>
        /// Empty override, so no wild activator is added through this hook and the base version is
        /// never run.
        /// </summary>
        protected override void BuildWildActivatorComponent() { }

        protected override FooterComponent BuildFooterComponent()
        {
            return new FooterKingOfGoldComponent { IsMaxBetMode = true };
        }

        protected override void BuildActionPlanBuilderComponent()
        {
            _components.Add(new KingOfGoldActionPlanBuilderComponent());
        }

        protected override void BuildReelEngineComponent()
        {
            _components.Add(new KingGoldReelEngineComponent());
        }

        public override void BuildIconModelComponent()
        {
            _components.Add(new KingGoldIconModelComponent());
        }

        protected override IEnumerable<FiveOAKFeatureComponent> BuildFiveOfAKindSpinComponents()
        {
            // Because this is an iterator, a new FiveOAKRegularSpinComponent is created on each
            // enumeration, not once per builder.
            yield return new FiveOAKRegularSpinComponent();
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
            // The wild feature is added before the free-spin sound component, so it comes first in
            // _components.
            _components.Add(new KingGoldWildFeatureComponent());
            _components.Add(new FreeSpinSoundStataMachineComponent());
        }
    }
}
