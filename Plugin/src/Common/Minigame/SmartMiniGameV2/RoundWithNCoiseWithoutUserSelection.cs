/*
 * Runs a round with no player pick. At creation, the counter objects are hidden down to n and the
 * paytable texts are filled from the response values. UpdateLeftObjects then plays the counter
 * animation for the current count. When that animation's state is entered, the handler unhooks
 * itself and calls ProcessingServerState, which sends every item into the to-server state. A
 * per-item handler replays that state each time it is entered, as long as m_isResponseReceived is
 * false.
 */
using Evtero;
using Evtero.Actions;
using Evtero.Input;
using Evtero.Scene;
using Evtero.States;
using Slots.Common;
using Slots.Common.Plugin.Model;
using ValvoRix.Infrastructure.Sound;
using Evtero.Content;
using Plugin.MiniGame;

namespace Plugin.Common.Minigame.SmartMiniGameV2
{
    /// <summary>
    /// Round with no user pick: the remaining-objects counter animates, then items play the state
    /// sent to the server.
    /// </summary>
    public class RoundWithNCoiseWithoutUserSelection : RoundWithoutUserSelection
    {
        protected RoundItem m_leftContainer;
        /// <summary>
        /// Counter objects still shown; it starts at n and only UpdateLeftObjects lowers it, never
        /// below zero.
        /// </summary>
        protected int leftCount;
        /// <summary>
        /// While false, each item's handler restarts the to-server state, so setting it true ends
        /// the waiting loop.
        /// </summary>
        protected bool m_isResponseReceived;

        public RoundWithNCoiseWithoutUserSelection(SlotsGame game, string path, XmlNode config, int roundId, int n, ConfigReaderType configReaderType) : base(game, path, config, roundId, configReaderType)
        {
            leftCount = n;
        }

        public override void Create(IContentManager contentManager, BonusLevelResponse response, ISoundManager soundManager, StartParams startParams)
        {
            base.Create(contentManager, response, soundManager, startParams);

            // Unlike the user-pick version, DataWithNChoices must be configured here or this line
            // throws.
            SceneObject m_container = Scene.FindById<SceneObject>(m_configReader.DataWithNChoices.LeftObjectContainerPattern);
            m_leftContainer = new RoundItem(m_container) {Container = m_container};
            // When no object matches the container pattern, hiding is skipped and the container
            // item wraps null.
            if (m_leftContainer.Container != null)
            {
                int i = 0;
                SceneObject roomsContainer;
                // Walks indexes from 0 until a lookup fails; for example, n 2 with objects 0 to 4
                // hides 2, 3 and 4 and keeps 0 and 1 visible.
                while ((roomsContainer = m_leftContainer.Container.FindById<SceneObject>(string.Format(m_configReader.DataWithNChoices.LeftObjectPattern, i))) != null)
                {
                    if (i >= leftCount)
                        roomsContainer.Visible = false;

                    i++;
                }
            }

            if (m_configReader.m_paytableTextContainerPattern != null && m_configReader.PaytableStates != null)
            {
                SceneObject textContainter = Scene.FindById<SceneObject>(m_configReader.m_paytableTextContainerPattern);
                // Values past PaytableStates.Count are skipped; each value is stored on its state
                // even when no text object is found for it.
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


        protected override void ButtonOnUp(SceneObject obj, Touch touch, Touch upTouch)
        {
            // Cleared on every tap so the item waiting loop can run again for the new request.
            m_isResponseReceived = false;
            base.ButtonOnUp(obj, touch, upTouch);
        }

        protected void UpdateLeftObjects()
        {
            if (leftCount > 0)
            {
                // Hooked before SetState so entering the animation state starts server processing;
                // at zero nothing plays and processing is not started from here.
                m_leftContainer.OnStateEntered += LeftContainerOnItemSelected;
                // The animation name is built from the count before it is decreased, for example
                // pattern "left_{0}" with leftCount 3 gives "left_3".
                m_leftContainer.SetState(string.Format(m_configReader.DataWithNChoices.ItemSelectedAnimationPattern, leftCount));
                --leftCount;
            }
        }

        /// <summary>
        /// Unhooks itself first, so each counter animation starts server processing only once.
        /// </summary>
        private void LeftContainerOnItemSelected(object o, System.EventArgs eventArgs)
        {
            (o as RoundItem).OnStateEntered -= LeftContainerOnItemSelected;
            ProcessingServerState();
        }


        /// <summary>
        /// Each item replays the to-server state; the handler below restarts it until a response
        /// arrives, making a waiting loop.
        /// </summary>
        protected override void ProcessingServerState()
        {
            // With no to-server state configured, items keep their current state and no waiting
            // loop starts.
            if (!string.IsNullOrEmpty(m_configReader.DataWithoutUserSelections.ItemStateToServer))
            {
                // Every item gets its own handler, which restarts only that item while waiting.
                foreach (RoundItem roundItem in m_items)
                {
                    roundItem.OnStateEntered += RoundItemOnOnStateEntered;
                    roundItem.SetState(m_configReader.DataWithoutUserSelections.ItemStateToServer);
                }
            }
        }

        protected virtual void RoundItemOnOnStateEntered(object sender, System.EventArgs eventArgs)
        {
            (sender as RoundItem).OnStateEntered -= RoundItemOnOnStateEntered;
            // Re-hooks and replays only while no response is flagged; once it is true the handler
            // stays removed and the item keeps its last state.
            if (!m_isResponseReceived)
            {
                RoundItem roundItem = sender as RoundItem;
                roundItem.OnStateEntered += RoundItemOnOnStateEntered;
                roundItem.SetState(m_configReader.DataWithoutUserSelections.ItemStateToServer);
            }
        }
    }
}
