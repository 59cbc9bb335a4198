/*
 * Configures a four-row slot whose footer and BetManager are both built with 10, with a
 * game-specific substitute wild, an advanced icon model and a regular five-of-a-kind spin; slot
 * type and the other parameters stay at their defaults.
 */
using System.Collections.Generic;
using Plugin.Common.Slot.Components;
using Plugin.Common.Slot.EnvironmentComponents;
using Plugin.Common.Slot.Footer;
using Plugin.Common.Slot.Slot.Slot53;
using Plugin.VideoSlot;
using ReelsEngine;
using ReelsEngine.BaseGame;
using Slots.Common;
using Slots.Common.Plugin.Model;

namespace Plugin.Common.Slot.Factory.Components
{
    public class Slot53Builder : CommonComponentsBuilder
    {
        #region Overrides of CommonComponentsBuilder

        protected override FooterComponent BuildFooterComponent()
        {
            // The same 10 is passed to the BetManager below.
            return new FooterComponent(10){IsMaxBetMode = true};
        }

        public override IGraphicsSlotParams GetSlotParameters()
        {
            return new DefaultGraphicsSlotParams()
            {
                SlotRows = 4
            };
        }

        protected override void BuildWildActivatorComponent()
        {
            // No base call, so this is the only component this hook adds.
            _components.Add(new Slot53SubstituteWildComponent());
        }

        #endregion

        protected override IEnumerable<FiveOAKFeatureComponent> BuildFiveOfAKindSpinComponents()
        {
            yield return new FiveOAKRegularSpinComponent();
        }

        public override GameFeatureManager BuildFeatureManager(int gameSubTypeId, StartGameResponse startGame, GameSession gameSession)
        {
            return new BetManager(gameSubTypeId, startGame, gameSession, EventAggregator, 10);
        }

        public override void BuildIconModelComponent()
        {
            _components.Add(new AdvancedIconModelComponent());
        }
    }
}
