/*
 * Runs a three-choice lobby that leads into one of three rounds. In the lobby, looping arrow
 * animations play until the player picks an item. The server response then writes multipliers onto
 * the result objects and plays the picked item's "win" animation, followed by "notwin" on the
 * others. When one of those finishes, the chosen round scene is built and replaces the lobby. A
 * restored session skips the lobby and rebuilds its round from the room number in the start
 * message, and when the game is finished the round's finish animation leads to Finish with the
 * response totals.
 */
using System;
using System.Collections.Generic;
using ValvoRix.Infrastructure.Helpers;
using Evtero;
using Evtero.Actions;
using Evtero.Content;
using Evtero.Scene;
using Plugin.Common;
using Plugin.Common.Minigame;
using Plugin.Common.Minigame.MiniGame13;
using Slots.Common;
using Slots.Common.Plugin;
using Slots.Common.Plugin.Model;
using SmartMiniGameV2 = Plugin.Common.Minigame.SmartMiniGameV2;

namespace Plugin.MiniGame
{
	public class MiniGame13 : SmartMiniGamePlugin
	{
        /// <summary>
        /// True from construction until the lobby is swapped for a round scene, or from the start
        /// of a restored session. Selection, rollback and response handling all branch on it.
        /// </summary>
        private bool m_isInLobby;
        /// <summary>
        /// RoundItemActionKey defines no equality, so keys match only as the same instance. Entries
        /// are therefore found by enumerating the map, as GoToRound does, not by lookup.
        /// </summary>
        private Dictionary<RoundItemActionKey, ParallelAction> resultActionsMap = new Dictionary<RoundItemActionKey, ParallelAction>();
        /// <summary>
        /// Keyed by 0-based item index: the text objects found under that item's result object,
        /// filled once per index.
        /// </summary>
        private Dictionary<int, List<TextSceneObject>> resultTextSceneObjects = new Dictionary<int, List<TextSceneObject>>();
        /// <summary>
        /// Looping arrow animations for a fresh lobby, built in Create and started in Start.
        /// </summary>
        private List<ActionActivator> startActions = new List<ActionActivator>();

        public MiniGame13(GameService gameService, StartParams startParams)
            : base(1, 13, gameService, startParams)
		{
            m_isInLobby = true;
            // Zero stands for the lobby; rounds are numbered from 1.
            m_currRound = 0;
		}

		protected override string GetRoundPath()
		{
            return m_bonusPath + "/intro/";
		}

        protected override string GetFinishPath(int forRound, bool isWinning)
		{
			return "bonus/win/";
		}

		protected override int GetSelectionsAvailable(int forRound)
		{
			// One selection per item; the loops in Create and GoToRound likewise cover indices 0
			// to 2.
			return 3;
		}

		protected override string GetSelectionsPattern(int forRound)
		{
			return "item_{0}";
		}

		protected override bool ShowStartUpScreen()
		{
			return false;
		}

		protected override SceneObject CenterScene(SceneObject scene)
		{
			return base.CenterScene(scene);
		}

		public override void Create(SlotsGame game, IContentManager commonContentManager)
		{
			base.Create(game, commonContentManager);

            // A restored session goes straight to a round in Start, so the lobby animations and
            // result actions are not prepared.
            if (!m_isMinigameRestored)
            {
                for (int i = 0; i < 3; i++)
                {
                    // Collects every "arrow_anim_N" action under "arrow_N_mc" into one endlessly
                    // repeating parallel action; for i = 0 that is arrow_anim_1 under arrow_1_mc.
                    RepeatAction rAction = new RepeatAction(new ParallelAction(GetActions(Scene.FindById<SceneObject>(
                        string.Format("arrow_{0}_mc", i+1)), string.Format("arrow_anim_{0}", i+1))));
                    ActionActivator ac = new ActionActivator(m_game, rAction);
                    startActions.Add(ac);

                    FillResultActions(i, "win", "notwin");
                    // Registered without starting; Start runs these activators.
                    AddActivator(ac, false);
                }
            }
		}

		protected override SceneObject BuildMainScene()
		{
			return base.BuildMainScene();
		}

		protected override void OnItemSelected(int selection)
		{
            // Disables the lobby controls as soon as one item is picked, before the base class
            // sends the selection on.
            if (m_isInLobby)
                EnableControls(false);
            
			base.OnItemSelected(selection);
		}

        /// <summary>
        /// For each key, gathers that key's actions under "_result_{i+1}" into one ParallelAction
        /// stored under (key, i). The text objects are recorded only for the first key, since the
        /// index is already present for the later ones.
        /// </summary>
        private void FillResultActions(int i, params string[] actionKeys)
        {
            foreach (var key in actionKeys)
            {
                SceneObject obj = Scene.FindById<SceneObject>(string.Format("_result_{0}", i+1));
                ParallelAction act = new ParallelAction(GetActions(obj, key));
                resultActionsMap.Add(new RoundItemActionKey { ActionKey = key, Id = i}, act);
                if (!resultTextSceneObjects.ContainsKey(i))
                    resultTextSceneObjects.Add(i, new List<TextSceneObject>(obj.FindByType<TextSceneObject>()));
            }
        }

        /// <summary>
        /// Walks every SceneObject the container's FindByType returns and keeps each action whose
        /// key equals actionKey as a FastString. Returns an empty list when nothing matches.
        /// </summary>
        private static List<AbstractIntervalAction> GetActions(SceneObject container, string actionKey)
        {
            var actions = new List<AbstractIntervalAction>();
            foreach (SceneObject obj in container.FindByType<SceneObject>())
            {
                foreach (var action in obj.Actions)
                {
                    if (action.Key == (FastString)actionKey)
                        actions.Add(action.Value);
                }
            }
            return actions;
        }

		public override void Start()
		{
            if (m_isMinigameRestored)
            {
                m_isInLobby = false;
                // The room number is 0-based. NUMBER_OF_ROOM 1 gives round 2, loading
                // "bonus/round2/scene.object" and the config element "round2".
                m_currRound = m_bonusStartGameMessage.GetAdditionalValue<int>("NUMBER_OF_ROOM", 0) + 1;
                XmlNode roundStatusBarNode = null;
                if (m_configFile != null)
                {
                    roundStatusBarNode = m_configFile.Root.Element("round" + m_currRound);
                }
                m_currentRound = new ZombiRound(m_game, string.Format("bonus/round{0}/scene.object", m_currRound), roundStatusBarNode, m_currRound);
                m_currentRound.Create(m_roundContentManager, m_bonusStartGameMessage, m_soundManager, m_startParams);
                Utils.CenterScene(m_currentRound.Scene, m_game);
                Utils.FixSlotCoordinateSystemPosition(m_currentRound.Scene);
                // Input stays off while the round is restored and attached, and is enabled only
                // after the scene is in the root.
                m_currentRound.SetRoundTouchable(false);

                m_currentRound.Restore(m_bonusStartGameMessage);

                m_currentRound.RoundItemSelected += RoundItemSelected;

                if (m_mainScene != null)
                    RemoveFromMainScene(m_mainScene, true);
                EnableControls(false);
                m_selectionControls.Clear();

                m_rootScene.AddChild(m_currentRound.Scene);
                m_currentRound.SetRoundTouchable(true);
            }
            else
            {
                foreach (var action in startActions)
                {
                    action.Start();
                }
            }
			
            base.Start();
		}

        /// <summary>
        /// Routes selections made inside the round through the same OnItemSelected pipeline as
        /// lobby picks.
        /// </summary>
        private void RoundItemSelected(object sender, SmartMiniGameV2.RoundItemSelectedEventArgs e)
        {
            OnItemSelected(e.SelectedIndex);
        }

		protected override void UpdateTotalWinText()
		{
		}

		protected override void RollbackSelectionChanges(int userSelection, int localSelection)
		{
            // Only inside a round: when the server's choice differs from the local one, the local
            // item becomes touchable again and the server's item is locked.
            if (!m_isInLobby && userSelection != localSelection && m_currentRound != null)
            {
                m_currentRound.GetItemByIndex(localSelection).IsTouchable = true;
                m_currentRound.GetItemByIndex(userSelection).IsTouchable = false;
            }  
		}

		protected override void ProcessResponse(BonusLevelResponse response, int localSelection)
		{
            if (m_isInLobby)
            {
                // The lobby pick starts a new round, so the round is created as non-restored.
                m_startParams.IsRestored = false;
                GoToRound(localSelection, response);
            }
            else
            {
                if (m_isMinigameFinished)
                {
                    // Subscribes before starting the finish animation so that its completion is
                    // caught.
                    m_currentRound.FinishAnimationCompleted += CurrentRoundOnFinishAnimationCompleted;
                    m_currentRound.StartFinishAntimation(localSelection, response);
                }
                else
                {
                    m_currentRound.StartSelectedAnimation(localSelection, response, false);
                }
            }
		}

        private void CurrentRoundOnFinishAnimationCompleted(object sender, EventArgs eventArgs)
        {
            // Unsubscribes first, so a later completion of the same round cannot call Finish a
            // second time.
            m_currentRound.FinishAnimationCompleted -= CurrentRoundOnFinishAnimationCompleted;
            Finish(new FinishResult(m_response.totalWin, m_response.totalbet, true, true), 2000);
        }

        protected override void FillFininshScreenFormula(FinishResult result, TextSceneObject textFormula)
        {
            // Falls back to 1 when the current round is not a ZombiRound.
            int multiplayer = 1;
            var round = m_currentRound as ZombiRound;
            if (round != null)
                multiplayer = round.Multiplayer;


            // With a zero bet the formula text is left unchanged. Example: totalWin 600,
            // initialBet 10 and multiplier 3 give 600 / 30 = 20, shown as "20 x 3 x 10 = 600".
            if (Math.Abs(result.initialBet) > 0)
            {
                textFormula.Text = string.Format("{0} x {1} x {2} = {3}", 
                    StringFormater.StringSeparatedByCommaFromNumber(result.totalWin / (result.initialBet * multiplayer)), 
                    multiplayer,
                    StringFormater.StringSeparatedByCommaFromNumber(result.initialBet), 
                    StringFormater.StringSeparatedByCommaFromNumber(result.totalWin));
            }
        }

		/// <summary>
		/// Plays the "enabled" actions on every object of each unpicked item. Each result text
		/// becomes "x" plus that index's icon value, so icons[1] = 5 gives "x5". With too few icons
		/// it only logs them and leaves the text as it was.
		/// </summary>
		private void GoToRound(int roundId, BonusLevelResponse bonusStartGameMessage)
		{
            for (int i = 0; i < 3; i++)
            {
                if (i != roundId)
                {
                    foreach (SceneObject obj in m_selectionControls[i].FindByType<SceneObject>())
                    {
                        var actions = obj.Actions.GetEnumerator();
                        List<AbstractIntervalAction> sample = new List<AbstractIntervalAction>();
                        while (actions.MoveNext())
                        {
                            if (actions.Current.Key.Equals((FastString)"enabled"))
                                sample.Add(actions.Current.Value);
                        }
                        var par = new ParallelAction(sample);
                        AddActivator(new ActionActivator(m_game, par), true);
                    }
                }

                foreach (var obj in resultTextSceneObjects[i])
                {
                    if (bonusStartGameMessage.icons.Count > i)
                    {
                        obj.Text = "x" + bonusStartGameMessage.icons[i];
                    }
                    else
                    {
                        Log.Debug("Unexpected bonus message icons is not valid", null);
                        foreach (var icon in bonusStartGameMessage.icons)
                        {
                            Log.Debug("icon: " + icon, null);
                        }
                    }
                }
            }

            var activators = new List<ActionActivator>();
            XmlNode roundStatusBarNode = null;
            // The round is built here, but its Create runs only once a "notwin" animation
            // completes.
            m_currRound = roundId + 1;
            if (m_configFile != null)
            {
                roundStatusBarNode = m_configFile.Root.Element("round" + m_currRound);
            }
            m_currentRound = new ZombiRound(m_game, string.Format("bonus/round{0}/scene.object", m_currRound), roundStatusBarNode, m_currRound);
            ActionActivator winAction = null;
            var isWinActionRemoved = false;
            // The picked index contributes its "win" action and every other index its "notwin"
            // action. Only the first "notwin" met gets the Done handler that loads the round, so
            // the scene switch happens once.
            foreach (var action in resultActionsMap)
            {
                if (action.Key.Id == roundId)
                {
                    if (action.Key.ActionKey == "win")
                    {
                        winAction = new ActionActivator(m_game) { Action = action.Value };
                        activators.Add(winAction);
                        AddActivator(winAction, false);
                    }
                }
                else
                {
                    if (action.Key.ActionKey == "notwin")
                    {
                        var samples = new ActionActivator(m_game);
                        if (!isWinActionRemoved)
                        {
                            action.Value.Done += () =>
                            {
                                // Skipped when the round or main scene has been cleared, so no
                                // round is attached after teardown.
                                if (m_currentRound != null && m_mainScene != null)
                                {
                                    // From here on, selections and responses are handled as round
                                    // actions rather than lobby picks.
                                    m_isInLobby = false;
                                    m_currentRound.Create(m_roundContentManager, bonusStartGameMessage, m_soundManager, m_startParams);
                                    Utils.CenterScene(m_currentRound.Scene, m_game);
                                    Utils.FixSlotCoordinateSystemPosition(m_currentRound.Scene);
                                    m_currentRound.SetRoundTouchable(false);
                                    m_currentRound.RoundItemSelected += RoundItemSelected;

                                    if (m_mainScene != null)
                                        RemoveFromMainScene(m_mainScene, true);
                                    EnableControls(false);
                                    m_selectionControls.Clear();

                                    m_rootScene.AddChild(m_currentRound.Scene);
                                    if (m_soundManager != null)
                                    {
                                        m_soundManager.Stop("bg_music");
                                        // Replaces the lobby music with the round-specific track,
                                        // for example "round2_bg_music".
                                        m_soundManager.Play("round" + m_currRound + "_bg_music", false, false);
                                    }

                                    m_currentRound.SetRoundTouchable(true);
                                }
                            };
                            isWinActionRemoved = true;
                        }
                        samples.Action = action.Value;
                        activators.Add(samples);
                        AddActivator(samples, false);
                    }
                }
            }

            // Sequences the reveal: the picked item's win animation plays first, and then all the
            // "notwin" activators start together.
            winAction.Action.Done += () =>
            {
                // Guards against starting animations after the minigame has been disposed.
                if (IsDisposed)
                    return;
                foreach (var activator in activators)
                {
                    // The activator list also holds winAction itself, which has already run and is skipped.
                    if (activator != winAction)
                        activator.Start();
                }
            };
            winAction.Start();
            
		}

		protected override string PathForSoundManager()
		{
			return string.Format("bonus/common");
		}

		public override void Destroy()
		{
			base.Destroy();
            // Unsubscribes before disposing the round so it no longer holds a reference back to
            // this minigame.
            if (m_currentRound != null)
            {
                m_currentRound.RoundItemSelected -= RoundItemSelected;
                m_currentRound.Dispose();
                m_currentRound = null;
            }
		}
	}

    /// <summary>
    /// Pairs a 0-based item index with an action name ("win" or "notwin") as a key in the
    /// result-action map.
    /// </summary>
    public class RoundItemActionKey
    {
        public int Id { get; set; }

        public string ActionKey { get; set; }
    }
}
