/*
 * Runs a pick round in which one item can hold a key, keeping the key position in KeyIndex and the
 * accumulated prize in TotalWin. Each pick, whether live or replayed by Restore, is put on the
 * animation queue as a private StartSelectedAnimation call. That call adds the pick's amount, sets
 * the item state and drives the characters and title state machines. On the last pick,
 * StartFinishAntimation reveals the unpicked items and hooks the first of them, so
 * OnFinishAnimationCompleted runs once that item's state is entered. Create must run first,
 * because the other methods use the characters and title objects it looks up.
 */
using Evtero;
using Evtero.Actions;
using Evtero.Events;
using Evtero.Input;
using Evtero.Scene;
using Evtero.States;
using Slots.Common;
using Slots.Common.Plugin.Model;
using System;
using System.Linq;

using ValvoRix.Infrastructure.Helpers;
using ValvoRix.Infrastructure.Sound;
using Evtero.Content;
using Plugin.MiniGame;

namespace Plugin.Common.Minigame.SmartMiniGameV2
{
    internal class RoundWithKey : Round
    {
        public double TotalWin { get; set; }
        public int KeyIndex { get; set; }
        private SceneObject m_characters;
        private SceneObject m_title;

        public RoundWithKey(SlotsGame game, string path, XmlNode config)
            : base(game, path, config, 1, ConfigReaderType.Default)
        {
            // -1 marks the key position as unknown, and no item index matches it, so picks use the
            // plain result state until KeyIndex is set, for example by Restore.
            KeyIndex = -1;
        }

        public override void Create(IContentManager contentManager, BonusLevelResponse response, ISoundManager soundManager, StartParams startParams)
        {
            base.Create(contentManager, response, soundManager, startParams);

            m_characters = m_scene.FindById<SceneObject>("characters");
            m_title = m_scene.FindById<SceneObject>("title");
        }

        public override void StartFinishAntimation(int selection, BonusLevelResponse response)
        {
            bool isBinded = false;
            // Values come from icons or, on a restored game, from RESTORE_ICONS. Either list is
            // indexed by item position, so it needs an entry for every configured item.
            var newIcon = response.icons ?? response.GetAdditionalValueList<int>("RESTORE_ICONS");
            // The first zIcons position gets the key result state; -1 means there is none, so
            // every unpicked item just dims.
            var picked = response.zIcons != null && response.zIcons.Count > 0 ?  response.zIcons[0].position : -1;
            
            for (int i = 0; i < m_configReader.ItemsCount; i++)
            {
                if (!m_selectedItemIndexes.Contains(i))
                {
                    // Only the first unpicked item is hooked, so OnFinishAnimationCompleted is
                    // called once; if no item is left unpicked, nothing is hooked here.
                    if (!isBinded)
                    {
                        GetItemByIndex(i).OnStateEntered += OnLastSelectionCompleted;
                        isBinded = true;
                    }

                    // Win or lose depends only on whether a key position is known, and the same
                    // event is posted to the title once for each unpicked item.
                    var key = KeyIndex >= 0 ? "win" : "lose";
                    m_items[i].Text = newIcon[i].ToString();
                    
                    m_items[i].SetState(i == picked ? "result_key_dim" : "dim");
                    m_title.StateMachine.PostEvent(new ParamEvent<FastString>(key));
                }
            }
        }

        protected override void AfterCloseStartPopup(object sender, System.EventArgs eventArgs)
        {
            // Replaces the shared track with the round's own track (for example, RoundId 2 plays
            // round2_bg_music), then opens the items for picking.
            SoundManager.Stop("bg_music");
            SoundManager.Play("round" + RoundId + "_bg_music");
            SetRoundTouchable(true);
        }

        private void OnLastSelectionCompleted(object sender, System.EventArgs e)
        {
            var item = sender as RoundItem;
            // Unsubscribing keeps later state changes of this item from finishing the round a
            // second time.
            if (item != null) item.OnStateEntered -= OnLastSelectionCompleted;

            OnFinishAnimationCompleted();
        }

        public override void Restore(BonusLevelResponse mBonusStartGameMessage)
        {
            mBonusStartGameMessage.GameRestoreHack();
            var icons = mBonusStartGameMessage.icons;
            var values = mBonusStartGameMessage.values;
            var restoreIcons = mBonusStartGameMessage.GetAdditionalValueList<int>("RESTORE_ICONS");
            int totalWin = 0;
            
            // Two response shapes are accepted. With icons, icons holds the picked item indexes,
            // values holds their prizes, and the key position comes from KEYPOSITION. Without
            // icons, values holds the picked indexes and each prize is looked up in RESTORE_ICONS
            // by that index.
            if (icons != null || values != null)
            {
                int length;
                if(icons != null)
                {
                    length = mBonusStartGameMessage.icons.Count;
                    var additionalValues = mBonusStartGameMessage.additionalValues;
                    if (additionalValues.ContainsKey("KEYPOSITION"))
                    {
                        KeyIndex = (int)additionalValues["KEYPOSITION"];
                    }
                }
                else
                {
                    length = mBonusStartGameMessage.values.Count;
                    // When RESTORE_KEYPOSITION is absent the fallback is -1, so the key stays
                    // unknown.
                    KeyIndex = (int)mBonusStartGameMessage.GetAdditionalValue<object>("RESTORE_KEYPOSITION", -1);
                }
                
                // Each recorded pick locks its item, counts against the remaining picks and queues
                // its replay. The pick that leaves no picks remaining also queues the finish
                // animation after its own replay.
                for (int i = 0; i < length; i++)
                {
                    int selection;
                    int amount;

                    if(icons != null)
                    {
                        selection = icons[i];
                        amount = mBonusStartGameMessage.values[i];
                    }
                    else
                    {
                        selection = values[i];
                        amount = restoreIcons[selection];
                    }
                    
                    m_items[selection].IsTouchable = false;
                    m_items[selection].Enable = false;

                    totalWin += amount;
                    m_selectedItemIndexes.Add(selection);
                    m_picksAvailable--;
                    SetPicksCounter(m_picksAvailable);

                    State state = m_characters.StateMachine.FindStateById<State>("item" + selection);

                    if (m_picksAvailable > 0)
                    {
                        m_queueAnimationManager.AddToQueue(() => StartSelectedAnimation(selection, mBonusStartGameMessage, amount, "item" + selection),
                            state.EnterAction);
                    }
                    else
                    {
                        m_queueAnimationManager.AddToQueue(() => StartSelectedAnimation(selection, mBonusStartGameMessage, amount, "item" + selection),
                             state.EnterAction);

                        m_queueAnimationManager.AddToQueue(() => StartFinishAntimation(selection, mBonusStartGameMessage),
                           ActionType.Default);
                    }
                }
                
                // The queued replays each add their own amount later, so only the remainder is
                // added now. With an amount of 500 and picks of 100 and 150, 250 is added here,
                // and the replays bring TotalWin to 500.
                SetTotalWin(mBonusStartGameMessage.amount - totalWin);
            }
        }

        public void SetTotalWin(double amount)
        {
            TotalWin += amount;
            if (m_winText != null)
                m_winText.Text = StringFormater.StringSeparatedByCommaFromNumber(TotalWin);    
        }

        private void StartSelectedAnimation(int selection, BonusLevelResponse response, int amount, string cahractersStateId)
        {
            double winAmount = amount;

            // Only the pick matching KeyIndex gets the key item state and the key title; any other
            // pick gets the regular result.
            string key = KeyIndex == selection ? "result_key" : "result";
            string titleState = KeyIndex == selection ? "key" : "round";

            SetTotalWin(amount);
            m_items[selection].Text = winAmount.ToString();
            m_items[selection].SetState(key);
            
            State characterState = m_characters.StateMachine.FindStateById<State>(cahractersStateId);
            // The sound and the title change wait for the character state's enter action to begin,
            // rather than playing at once.
            characterState.EnterAction.Beginning += () =>
            {
                SoundManager.Play("item");
                m_title.StateMachine.PostEvent(new ParamEvent<FastString>(titleState));
            };
            m_characters.StateMachine.PostEvent(new ParamEvent<FastString>(characterState.Id));
        }

        public override void StartSelectedAnimation(int localSelection, BonusLevelResponse response, bool isMinigameFinished = false)
        {
            int amount = (int)response.levelAmount;
            // The step is the last one when the response lists an icon for every configured item.
            bool isMinigameLastStep = response.icons != null && response.icons.Count == m_configReader.ItemsCount;

            int selection = response.userSelection;
            // The server's userSelection picks the character state. If it differs from the tapped
            // item, the server's item is locked as well.
            if (selection != localSelection) GetItemByIndex(selection).IsTouchable = false;

            State characterState = m_characters.StateMachine.FindStateById<State>("item" + selection);
            if (isMinigameLastStep)
            {
                m_queueAnimationManager.AddToQueue(() => StartSelectedAnimation(localSelection, response, amount, "item" + selection),
                        characterState.EnterAction);

                m_queueAnimationManager.AddToQueue(() => StartFinishAntimation(selection, response), ActionType.Default);

            }
            else
            {
                // For a key pick during the round, the title goes back to "round" once the
                // character animation is done, after the pick animation has shown "key".
                if (KeyIndex == selection)
                {
                    m_characters.StateMachine.FindStateById<State>("item" + selection).EnterAction.Done += () =>
                    {
                        m_title.StateMachine.PostEvent(new ParamEvent<FastString>("round"));
                    };
                }

                m_queueAnimationManager.AddToQueue(() => StartSelectedAnimation(localSelection, response, amount, "item" + selection),
                        characterState.EnterAction); 
            }

            
        }

        protected override void OnRoundItemSelected(int selection = -1)
        {
            // Picks are forwarded only while some remain. A negative selection (the default) or
            // zero picks left locks the whole round instead.
            if (selection >= 0 && m_picksAvailable != 0)
            {
                RoundItem item = GetItemByIndex(selection);
                item.IsTouchable = false;
                item.SetState("static");
                
                base.OnRoundItemSelected(selection);
            }
            else
            {
                SetRoundTouchable(false);
            }
        }
    }
}
