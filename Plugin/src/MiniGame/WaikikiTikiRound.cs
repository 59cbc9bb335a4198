/*
 * Runs a pick round in which each picked item is matched to the prize whose Value equals the
 * response amount. Prizes come from the response values, or from the RESTORE_ICONS additional
 * values when the game is restored. For each pick, FillUpPrizes attaches the item to its prize.
 * LaunchSelectedAnimation then sets item states and runs the "Selection" executor state, or
 * "SelectionFinished" for the last pick, which adds actions that restyle the remaining items and
 * switch the music. CreateRestoreQueue rebuilds one response per stored pick, each carrying the
 * picks made so far for the same amount.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using ValvoRix.Infrastructure.Helpers;
using ValvoRix.Infrastructure.Sound;
using Evtero;
using Evtero.Actions;
using Evtero.Content;
using Evtero.Scene;

using Slots.Common;
using Slots.Common.Plugin.Model;
using Plugin.Common.Minigame.SmartMiniGameV2;

namespace Plugin.MiniGame
{
    public class WaikikiTikiRound : RoundWithPrizes
    {
        /// <summary>
        /// Each non-null entry is removed from the round scene with Delete mode once the finish
        /// popup has been added.
        /// </summary>
        private readonly List<SceneObject> _characters = new List<SceneObject>();

        public WaikikiTikiRound(SlotsGame game, string path, XmlNode config, int roundId = 1)
            : base(game, path, config, roundId)
        {
        }

        public override void Create(IContentManager contentManager, BonusLevelResponse response,
                                    ISoundManager soundManager, StartParams startParams)
        {
            base.Create(contentManager, response, soundManager, startParams);
            // On restore, the prize list comes from the RESTORE_ICONS additional values rather
            // than from response.values.
            SetPrizes(startParams.IsRestored ? response.GetAdditionalValueList<int>("RESTORE_ICONS") : response.values);
        }

        protected override void ShowIntroScene(StartParams startParams, BonusLevelResponse response)
        {

        }

        private IEnumerable<object> GetExecutorParameters(BonusLevelResponse response)
        {
            // First throws if no prize has a Value equal to the amount. The three values are
            // yielded in this order and lead the executor parameter array.
            Prize prize = Prizes.First(x => x.Value == (long)response.amount);
            yield return prize.Index;
            yield return prize.Level;
            yield return prize.Selection;
        }

        protected override void LaunchSelectedAnimation(int selection, BonusLevelResponse response, bool isMinigameFinished = false)
        {
            Prize character = Prizes.First(x => x.Value == (long)response.amount);
            // Each prize adds one state name after index, level and selection. For example, three
            // prizes at levels 3, 1 and 2 give [index, level, selection, "win3", "default",
            // "default"].
            object[] parameters = GetExecutorParameters(response).Concat(Prizes.Select(x => x.Level == 3 ? "win3" : "default")).ToArray();
            Prizes.ForEach(prize =>
                                {
                                    // Only prizes at level 3 or higher switch their items to the
                                    // stat and glow states.
                                    if (prize.Level < 3) return;
                                    prize.SetItemsState(string.Format("character{0}_stat", prize.Index));
                                    prize.SetItemsState(string.Format("character{0}_glow", prize.Index));
                                });

            // For a character with index 2, level 3 or higher gives the state "character2,
            // character2_glow"; a lower level gives "character2".
            m_items[selection].SetState(character.Level >= 3 ? string.Format("character{0}, character{0}_glow", character.Index) : string.Format("character{0}", character.Index));

            if (!isMinigameFinished)
            {
                m_executorStates.Execute(Scene, "Selection", parameters);
            }
            else
            {
                var finishItemParams = new Dictionary<string, AbstractAction>
                                               {
                                                   { 
                                                       "LastSelectAction", 
                                                       RoundWithPrizes.CreateExecutorAction(() =>
                                                                                                {
                                                                                                    // icons[i] belongs to m_items[i], so icons must not
                                                                                                    // be longer than m_items.
                                                                                                    for (int i = 0; i < response.icons.Count; i++)
                                                                                                    {
                                                                                                        int icon = response.icons[i];
                                                                                                        Prize prize = Prizes.First(x => x.Value == icon);
                                                                                                        RoundItem item = m_items[i];
                                                                                                        // Items of the picked character keep their state.
                                                                                                        // Items of other prizes get the "_stat" state if
                                                                                                        // that prize already holds the item, and "_dim"
                                                                                                        // otherwise.
                                                                                                        if (prize.Index != character.Index)
                                                                                                        {
                                                                                                            item.SetState(prize.ContainsItem(item) ? string.Format("character{0}_stat", prize.Index) : string.Format("character{0}_dim", prize.Index));
                                                                                                        }
                                                                                                    }
                                                                                                })
                                                   },
                                                   {
                                                       "PlayFinishSound",
                                                       RoundWithPrizes.CreateExecutorAction(() =>
                                                                                                {
                                                                                                    SoundManager.Stop("bg_music");
                                                                                                    SoundManager.Play("end_win", false);
                                                                                                })
                                                   }
                                               };
                m_executorStates.Execute(Scene, "SelectionFinished", parameters, finishItemParams);
            }
            // Played on every pick, whether or not the minigame has finished.
            SoundManager.Play("item_win", false);
        }

        protected override void FillUpPrizes(int selection, BonusLevelResponse response)
        {
            // For example, an amount of 50 attaches the selected item, with its index, to the
            // prize whose Value is 50.
            Prizes.First(x => x.Value == (long)response.amount).AddItem(m_items[selection], selection);
        }
        protected override Queue<BonusLevelResponse> CreateRestoreQueue(BonusLevelResponse bonusMessage)
        {
            // values must have at least as many entries as icons, or values[i] goes out of range.
            var queue = new Queue<BonusLevelResponse>(bonusMessage.icons.Count);
            List<int> values = bonusMessage.values;
            List<int> icons = bonusMessage.icons;

            for (int i = 0; i < icons.Count; i++)
            {
                // Picks are grouped by amount: the newest queued response with the same amount
                // supplies the earlier icons. For values [5, 7, 5] and icons [0, 3, 4], the
                // responses carry icons [0], [3] and [0, 4].
                var cur = queue.LastOrDefault(x => Convert.ToInt64(x.amount) == Convert.ToInt64(values[i]));
                var response = new BonusLevelResponse
                    {
                        icons = cur != null ? new List<int>(cur.icons) : new List<int>(1),
                        amount = values[i],
                        userSelection = icons[i]
                    };
                response.icons.Add(icons[i]);
                queue.Enqueue(response);
            }

            return queue;
        }
        
        protected override void AfterAddFinishPopup(object sender, SceneObject scene)
        {
            // Null entries are skipped, and each remaining object is deleted as it is removed.
            foreach (var c in _characters.Where(c => c != null))
              Scene.RemoveChild(c, ComponentRemoveMode.Delete);
        }
    }
}
