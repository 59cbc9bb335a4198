/*
 * Lobby round of this mini game. Creation starts the animation of the stelki object if that object
 * exists. A pick plays the rod sound unless the response is flagged as restored, runs the base
 * animation and then hides every strelka arrow. Restore turns off touch, puts the RESTORE_ICONS
 * list into the response's icons and replays the saved pick through the same path.
 */
using ValvoRix.Infrastructure.Helpers;
using ValvoRix.Infrastructure.Sound;
using Evtero;
using Evtero.Actions;
using Evtero.Content;
using Evtero.Events;
using Evtero.Scene;
using Evtero.States;
using Plugin.Common.Minigame.SmartMiniGameV2;
using Plugin.MiniGame;
using Slots.Common;
using Slots.Common.Plugin;
using Slots.Common.Plugin.Model;

// ReSharper disable once CheckNamespace
namespace MiniGame.Windows.MiniGame.MiniGame27
{
    public class LobbyRound27 : LobbyRound
    {
        public LobbyRound27(SlotsGame game, string path, XmlNode config, int roundId = 1) : base(game, path, config, roundId)
        { }

        public override void Create(IContentManager contentManager, BonusLevelResponse response, ISoundManager soundManager, StartParams startParams)
        {
            base.Create(contentManager, response, soundManager,startParams);

            var flowers = m_scene.FindById<SceneObject>("stelki");
            if (flowers != null)
            {
                flowers.StateMachine.PostEvent(new ParamEvent<FastString>("startAnimState"));
            }
        }
        public override void Restore(BonusLevelResponse mBonusStartGameMessage)
        {
            SetRoundTouchable(false);

            // Only the first saved choice is replayed; an empty userChoices list throws here.
            var index = (int) mBonusStartGameMessage.userChoices[0];
            //workaround - this stub that is used to get around the server issue
            var iconsList = mBonusStartGameMessage.GetAdditionalValueList<int>("RESTORE_ICONS");
            // The replay below receives this same response object, so it sees the restored icons.
            mBonusStartGameMessage.icons = iconsList;
            SoundManager.Play("intro_item_click2");
            StartSelectedAnimation(index, mBonusStartGameMessage);
        }
        
        public override void StartSelectedAnimation(int selection, BonusLevelResponse response, bool isMinigameFinished = false)
        {
            // additionalValues is checked for null first, so a response without extra values still
            // plays the sound.
            if (response.additionalValues==null|| !response.GetAdditionalValue("IS_BONUS_GAME_RESTORED", false))
            {
                SoundManager.Play("welcome_screen_rod");
            }
            base.StartSelectedAnimation(selection, response,isMinigameFinished);
            // The arrows are hidden after the base animation call, once a choice is made.
            StartChooseArrow();
        }
        /// <summary>
        /// Only forwards the call to the base handler.
        /// </summary>
        protected override void OnRoundItemSelected(int selection = -1)
        {
            base.OnRoundItemSelected(selection);
        }
        private void StartChooseArrow()
        {
            var arrows = m_scene.FindAllById<SceneObject>("strelka");

            foreach (var item in arrows)
            {
                item.StateMachine.PostEvent(new ParamEvent<FastString>("hide"));
            }
        }
    }
}
