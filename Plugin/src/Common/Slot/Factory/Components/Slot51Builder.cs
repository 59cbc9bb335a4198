/*
 * Each override either returns an object to its caller or appends one component to the inherited
 * _components list. Hooks that are not overridden keep the base behaviour.
 */
using System.Collections.Generic;
using Evtero;
using Evtero.Actions;
using Plugin.Common.Slot.Footer;
using Plugin.Common.Slot.EnvironmentComponents;
using ReelsEngine;
using ReelsEngine.BaseGame;
using Slots.Common;
using Slots.Common.Plugin.Model;

namespace Plugin.Common.Slot.Factory.Components
{
    /// <summary>
    /// Builds game 51: 3 rows, a multiplier footer and scatter-based action plans.
    /// </summary>
    public class Slot51Builder : CommonComponentsBuilder
    {
        #region Overrides of CommonComponentsBuilder

        protected override FooterComponent BuildFooterComponent()
        {
            return new FooterWithMultiplierComponent { IsMaxBetMode = true };
        }

        /// <summary>
        /// Only SlotRows is set; all other layout properties keep their DefaultGraphicsSlotParams
        /// values.
        /// </summary>
        public override IGraphicsSlotParams GetSlotParameters()
        {
            return new DefaultGraphicsSlotParams {SlotRows = 3};
        }

        protected override void BuildActionPlanBuilderComponent()
        {
            // The plan builder is chosen by generic type argument rather than by passing an
            // instance.
            _components.Add(new BaseActionPlanBuilderComponent<ScatterActionPlanBuilder>());
        }

        /// <summary>
        /// Left empty so no wild activator is added for this game.
        /// </summary>
        protected override void BuildWildActivatorComponent()
        {
            
        }

        protected override void BuildIPadComponent(SlotsGame game)
        {
            // Offsets the layout by 40 on the second axis and passes no scale, unlike games 111
            // and 54.
            _components.Add(new IPadComponent(new Vector2D(0f, 40f)));
        }

        protected override IEnumerable<FiveOAKFeatureComponent> BuildFiveOfAKindSpinComponents()
        {
            // Yields exactly one regular five-of-a-kind component, the same one games 52, 54 and
            // 55 yield.
            yield return new FiveOAKRegularSpinComponent();
        }
        #endregion
    }
}
