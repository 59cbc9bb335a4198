/*
 * Sets up a three-row expanding-wild slot and its network layer. Game68NetAPIProviderFactory
 * registers converters for spin, start-game and scatter responses, with spins going through
 * Game68SpinResponseProvider. That provider post-processes losing spins by replacing wild ids 14
 * and 16 on the view reels with ids from 3 to 11. The builder returns this factory and adds a
 * scatter pay component for 15. Its experience hook adds progressive, hide-under-expanded, Santa
 * animation and substitute wild components, in that order.
 */
using System.Collections.Generic;
using Evtero;
using Newtonsoft.Json;
using Plugin.Common.Slot.EnvironmentComponents;
using Plugin.Common.Slot.ReelNetAPI;
using Plugin.Common.Slot.Slot;
using Plugin.Common.Slot.Slot.Slot68;
using Plugin.VideoSlot;
using ReelsEngine;
using ReelsEngine.BaseGame;
using ReelsEngine.BaseGame.ReelNetAPI;
using Slots.Common;
using Slots.Common.Plugin.Model;

namespace Plugin.Common.Slot.Factory.Components
{
    class Game68NetAPIProviderFactory : global::ReelsEngine.BaseGame.ReelNetAPI.ProviderFactory
    {
        public Game68NetAPIProviderFactory()
        {
            // Each Register pairs a source type and a target type with a provider. Only the spin
            // provider is Slot68-specific.
            Register<SpinGameResponse, SpinResponse>(new Game68SpinResponseProvider());
            Register<Slots.Common.Plugin.Model.StartGameResponse, ReelsEngine.BaseGame.ReelNetAPI.StartGameResponse>
                (new StartGameResponseProvider());
            Register<ScatterMiniGameMessage, ScatterResponse>(new ScatterGameResponseProvider());
        }
    }

    class Game68SpinResponseProvider : SpinResponseProvider
    {
        public override SpinResponse ConvertObject(SpinGameResponse obj)
        {
            // The base conversion runs first, and the changes below are made in place on its
            // result.
            var result = base.ConvertObject(obj);
            // Only spins with no win lines are altered; winning results are returned exactly as
            // converted.
            if (result.WinLines.Count == 0)
            {
                var rnd = new System.Random();

                // Wild ids are handled in this order: every 14 first, then every 16.
                var wilds = new List<int>{14, 16};
                var noWilds = new List<int>{3, 4, 5, 6, 7, 8, 9, 10, 11};

                foreach (var wildId in wilds)
                {
                    for (int i = 0; i < result.ViewReels.Count; i++)
                    {
                        for (int j = 0; j < result.ViewReels[i].Count; j++)
                        {
                            // Reels are scanned left to right, so reel i-1 has already been
                            // processed for the current wild id when reel i reads it.
                            if (result.ViewReels[i][j] == wildId)
                            {
                                // A wild on the first reel ends processing at once and returns,
                                // leaving any wilds not yet reached unchanged.
                                if (i == 0) return result;
                                
                                // The candidates are ids 3 to 11 minus whatever is on the reel to
                                // the left. For example, a left reel holding {3, 5, 9} leaves {4,
                                // 6, 7, 8, 10, 11}, and one of these is picked at random.
                                var free = System.Linq.Enumerable.ToArray(
                                    System.Linq.Enumerable.Except(noWilds, result.ViewReels[i - 1]));
                                result.ViewReels[i][j] = free[rnd.Next(free.Length)];
                            }
                        }
                    }
                }
            }

            return result;
        }

    }

    public class Slot68Builder : CommonComponentsBuilder
    {
        public override IGraphicsSlotParams GetSlotParameters()
        {
            return new DefaultGraphicsSlotParams 
            {
                SlotRows = 3,
                SlotType = SlotType.ExpandingWild,
                WildEnumerator = new FullReelWildEnumerator(3),
                WildIcons = new List<IconDescr>
                {
                    new IconDescr(2, 1), new IconDescr(14, 1)
                }
            };
        }

        protected override void BuildActionPlanBuilderComponent()
        {
            // Slot68ActionPlanBuilder is taken from ReelsEngine.BaseGame through the global
            // qualifier.
            _components.Add(new BaseActionPlanBuilderComponent<global::ReelsEngine.BaseGame.Slot68ActionPlanBuilder>());
        }

        public override global::ReelsEngine.BaseGame.ReelNetAPI.ProviderFactory BuildResponseProviderFactory()
        {
            // Returned instead of the default factory so that losing spins pass through
            // Game68SpinResponseProvider.
            return new Game68NetAPIProviderFactory();
        }

        protected override void BuildScatterGameComponent()
        {
            // Passes false and 15 positionally, together with FooterComponent.
            _components.Add(new Slot68ScatterPayComponent(new ScatterType(false, 15), FooterComponent));
        }

        protected override void BuildStartSlotAnimationComponent()
        {
            _components.Add(new Slot68StartSlotAnimationComponent("anim", false));
        }

        protected override void BuildIPadComponent(SlotsGame game)
        {
            _components.Add(new IPadComponent(new Vector2D(-50, 12), new Vector2D(1.08f, 1.08f)));
        }

        /// <summary>
        /// Left empty. The hide-wilds component is added in the experience hook instead.
        /// </summary>
        protected override void BuildWildActivatorComponent()
        {

        }

        public override GameFeatureManager BuildFeatureManager(
            int gameSubTypeId, 
            Slots.Common.Plugin.Model.StartGameResponse startGame, 
            GameSession gameSession)
        {
            return new BetManager(gameSubTypeId, startGame, gameSession, EventAggregator, 10);
        }

        protected override void BuildExperienceAndEvenSendersComponents()
        {
            // Read once here, because GetSlotParameters builds a new object on each call.
            var slotParams = GetSlotParameters();
            // Passes a naming convention, an item object path, 12 and 3.
            _components.Add(new Slot68ProgressiveComponent(new Slot68ProgressiveNameConvention(), "slot/item.object", 12, 3));
            // Given only the columns and wild icons, without the expanded-wild list that
            // Slot63Builder passes.
            var hideWilds = new HideUnderExpandedActivatorComponent(
                slotParams.SlotColumns,
                slotParams.WildIcons);
            // Passes 1 and the ids 1, 2 and 3 before the component is registered.
            hideWilds.SetWildsOnReels(1, new List<int>{1,2,3});
            _components.Add(hideWilds);
            _components.Add(new Slot68SantaAnimComponent());
            _components.Add(new Slot68SubstituteWildComponent());
        }
    }
}
