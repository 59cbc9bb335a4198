/*
 * Lobby round that adds an intro popup, an early win display, a per-round pick sound and a
 * scripted transition into the round. CreateLobby runs the base setup first, then shows any amount
 * already in the response. StartRoundAnimation makes the round touchable only after the transition
 * state's enter action completes.
 */
using ValvoRix.Infrastructure.Sound;
using System;

using Evtero;
using Evtero.Content;
using Evtero.Events;
using Evtero.Scene;

using Plugin.Common;
using Plugin.Common.Minigame.SmartMiniGameV2;
using Slots.Common;
using Slots.Common.Plugin.Model;
using Evtero.States;
using Evtero.Actions;



namespace Plugin.MiniGame
{
    public class SinbadShipsLobbyRound : LobbyRound
    {
        public SinbadShipsLobbyRound(SlotsGame game, string path, XmlNode config, int roundId = 1) : base(game, path, config, roundId)
        {

        }

        protected override void ShowIntroScene(StartParams startParams, BonusLevelResponse response)
        {
            // The flag is an inherited field; the startParams and response arguments are not used
            // by this override.
            if (m_isNeedShowIntroScene)
            {
                PopupRound.ShowIntroScene();
            }
        }

        public override void CreateLobby(
            IContentManager contentManager,
            BonusLevelResponse response,
            ISoundManager soundManager,
            StartParams startParams,
            bool isNeedShowIntroScene = false,
            bool isNeedInitExecuter = false)
        {
            base.CreateLobby(contentManager, response, soundManager, startParams, isNeedShowIntroScene, isNeedInitExecuter);

            // Exact comparison with zero. Any non-zero amount is comma-grouped, rescaled to fit
            // the win text, and the instructions object is switched with the instr_2 event.
            if (response.amount != 0d)
            {
                m_winText.Text = StringFormater.StringSeparatedByCommaFromNumber(response.amount);
                Utils.FixTextScale(m_winText);
                Scene.FindById<SceneObject>("instructions").StateMachine.PostEvent(new ParamEvent<FastString>("instr_2"));
            }
        }

        public override void StartSelectedAnimation(int selection, BonusLevelResponse response, Boolean isMinigameFinished = false)
        {
            base.StartSelectedAnimation(selection, response, isMinigameFinished);
            // The sound name ends with the round id, so round 2 plays item_win2. The sound is
            // skipped when no sound manager is set.
            if (SoundManager != null)
                SoundManager.Play("item_win" + RoundId);
        }

        public override void StartRoundAnimation()
        {
            State stateStart = Scene.StateMachine.FindStateById<State>("transitionToRound");

            // The Done handler is attached here, before the transition event is posted below, so a
            // completion raised during that transition is caught.
            Utils.SubscribeFireOnceEvent(a =>
            {
                stateStart.EnterAction.Done += a;
            }, a =>
            {
                stateStart.EnterAction.Done -= a;
            }, () =>
            {
                // Only then does the machine move to roundState and the items accept touches.
                Scene.StateMachine.PostEvent(new ParamEvent<FastString>("roundState"));
                SetRoundTouchable(true);
            });

            Scene.StateMachine.PostEvent(new ParamEvent<FastString>(stateStart.Id));
        }
    }
}
