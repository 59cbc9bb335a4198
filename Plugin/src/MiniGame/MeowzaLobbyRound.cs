/*
 * Plays a lobby round's reveal by chaining two states of the "fakeAnim" scene object. Entering
 * "win" shows the picked item. When that state's enter action is done, "lose" is entered, which
 * reveals every item's value and reports the round finished once it is done.
 */
using Evtero;
using Evtero.Actions;
using Evtero.Content;
using Evtero.Events;
using Plugin.Common;
using Plugin.Common.Minigame.SmartMiniGameV2;
using Slots.Common;
using Slots.Common.Plugin.Model;
using Evtero.Scene;

namespace Plugin.MiniGame
{
    class MeowzaLobbyRound: LobbyRound
    {
        /// <summary>
        /// Found in Create, so Create must run before either animation method is called.
        /// </summary>
        SceneObject fakeAnim;
        public MeowzaLobbyRound(SlotsGame game, string path, XmlNode config, int roundId = 1) :
            base(game, path, config, roundId)
        {
        }

        public override void Create(IContentManager contentManager, BonusLevelResponse response, ValvoRix.Infrastructure.Sound.ISoundManager soundManager, StartParams startParams)
        {
            base.Create(contentManager, response, soundManager, startParams);
            fakeAnim = Scene.FindById<SceneObject>("fakeAnim");
        }

        public override void StartSelectedAnimation(int selection, BonusLevelResponse response, bool isMinigameFinished = false)
        {
            var state = fakeAnim.StateMachine.FindStateById(FastString.Make("win"));
            // The handler is attached before the event is posted, so it is in place however soon
            // the enter action finishes.
            Utils.SubscribeFireOnceEvent(x => state.EnterAction.Done += x, x => state.EnterAction.Done -= x, () =>
            {
                StartFinishAntimation(selection, response);
            });
            fakeAnim.StateMachine.PostEvent(new ParamEvent<FastString>(state.Id));
            // Only the picked item is updated here; the others wait for the finish step.
            m_items[selection].NumberText = response.icons[selection];
            m_items[selection].SetState(m_configReader.DataLobbyRounds.WinSelectState);
        }

        public override void StartFinishAntimation(int selection, BonusLevelResponse response)
        {
            var state = fakeAnim.StateMachine.FindStateById(FastString.Make("lose"));
            Utils.SubscribeFireOnceEvent(x => state.EnterAction.Done += x, x => state.EnterAction.Done -= x, OnFinishAnimationCompleted);
            fakeAnim.StateMachine.PostEvent(new ParamEvent<FastString>(state.Id));
            // Every item gets its icon value as invariant-culture text, but only the items that
            // were not picked change state. The picked one keeps the state set in
            // StartSelectedAnimation.
            for (int i = 0; i < m_items.Count; i++)
            {
                m_items[i].Text = response.icons[i].ToString(System.Globalization.CultureInfo.InvariantCulture);
                if (i != selection)
                {
                    m_items[i].SetState(m_configReader.DataLobbyRounds.WinNotSelectState);
                }
            }
        }
    }
}
