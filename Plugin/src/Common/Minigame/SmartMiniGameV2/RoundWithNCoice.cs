/*
 * Base for pick rounds that also show a row of side objects, of which only the first n stay
 * visible, plus a paytable filled from the start response. A local FakePicksAvailable counter is
 * decremented on each tap before any response arrives, so taps beyond the remaining picks are
 * dropped. Create and SetPicksCounter resync it to m_picksAvailable. Subclasses supply the pick
 * animation through the virtual StartSelectedAnimation and RoundItemOnOnStateEntered.
 */
using System;
using Evtero;
using Evtero.Actions;
using Evtero.Input;
using Evtero.Scene;
using Evtero.States;
using ValvoRix.Infrastructure.Sound;
using Evtero.Content;
using Plugin.MiniGame;
using Slots.Common;
using Slots.Common.Plugin.Model;

namespace Plugin.Common.Minigame.SmartMiniGameV2
{
    public abstract class RoundWithNCoice : Round
    {
        protected RoundItem m_leftContainer;
        protected int leftCount;
        protected bool m_isResponseReceived;
        protected int FakePicksAvailable;

        protected RoundWithNCoice(SlotsGame game, string path, XmlNode config, int n, int roundId= 1): base(game, path, config, roundId)
        {
            // n is the number of side objects left visible at the start.
            leftCount = n;
        }

        protected virtual void StartSelectedAnimation(int selection, BonusLevelResponse response, ActionActivator actvr)
        {
            m_picksAvailable--;
            SetPicksCounter(m_picksAvailable);
            UpdateTotalWin(response);
            m_items[selection].Enable = false;
        }

        public override void Create(IContentManager contentManager, BonusLevelResponse response, ISoundManager soundManager, StartParams startParams)
        {
            base.Create(contentManager, response, soundManager, startParams);
            FakePicksAvailable = m_picksAvailable;

            SceneObject m_container = null;
            if (m_configReader.DataWithNChoices != null)
                m_container = Scene.FindById<SceneObject>(m_configReader.DataWithNChoices.LeftObjectContainerPattern);
            // The wrapper is created even when no container was found; the null check below then
            // skips the side objects.
            m_leftContainer = new RoundItem(m_container) { Container = m_container };
            if (m_leftContainer.Container != null)
            {
                int i = 0;
                if (m_configReader.DataWithNChoices != null && !string.IsNullOrEmpty(m_configReader.DataWithNChoices.LeftObjectPattern))
                {
                    SceneObject room;
                    // Objects are looked up by pattern index from 0 until the first missing one.
                    // With n of 3 and objects 0 to 5, objects 3, 4 and 5 are hidden.
                    while ((room = m_leftContainer.Container.FindById<SceneObject>(string.Format(m_configReader.DataWithNChoices.LeftObjectPattern, i))) != null)
                    {
                        if (i >= leftCount)
                            room.Visible = false;

                        i++;
                    }
                }
            }

            if (m_configReader.m_paytableTextContainerPattern != null && m_configReader.PaytableStates != null)
            {
                SceneObject textContainter = Scene.FindById<SceneObject>(m_configReader.m_paytableTextContainerPattern);
                // Each response value is written both into the matching paytable state and into
                // its text; values past the number of configured states are ignored.
                for (int i = 0; i < response.values.Count; i++)
                {
                    if (i < m_configReader.PaytableStates.Count)
                    {
                        m_configReader.PaytableStates[i].StateValue = response.values[i];
                        var prizeText = textContainter.FindById<TextSceneObject>(m_configReader.PaytableStates[i].StateKey);
                        if (prizeText != null)
                        {
                            prizeText.Text = response.values[i].ToString();
                            Utils.FixTextScale(prizeText);
                        }
                    }
                }
            }
        }

        public override void SetPicksCounter(int count)
        {
            base.SetPicksCounter(count);
            FakePicksAvailable = m_picksAvailable;
        }

        protected override void ShowIntroScene(StartParams startParams, BonusLevelResponse response)
        {
            // No intro is shown; the round is simply opened for picking.
            SetRoundTouchable(true);
        }

        public override void Restore(BonusLevelResponse mBonusStartGameMessage)
        {

        }

        protected override void ButtonOnUp(SceneObject obj, Touch touch, Touch upTouch)
        {
            m_isResponseReceived = false;
            // With FakePicksAvailable at 1, the first tap drops it to 0 and goes through, while a
            // second quick tap makes it -1 and is ignored.
            FakePicksAvailable--;
            if (FakePicksAvailable >= 0)
                base.ButtonOnUp(obj, touch, upTouch);
        }

        protected void UpdateLeftObjects()
        {
            // The count never goes below zero.
            if (leftCount > 0)
            {
                leftCount--;
            }
        }

        protected override void OnRoundItemSelected(int selection = -1)
        {
            // Records and locks the item before firing the event, so listeners already see it as
            // selected.
            if (selection >= 0 && FakePicksAvailable >= 0)
            {
                m_selectedItemIndexes.Add(selection);
                GetItemByIndex(selection).IsTouchable = false;

                FireRoundItemSelected(selection);
            }
        }

        protected virtual void RoundItemOnOnStateEntered(object sender, System.EventArgs eventArgs)
        {
            (sender as RoundItem).OnStateEntered -= RoundItemOnOnStateEntered;
        }
    }
}
