/*
 * Base for pick rounds whose end reveal shows the value of each unpicked item, with an extra picks
 * overlay laid on items whose value is negative. The constructor reads optional item entries from
 * the config that override the overlay state, text name and scene path. FakePicksAvailable is
 * decremented on each tap before any response and resynced to m_picksAvailable in Create and
 * SetPicksCounter, so taps beyond the remaining picks are dropped. Overlays are built by
 * GetPicksItem, kept in m_picksItems and disposed with the round.
 */
using Evtero;
using Evtero.Input;
using Evtero.Scene;
using Slots.Common;
using Slots.Common.Plugin.Model;
using System;
using System.Linq;
using System.Collections.Generic;
using Evtero.Actions;
using ValvoRix.Infrastructure.Sound;
using Evtero.Content;
using Evtero.SceneV2;
using Evtero.SceneV2.Resource;
using Plugin.MiniGame;
using System.IO;

namespace Plugin.Common.Minigame.SmartMiniGameV2
{
    public abstract class RoundWithPicks : Round
    {
        protected int FakePicksAvailable;
        private string AdditionalStateName;
        private string AdditionalTextName;
        private string AdditionalScenePath;

        public double TotalWin { get; set; }

        private List<RoundItem> m_picksItems = new List<RoundItem>();

        public RoundWithPicks(SlotsGame game, string path, XmlNode config, int roundId = 1)
            : base(game, path, config, roundId)
        {
            if (config != null)
            {
                // Only children named "item" are read. A name other than the three known ones is
                // ignored, and a later duplicate overrides an earlier one.
                IEnumerator<XmlNode> enumerator = config.Elements().GetEnumerator();
                while (enumerator.MoveNext())
                {
                    XmlNode current = enumerator.Current;
                    if (current.Name == "item")
                    {
                        switch (current.Attribute("name"))
                        {
                            case "additionalStateName":
                                AdditionalStateName = current.Attribute("value");
                                break;
                            case "additionalTextName":
                                AdditionalTextName = current.Attribute("value");
                                break;
                            case "additionalScenePath":
                                AdditionalScenePath = current.Attribute("value");
                                break;
                        }
                    }
                }
            }
        }

        public override void Create(IContentManager contentManager, BonusLevelResponse response, ISoundManager soundManager, StartParams startParams)
        {
            base.Create(contentManager, response, soundManager, startParams);
            FakePicksAvailable = m_picksAvailable;
        }


        public override void SetPicksCounter(int count)
        {
            base.SetPicksCounter(count);
            FakePicksAvailable = m_picksAvailable;
        }

        private void OnLastSelectionCompleted(object sender, System.EventArgs e)
        {
            var item = sender as RoundItem;
            if (item != null)
                item.OnStateEntered -= OnLastSelectionCompleted;

            OnFinishAnimationCompleted();
        }

        public override void SetRoundTouchable(bool isTouchable)
        {
            // Items already picked stay untouchable, whatever the argument.
            for (int i = 0; i < m_items.Count; i++)
            {
                if (!m_selectedItemIndexes.Contains(i))
                {
                    m_items[i].IsTouchable = isTouchable;
                }
            }
        }

        public override void StartSelectedAnimation(int selection, BonusLevelResponse response, bool isMinigameFinished = false)
        {
            // Before the last pick nothing is animated here; on the last pick the round is locked
            // and the reveal is queued.
            if (isMinigameFinished)
            {
                SetRoundTouchable(false);
            }

            if (isMinigameFinished)
            {
                m_queueAnimationManager.AddToQueue(() => StartFinishAntimation(selection, response),
                    ActionType.Default);
            }
        }

        public override void StartFinishAntimation(int selection, BonusLevelResponse response)
        {
            var isBinded = false;
            var newIcon = response.icons ?? response.GetAdditionalValueList<int>("RESTORE_ICONS");

            for (var i = 0; i < m_configReader.ItemsCount; i++)
            {
                // newIcon is indexed by item position, so it needs an entry for every configured
                // item.
                var icons = newIcon[i];
                if (!m_selectedItemIndexes.Contains(i))
                {
                    // Only the first unpicked item is hooked, so OnFinishAnimationCompleted is
                    // called once.
                    if (!isBinded)
                    {
                        GetItemByIndex(i).OnStateEntered += OnLastSelectionCompleted;
                        isBinded = true;
                    }

                    m_items[i].NumberText = icons;

                    string state;
                    if (icons > 0)
                    {
                        // Index 1 is only read when at least two states are configured; otherwise
                        // the default state is used.
                        state = m_configReader.WinStates.Count > 1 ? m_configReader.WinStates[1].StateKey : "result_win_dim";
                    }
                    else
                    {
                        state = m_configReader.LoseStates.Count > 1 ? m_configReader.LoseStates[1].StateKey : "result_pick_dim";
                        // A negative value also gets a picks overlay, placed at the item's
                        // position and drawn above everything else; for example, a value of -2
                        // shows as a -2 overlay over the dimmed item.
                        if (icons < 0)
                        {
                            RoundItem picksItem = GetPicksItem(-1);
                            picksItem.NumberText = icons;
                            picksItem.Container.Model.Position = m_items[i].Container.Model.Position;
                            picksItem.Container.DrawOrder = int.MaxValue;
                            m_scene.AddChild(picksItem.Container);
                            picksItem.SetState(!string.IsNullOrEmpty(AdditionalStateName) ? AdditionalStateName : "dim");
                        }
                    }

                    m_items[i].SetState(state);
                }
            }
        }

        protected virtual RoundItem GetPicksItem(int selectedItem = -1)
        {
            // Only a positive index returns an existing item; 0 or -1 builds a new overlay.
            if (selectedItem > 0)
            {
                return m_items[selectedItem];
            }

            SceneBuilder sceneBuilder = new SceneBuilder(Game, m_contentManager);
            // The overlay scene comes from additionalScenePath when that is set, otherwise from
            // the default resource. Its root object is wrapped with the configured or default text
            // name.
            SceneResource resource = m_contentManager.Load<SceneResource>(!string.IsNullOrEmpty(AdditionalScenePath) ? AdditionalScenePath : "bonus/round1/picks.object");
            
            RoundItem picksItem = new RoundItem(sceneBuilder.BuildSceneObject<SceneObject>("root", resource), !string.IsNullOrEmpty(AdditionalTextName) ? AdditionalTextName : "picks_text");
            // Keeping the overlay in this list lets Dispose release it.
            m_picksItems.Add(picksItem);

            return picksItem;
        }

        protected override void ButtonOnUp(SceneObject obj, Touch touch, Touch upTouch)
        {
            // With FakePicksAvailable at 1, the first tap takes it to 0 and goes through, while a
            // second quick tap makes it -1 and is ignored.
            FakePicksAvailable--;
            if (FakePicksAvailable >= 0)
                base.ButtonOnUp(obj, touch, upTouch);
        }

        protected override void OnRoundItemSelected(int selection = -1)
        {
            // Selections are recorded and locked only while picks remain and the index is not
            // negative.
            if (selection >= 0 && m_picksAvailable != 0)
            {
                m_selectedItemIndexes.Add(selection);
                GetItemByIndex(selection).IsTouchable = false;

                FireRoundItemSelected(selection);
            }
        }

        protected void SetTotalWin(double amount)
        {
            // Adds to the running total, so callers pass increments.
            TotalWin += amount;
            if (m_winText != null)
                m_winText.Text = StringFormater.StringSeparatedByCommaFromNumber(TotalWin);
        }

        /// <summary>
        /// No intro is shown, and unlike RoundWithNCoice the round is not opened for touch here.
        /// </summary>
        protected override void ShowIntroScene(StartParams startParams, BonusLevelResponse response)
        {

        }

        public override void Dispose()
        {
            // Overlays are released before the base disposal runs.
            if (m_picksItems != null)
            {
                foreach (RoundItem roundItem in m_picksItems)
                {
                    roundItem.Dispose();
                }
                m_picksItems.Clear();
            }
            m_picksItems = null;

            base.Dispose();
        }

    }
}
