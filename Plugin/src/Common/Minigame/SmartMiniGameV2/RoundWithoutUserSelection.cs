/*
 * A round where the player does not pick items: pressing a send-to-server button reports selection
 * -1. Each server response only updates the total win. Restore does nothing. The round items are
 * built without containers. ProcessingServerState can move every item into a configured state.
 */
using ValvoRix.Infrastructure.Sound;
using ValvoRix.Infrastructure.State;
using Evtero;
using Evtero.Actions;
using Evtero.Content;
using Evtero.Input;
using Evtero.Scene;
using Plugin.MiniGame;
using Slots.Common;
using Slots.Common.Plugin;
using Slots.Common.Plugin.Model;
using XLog;

namespace Plugin.Common.Minigame.SmartMiniGameV2
{
    public class RoundWithoutUserSelection : Round
    {
        protected Evtero.Scene.SceneObject m_sendToServerButton;

        public RoundWithoutUserSelection(SlotsGame game, string path, XmlNode config, int roundId, ConfigReaderType configReaderType) :
            base(game, path, config, roundId, configReaderType)
        { }

        public override void Create(IContentManager contentManager, BonusLevelResponse response, ISoundManager soundManager, StartParams startParams)
        {
            base.Create(contentManager, response, soundManager, startParams);

            // Every server button gets the handler, but the field keeps only the last one found;
            // the press handler disables the button that was pressed.
            for (int i = 0; i < m_configReader.DataWithoutUserSelections.ServerItemCount; i++)
            {
                m_sendToServerButton = Scene.FindById<SceneObject>(string.Format(m_configReader.DataWithoutUserSelections.ServerItemPattern, i));
                m_sendToServerButton.TouchUp += ButtonOnUp;
            }
        }

        public override void Restore(BonusLevelResponse mBonusStartGameMessage)
        { }

        public override void StartSelectedAnimation(int selection, BonusLevelResponse response, bool isMinigameFinished = false)
        {
            UpdateTotalWin(response);
        }

        protected override RoundItem CreateRoundItem(int i)
        {
            return new RoundItem(Scene.FindById<SceneObject>(string.Format(m_configReader.ItemPattern, i))) { Container = null };
        }

        /// <summary>
        /// The pressed button turns untouchable and receives the "dis" event, then -1 is reported
        /// as the selection, since there is no item to choose.
        /// </summary>
        protected override void ButtonOnUp(SceneObject obj, Touch touch, Touch upTouch)
        {
            obj.IsTouchable = false;
            obj.StateMachine.PostEvent(new Evtero.Events.ParamEvent<FastString>("dis"));
            OnRoundItemSelected(-1);
        }

        protected virtual void ProcessingServerState()
        {
            // Runs only when a state name is configured; an empty or null name leaves every item
            // as it is.
            if (!string.IsNullOrEmpty(m_configReader.DataWithoutUserSelections.ItemStateToServer))
                foreach (var item in m_items)
                    item.SetState(m_configReader.DataWithoutUserSelections.ItemStateToServer);
        }
    }
}
