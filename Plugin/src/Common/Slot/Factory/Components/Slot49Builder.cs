/*
 * Configures a four-row N-ways slot without paylines: a footer without lines, a multiplier feature
 * manager, an N-ways action plan builder, a free-spin wild component, a start animation and a
 * multiplier five-of-a-kind spin. Each hook either appends to _components or returns the object
 * the base builder asks for.
 */
using System.Collections.Generic;
using Evtero;
using Evtero.Actions;
using Plugin.Common.Slot.Components;
using Plugin.Common.Slot.Slot;
using Plugin.Common.Slot.EnvironmentComponents;
using Plugin.Common.Slot.Footer;
using Plugin.VideoSlot;
using ReelsEngine;
using ReelsEngine.BaseGame;
using Slots.Common;
using Slots.Common.Plugin.Model;

namespace Plugin.Common.Slot.Factory.Components
{
    public class Slot49Builder : CommonComponentsBuilder
    {
        #region Overrides of CommonComponentsBuilder

        protected override FooterComponent BuildFooterComponent()
        {
            return new Plugin.Common.Slot.Footer.FooterWithoutLinesComponent { IsMaxBetMode = true };
        }

        public override IGraphicsSlotParams GetSlotParameters()
        {
            return new NWaysGraphicsSlotParams
            {
                SlotType = SlotType.Regular,
                SlotRows = 4
            };
        }

        /// <summary>
        /// Uses a MultiplierManager built from the same start response, session and EventAggregator
        /// the base hook receives.
        /// </summary>
        public override GameFeatureManager BuildFeatureManager(int gameSubTypeId, StartGameResponse startGame, GameSession gameSession)
        {
            return new MultiplierManager(gameSubTypeId, startGame, gameSession, EventAggregator);
        }

        protected override void BuildActionPlanBuilderComponent()
        {
            _components.Add(new NWaysActionPlanBuilderComponent(new List<int> {0}));
        }

        protected override void BuildWildActivatorComponent()
        {
            _components.Add(new FreeSpinWildComponent(2));   
        }

        protected override void BuildIPadComponent(SlotsGame game)
        {
            _components.Add(new IPadComponent(new Vector2D(0f, 50f)));
        }

        protected override void BuildStartSlotAnimationComponent()
        {
            _components.Add(new StartSlotAnimationComponent("anim", true));
        }

        protected override IEnumerable<FiveOAKFeatureComponent> BuildFiveOfAKindSpinComponents()
        {
            // The sequence holds exactly one element, the multiplier variant, where Slot111Builder
            // yields none.
            yield return new FiveOAKMultiplierSpinComponent();
        }
        #endregion
    }
}
