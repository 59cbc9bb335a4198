/*
 * Component builder for slot 99, a free-fall game built on the common state-machine builder. Its
 * overrides add free-fall footer, icon model, game logic, auto-spin listener, reel engine and
 * action plan components. They also add a bet manager fixed at maximum static lines and a reduced
 * set of experience, popup and event-sender components. ChangeIcons is a static helper that shifts
 * selected icon ids in place.
 */
using System.Collections.Generic;
using System.Linq;
using Evtero;
using Plugin.Common.Slot.Components;
using Plugin.Common.Slot.Factory;
using Plugin.Common.Slot.Footer;
using Plugin.Common.Slot.Scatter;
using Plugin.Common.Slot.Slot;
using Plugin.Common.Slot.Slot.Slot57;
using Plugin.Common.Slot.Slot.Slot84;
using Plugin.Common.Slot.Slot.Slot99;
using Plugin.Common.Slot.SlotEventSenders;
using Plugin.VideoSlot;

namespace Plugin.Common.Slot.Factory.Components
{
    internal class Slot99Builder : CommonGameStateMachineBuilder
    {
        private const int MAX_RANDOM_VOICES_INDEX = 7;

        private const int CORRECT_ICONS_ID_VALUE = 20;

        /// <summary>
        /// Icon ids that ChangeIcons offsets; none of them plus 20 is in the list, so repeated
        /// calls change nothing further.
        /// </summary>
        private static readonly List<int> _iconsToChange = new List<int> { 3, 4, 5, 13, 14, 15 };


        /// <summary>
        /// Edits the nested lists in place, adding CORRECT_ICONS_ID_VALUE to each matching id; a
        /// reel [3, 7, 14] becomes [23, 7, 34].
        /// </summary>
        public static void ChangeIcons(List<List<int>> viewReels)
        {
            for (var reelIndex = 0; reelIndex < viewReels.Count; reelIndex++)
            {
                for (var itemIndex = 0; itemIndex < viewReels[reelIndex].Count; itemIndex++)
                {
                    if (_iconsToChange.Contains(viewReels[reelIndex][itemIndex]))
                    {
                        viewReels[reelIndex][itemIndex] += CORRECT_ICONS_ID_VALUE;
                    }
                }
            }
        }

        protected override void BuildStartSlotAnimationComponent()
        {
            _components.Add(new StartSlotAnimationComponent("anim", false));
        }

        protected override FooterComponent BuildFooterComponent()
        {
            // The free-fall footer starts in max-bet mode.
            return new FreeFallFooterComponent { IsMaxBetMode = true };
        }


        public override void BuildIconModelComponent()
        {
            _components.Add(new FreeFallIconModelComponent());
        }

        protected override void BuildGameLogicComponent()
        {
            _components.Add(new Slot99FreeFallGameStateMachineComponent());
        }

        protected override void BuildGameLogicComponentListener()
        {
            // Passes FooterComponent to the listener; if it has not been set when this runs, the
            // listener gets null.
            _components.Add(new FreeFallAutoSpinGameLogicComponentListener(FooterComponent));
        }

        public override GameFeatureManager BuildFeatureManager(int gameSubTypeId, Slots.Common.Plugin.Model.StartGameResponse startGame, Slots.Common.GameSession gameSession)
        {
            // Constructed with 1 as its last argument, then switched to its maximum line count and
            // to static-lines mode.
            var defaultManager = new BetManager(gameSubTypeId, startGame, gameSession, EventAggregator, 1);
            defaultManager.SetLinesCount(defaultManager.MaxLinesCount);
            defaultManager.SetStaticLinesMode(true);
            return defaultManager;
        }

        protected override void BuildReelEngineComponent()
        {
            _components.Add(new Slot84FreeFallReelEngineComponent());
        }

        protected override void BuildActionPlanBuilderComponent()
        {
            _components.Add(new Slot84FreeFallActionPlanBuilderComponent(MAX_RANDOM_VOICES_INDEX, false));
        }

        protected override void BuildExperienceAndEvenSendersComponents()
        {
            _components.Add(new RespinRecoveryPopupComponent());
            _components.Add(new StartGameRequestorComponent());
            _components.Add(new ExperienceComponent());
            _components.Add(new GiftFreeSpinsPopupComponent());
            // Called last, so the two senders follow these four components in _components.
            BuildEventSenders();
        }

        protected override void BuildEventSenders()
        {
            _components.Add(new FreeFallFooterEventSender());
            _components.Add(new PopupEventSenderComponent());
        }

        protected override void BuildWildActivatorComponent()
        {
        }

        protected override void BuildIconEnumeratorComponent()
        {
            _components.Add(new Slot99GameConfigIconEnumeratorComponent());
        }

        protected override IEnumerable<FiveOAKFeatureComponent> BuildFiveOfAKindSpinComponents()
        {
            yield return new FiveOAKRegularSpinComponent();
        }

        protected override void BuildIPadComponent(Slots.Common.SlotsGame game)
        {
            _components.Add(new IPadComponent(new Vector2D(-58, 0), new Vector2D(1.1f, 1.1f)));
        }
    }
}
