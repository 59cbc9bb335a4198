/*
 * Runs a single-pick round: the first tap locks every item and forwards its index.
 * StartSelectedAnimation then reveals all values, and OnFinishAnimationCompleted runs once the
 * chosen item enters its result state. Create either builds the scene through the base class or,
 * when IsSceneInitialized is set, creates items inside the existing Container from the configured
 * name patterns.
 */
using System.Linq;
using Evtero.Actions;
using Evtero.Scene;
using Evtero.States;
using Slots.Common;
using Slots.Common.Plugin.Model;
using Evtero;

using ValvoRix.Infrastructure.Sound;
using Evtero.Content;
using Plugin.MiniGame;
namespace Plugin.Common.Minigame.SmartMiniGameV2
{
    public class RoundWithOneChoice : Round
    {
        public int SelecedIndex { get; private set; }
        public int SelecedValue { get; private set; }

        public SceneObject Container;

        public bool IsSceneInitialized { get; set; }

        public RoundWithOneChoice(SlotsGame game, string path, XmlNode config)
            : base(game, path, config)
        {
        }

        public override void Create(IContentManager contentManager, BonusLevelResponse response, ISoundManager soundManager, StartParams startParams)
        {
            if (!IsSceneInitialized)
            {
                base.Create(contentManager, response, soundManager, startParams);

                foreach (RoundItem roundItem in m_items)
                {
                    roundItem.ItemSelected += RoundItemSelected;
                }
            }
            else
            {
                // This path skips base.Create, so Container must already be set, and SoundManager
                // is assigned explicitly here.
                for (int i = 0; i < m_configReader.ItemsCount; i++)
                {
                    var roundItem = new RoundItem(Container, string.Format(m_configReader.PrizeTextPattern, i), string.Format(m_configReader.ItemPattern, i));
                    roundItem.SetState("up");
                    roundItem.IsTouchable = true;
                    roundItem.ItemSelected += RoundItemSelected;
                    m_items.Add(roundItem);
                }
                SoundManager = soundManager;
            }
        }
        
        private void RoundItemSelected(object sender, TouchEventArgs touchEventArgs)
        {
            RoundItem item = sender as RoundItem;

            // All items are locked at once, so only one choice is taken.
            foreach (RoundItem roundItem in m_items)
            {
                roundItem.IsTouchable = false;
            }

            OnRoundItemSelected(m_items.IndexOf(item));
        }

        public override void Restore(BonusLevelResponse mBonusStartGameMessage)
        {
            
        }

        public override void StartSelectedAnimation(int selection, BonusLevelResponse response, bool isMinigameFinished = false)
        {
            SelecedIndex = selection;

            for (int i = 0; i < m_items.Count; i++)
            {
                // Only positive values count as wins and have their number shown; for zero or a
                // negative value the text is left unchanged.
                bool isWin = response.icons[i] > 0;
                if (isWin)
                {
                    m_items[i].Text = response.icons[i].ToString();
                }
                if (i == selection)
                {
                    SelecedValue = response.icons[i];
                    m_items[i].OnStateEntered += SelectAnimationComplete;
                    // The chosen item takes the last WinStates entry on a win and the first
                    // otherwise. Unchosen items use LoseStates the same way, so each list needs at
                    // least one entry.
                    RoundItemState res = isWin ? m_configReader.WinStates.Last() : m_configReader.WinStates.First();
                    m_items[i].SetState(res.StateKey);
                    if (!string.IsNullOrEmpty(res.Sound))
                    {
                        SoundManager.Play(res.Sound);
                    }
                }
                else
                {
                    RoundItemState res = isWin ? m_configReader.LoseStates.Last() : m_configReader.LoseStates.First();
                    m_items[i].SetState(res.StateKey);
                    if (!string.IsNullOrEmpty(res.Sound))
                    {
                        SoundManager.Play(res.Sound);
                    }
                }
            }
        }

        private void SelectAnimationComplete(object sender, System.EventArgs eventArgs)
        {
            // Unsubscribing keeps later state changes of the chosen item from finishing the round
            // again.
            m_items[SelecedIndex].OnStateEntered -= SelectAnimationComplete;
            OnFinishAnimationCompleted();
        }

        public override void Dispose()
        {
            base.Dispose();
            Container = null;
        }
    }
}
