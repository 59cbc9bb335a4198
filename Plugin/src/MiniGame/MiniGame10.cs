/*
 * Runs a 24-item pick game: each fly button reveals a server amount, and the player starts with 3
 * picks. A positive amount counts as a win. A non-positive amount costs the pick but adds picks
 * equal to its magnitude. ProcessResponse builds a fly-and-chameleon animation per response and
 * runs these one at a time through ActivatorToQueue and NextActivator. After the last pick it
 * reveals the unpicked items, plays the border animation, starts the final video and then calls
 * Finish. On restore, HandleRestore records earlier picks and Create rebuilds their animations.
 * OnStartBtnPressed replays them in order with controls disabled.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ValvoRix.Infrastructure.Helpers;
using Evtero;
using Evtero.Actions;
using Evtero.Input;
using Evtero.Scene;
using Evtero.Scene.Resource;
using Evtero.Scene.Widgets;
using Plugin.Common;
using Plugin.MiniGame;
using Newtonsoft.Json;
using Slots.Common;
using Slots.Common.Plugin;
using Slots.Common.Plugin.Model;

namespace Plugin.MiniGame
{

    public class MiniGame10 : SmartMiniGamePlugin
    {
		/// <summary>
		/// Item indices already picked, in pick order; EnableControls and the random next-fly
		/// choice skip these.
		/// </summary>
		private readonly List<int> m_localSelectionsMade;		
		private const string BUTTONS_PATTERN = "btn_{0:d2}";
		private const string DIMMED_PATTERN = "result_dim_{0:d2}";
		private const int SELECTION_COUNT = 24;
		/// <summary>
		/// Picks left; starts at 3, drops by one per pick and grows by the magnitude of each
		/// non-positive amount.
		/// </summary>
		private int m_totalSelectionsAvailable;
		private List<Fly> m_flies = new List<Fly>(SELECTION_COUNT);
		private SelectedItem[] m_chameleon = new SelectedItem[SELECTION_COUNT];
		private SelectedItem[] m_dimmedAnimations = new SelectedItem[SELECTION_COUNT];
		private SceneObject m_staticHead;
		private	TextSceneObject m_picks;
		/// <summary>
		/// Reveal animations for unpicked items, run in parallel after the last pick.
		/// </summary>
		private List<AbstractIntervalAction> m_notSelectedActions = new List<AbstractIntervalAction>();
		/// <summary>
		/// Replay animations for picks made before a restore, built in Create and played by
		/// OnStartBtnPressed.
		/// </summary>
		private List<AbstractIntervalAction> m_restoredActions = new List<AbstractIntervalAction>();
		private SelectedItem m_border;
		
		/// <summary>
		/// Response animations waiting for the one in m_currentActivator to finish, so they never
		/// overlap.
		/// </summary>
		private readonly Queue<ActionActivator> m_activatorsQueue = new Queue<ActionActivator>(); 
		private ActionActivator m_currentActivator;
		/// <summary>
		/// All fly states are built up front; GetAnimation falls back to an empty action for any
		/// other name.
		/// </summary>
		private string[] m_flyStates = new[] { "fly_state1", "fly_state2", "fly_state_dimmed1", "fly_state_dimmed2", "fly_state_win1", "fly_state_win2"};
		
        public MiniGame10(GameService gameService, StartParams startParams) : base(1, 10, gameService, startParams)       
		{           
            m_totalSelectionsAvailable = 3;
            m_localSelectionsMade = new List<int>(); 
        }

        protected override SceneObject CenterScene(SceneObject scene)
        {
            Utils.CenterScene(scene, m_game);
            Utils.FixSlotCoordinateSystemPosition(scene);
            return scene;
        }

        public override void Create(SlotsGame game, Evtero.Content.IContentManager commonContentManager)
        {
            // Round is forced to 0 before base.Create so GetRoundPath yields the "/round0/" paths
            // used for scene lookups.
            m_currRound = 0;
            base.Create(game, commonContentManager);
            Utils.CenterScene(m_mainScene, m_game);
            Utils.FixSlotCoordinateSystemPosition(m_mainScene);
            EnableControls(false);

            // m_localSelectionsMade is filled only by HandleRestore, so this replay is built only
            // when that ran with the restored flag set. It also indexes m_flies and m_chameleon,
            // so FillSelectionControls must already have run.
            if (m_startParams.IsRestored && m_localSelectionsMade.Count > 0)
            {
				var message = m_bonusStartGameMessage;
                
                for (int i = 0; i < m_localSelectionsMade.Count; i++)
                {
                    // values[i] is the amount won by the pick at m_localSelectionsMade[i], so both
                    // lists are read by the same index.
                    int win = message.values.ToArray()[i];
                    int selection = m_localSelectionsMade[i];
                    m_selectionControls[selection].IsTouchable = false;

					// "fly_state_win1" is shown for a positive amount, and "fly_state_win2" for
					// zero or negative.
					var fly = m_flies[selection].GetAnimation(win > 0 ? "fly_state_win1" : "fly_state_win2");
					var head = m_chameleon[selection].GetAnimation(string.Format(GetRoundPath() + "head_{0:d2}", selection));
					
					// A duration of -1 is treated as no round-specific head animation, so the
					// unprefixed "head_NN" state is used instead.
					if (Math.Abs(head.Duration + 1) < Single.Epsilon)
						head = m_chameleon[selection].GetAnimation(string.Format("head_{0:d2}", selection));
					
                    var parallelAction = new ParallelAction(fly, head);
                    parallelAction.Beginning += () =>
                                                	{
                                                		// One index chooses both the fly and tongue sound,
                                                		// so the two variants match.
                                                		int index =StaticRandom.Instance.Next(1, 3);
                                                		m_soundManager.Play(string.Format("fly{0}", index));
                                                		m_soundManager.Play(string.Format("tongue{0}", index));
                                                		
                                                		m_flies[selection].SetItemText(ref m_mainScene, selection, Math.Abs(win));
                                                		m_flies[selection].StopAnimation();
                                                		// Same pick accounting as ProcessResponse. Example:
                                                		// 3 picks and restored amounts [-2, 50] give
                                                		// 3-1+2=4, then 4-1=3 picks with a total win of 50.
                                                		m_totalSelectionsAvailable--;
                                               			if (win > 0)
																m_totalWin += win;
                                                		else 
                                                			m_totalSelectionsAvailable += Math.Abs(win);                                                			
                                                		UpdateTotalWinText();
                                                	};

                    m_restoredActions.Add(parallelAction);
                }
            }
        }
        
        protected override void OnStartBtnPressed()
        {
            base.OnStartBtnPressed();

            if (m_startParams.IsRestored && m_restoredActions.Count > 0)
            {
                // The replay runs each restored pick in order, with controls off until the last
                // one ends.
                var sequence = new SequenceAction(m_restoredActions);
                sequence.Beginning += () => EnableControls(false);
                sequence.Done += () => EnableControls(true);
				AddActivator(new ActionActivator(m_game, sequence), true);
            }
        }
        
        protected override void EnableControls(bool enable)
        {
            m_sceneControlsEnabled = enable;
            if (m_selectionControls != null)
            {
                for (int i = 0; i < m_selectionControls.Count; i++)
                {
                    // m_selectionControls is filled in index order, so i is the item index; picked
                    // buttons stay untouchable even when enabling.
                    if(!m_localSelectionsMade.Contains(i))
                        m_selectionControls[i].IsTouchable = enable;
                }
            }
        }       
        
        protected override SceneObject BuildMainScene()
        {
            SceneBuilder sb = new SceneBuilder();
            var game = m_game;
			m_roundContentManager = CreateManagedContentManager(game.Platform, m_globalContentManager, this.GetPackageName());
            SceneObject scene = sb.BuildScene(game, m_roundContentManager, m_roundContentManager.Load<SceneResource>(GetRoundPath() + "scene.object", null));
			// The static head is looked up under the round path first, then by its plain id.
			SceneObject staticHead = scene.FindById<SceneObject>("bonus/round0/head_static") ?? scene.FindById<SceneObject>("head_static");
			m_staticHead = staticHead;
			m_staticHead.Visible = true;
            m_textTotalWin = scene.FindById<TextSceneObject>("win_textField");
			m_picks = scene.FindById<TextSceneObject>("picks_left_textField");
			// Shows the starting pick count set in the constructor before any update runs.
			m_picks.TextLineRenderer.Text = "" + m_totalSelectionsAvailable;
            FillSelectionControls(scene);

            return scene;
        }

		protected override void HandleRestore(BonusLevelResponse bonusStartGameMessage)
		{
			m_currRound = 0;
			// Earlier picks are recorded only when the response carries the restored flag; the
			// icons are taken as the picked indices.
			if (bonusStartGameMessage.GetAdditionalValue("IS_BONUS_GAME_RESTORED", false))
			{
				foreach (var icon in bonusStartGameMessage.icons)
					m_localSelectionsMade.Add(icon);
			}
		}

        protected override void FillSelectionControls(SceneObject scene)
        {
			// The border item uses "border" as both state and pattern, so it reads the actions of
			// the "border" object.
			m_border = new SelectedItem(ref scene, "border", "border");
				
            for (int i = 0; i < SELECTION_COUNT; i++)
             {
            	// Each head state is tried both with and without the round path, matching the
            	// fallback in Create and ProcessResponse.
            	string[] chamelionStates = { string.Format("head_{0:d2}", i), string.Format(GetRoundPath() + "head_{0:d2}", i) };
            	string dimmedAnimation = string.Format(DIMMED_PATTERN, i);
            	
            	m_flies.Add(new Fly(ref scene, m_flyStates, i));
            	// The pattern "chamilion" has no placeholder, so every chameleon item reads the
            	// same object and differs only by its head state names.
            	m_chameleon[i] = new SelectedItem(ref scene, chamelionStates, "chamilion", i);
            	// The already formatted "result_dim_NN" serves as its own pattern, so the id
            	// argument does not change the object looked up.
            	m_dimmedAnimations[i] = new SelectedItem(ref scene, dimmedAnimation, dimmedAnimation);
            	
				// Each fly starts its looping idle state after its own random pause.
				m_flies[i].PlayAnimation(ref scene, "fly_state1", true, true);
             }
             
            for (int i = 0; i < SELECTION_COUNT; i++)
            {
                StackedButton button = scene.FindById<StackedButton>(GetButton(i));
                // A per-iteration copy, so each handler reports its own index instead of the final
                // loop value.
                int choose = i;
                m_selectionControls.Add(button);
                button.Up += (b, t1, t2) =>
                             	{
									// The button is made untouchable before OnItemSelected, so a
									// second release cannot select it again.
									button.IsTouchable = false;
									OnItemSelected(choose);
                             	};
            }
        }

        protected override void RollbackSelectionChanges(int userSelection, int localSelection)
        {
            // When the server chose a different item than the local one, touchability moves to
            // match it: the local button is freed and the server's is locked.
            if (userSelection != localSelection && m_mainScene != null)
            {
                StackedButton oldButton = m_mainScene.FindById<StackedButton>(GetButton(localSelection));
                StackedButton newButton = m_mainScene.FindById<StackedButton>(GetButton(userSelection));
                oldButton.IsTouchable = true;
                newButton.IsTouchable = false;                
            }
        }

        protected override void ProcessResponse(BonusLevelResponse response, int localSelection)
        {
            // The pick is recorded before any animation, so the random next-fly choice below
            // already excludes it.
            m_localSelectionsMade.Add(localSelection);
            m_totalSelectionsAvailable--;
            var answer = (int)response.levelAmount;
            AbstractIntervalAction firstAnimation;
			AbstractIntervalAction fly;
            if (answer > 0)
            	fly = m_flies[localSelection].GetAnimation("fly_state_win1");
			else
			{
				// Subtracting a non-positive amount adds picks. Example: 3 picks, pick one gives
				// 2, and an amount of -2 gives 2+2=4. This method does not change m_totalWin
				// itself.
				m_totalSelectionsAvailable = m_totalSelectionsAvailable - answer;
				fly = m_flies[localSelection].GetAnimation("fly_state_win2");
			}
			
			var head = m_chameleon[localSelection].GetAnimation(string.Format(GetRoundPath() + "head_{0:d2}", localSelection));
			
			if (Math.Abs(head.Duration + 1) < Single.Epsilon)
				head = m_chameleon[localSelection].GetAnimation(string.Format("head_{0:d2}", localSelection));
			
			firstAnimation = new ParallelAction(fly, head);
            // At the start of the animation the amount is written on the fly, the counters are
            // refreshed and the fly's idle loop is stopped.
            firstAnimation.Beginning += () =>
                                        	{
                                        		m_flies[localSelection].SetItemText(ref m_mainScene, localSelection, Math.Abs(answer));
                                        		UpdateTotalWinText();
                                        		m_flies[localSelection].StopAnimation();

                                        		var index = StaticRandom.Instance.Next(1, 3);
                                        		m_soundManager.Play(string.Format("fly{0}", index));
                                        		m_soundManager.Play(string.Format("tongue{0}", index));
                                        	};

			AbstractIntervalAction endingAction;
            
            if (m_isMinigameFinished)
            {

                // Each icon value i is written on both the dimmed result and the fly i. A positive
                // value reveals through the dimmed animation, and any other through the fly's
                // dimmed state, which also stops that fly's idle loop.
                for (int i = 0; i < response.icons.Count; i++)
                {
                    AbstractIntervalAction action = null;
                    var dimmedAnimation = string.Format(DIMMED_PATTERN, i);
                    var value = response.icons[i];
					m_dimmedAnimations[i].SetItemText(ref m_mainScene, i, Math.Abs(value));
					m_flies[i].SetItemText(ref m_mainScene, i, Math.Abs(value));
                    if (value > 0)
						action = m_dimmedAnimations[i].GetAnimation(dimmedAnimation);
                    else
                    {
						action = (m_flies[i].GetAnimation("fly_state_dimmed2"));
                    	int localIndex = i;
                    	action.Beginning += () =>
										m_flies[localIndex].StopAnimation();
                    }

                    // Picked items already show their result, so only unpicked ones are added to
                    // the reveal.
                    if (m_localSelectionsMade.Contains(i))                    
                        continue;
                                        
                    m_notSelectedActions.Add(action);
                }

                endingAction = new SequenceAction(firstAnimation, new ParallelAction(m_notSelectedActions));

                var finalVideo = CreateFullScreenVideo(GetRoundPath() + "bonus_video.bik", m_game, m_roundContentManager);
                // On iPad the video is shifted right by the coordinate system's left edge.
                if (Utils.IsIPad)
                    finalVideo.Model.Position = new Vector2D(finalVideo.Model.Position.X + Utils.CoordinateSystem.Left, finalVideo.Model.Position.Y);
                AddStartVideoHandlers(finalVideo);
                finalVideo.IsTouchable = false;
                // When the video ends, every pick button is hidden and Finish is called with the
                // response totals and a 2000 delay.
                finalVideo.VideoPlayer.Done += () => {

                                                   for (int i = 0; i < SELECTION_COUNT; i++)
                                                        m_mainScene.FindById<StackedButton>(GetButton(i)).Visible = false;

                                                   Finish(new FinishResult(response.totalWin, response.totalbet,
                                                                           false, true),2000);
                                               };

                AddFinalVideo(finalVideo);
                var borderAction = m_border.GetAnimation("border");
                // The border animation starts with the ending sequence. Its end schedules the
                // video start after a 1000 delay, so the video follows the border and not the
                // reveal.
                endingAction.Beginning += () => AddActivator(new ActionActivator(m_game, borderAction), true);
                borderAction.Beginning += () => m_soundManager.Play("LastPickLeadingToBonusEnd");
                borderAction.Done += () => BuildDelayedAction(new DelayedAction(() => finalVideo.VideoPlayer.Start(0)), 1000);
				
            }
            else
            {
                // Picks a random item in [0, 24) that has not been picked and switches its idle
                // loop to "fly_state2" with no lead-in pause.
                int nextFly = -1;
                do
                {
                    nextFly = StaticRandom.Instance.Next(0, GetSelectionsAvailable(m_currRound));
                } while (m_localSelectionsMade.Contains(nextFly));

                m_flies[nextFly].StopAnimation();
                m_flies[nextFly].PlayAnimation(ref m_mainScene, "fly_state2", true, false);               
				endingAction = firstAnimation;
            }

            // When this animation ends it hands the queue to the next waiting response animation.
            endingAction.Done += NextActivator;
            ActivatorToQueue(new ActionActivator(m_game, endingAction));
        }
        
        private void AddFinalVideo(VideoSceneObject finalVideo)
        {
            Utils.FixSlotCoordinateSystemPosition(finalVideo);
            // The origin is shifted by the root position minus the video position so the video
            // lines up once parented to the root. The maximum draw order puts it above all other
            // scene objects.
            finalVideo.Model.Origin = finalVideo.Model.Origin + m_rootScene.Model.Position - finalVideo.Model.Position;
            finalVideo.DrawOrder = Int32.MaxValue;
            m_rootScene.AddChild(finalVideo);
        }
        
        private void ActivatorToQueue(ActionActivator activator)
        {
            // An activator starts at once only when none is running and none is waiting; otherwise
            // it waits for NextActivator.
            if(m_activatorsQueue.Count <= 0 && m_currentActivator == null)
            {
                m_currentActivator = activator;
                activator.Start();
            }
            else
            {               
                m_activatorsQueue.Enqueue(activator);
            }
        }
        
        private void NextActivator()
        {
            // Called from each queued animation's Done; clears the running slot before starting
            // the next, so an empty queue leaves nothing running.
            m_currentActivator = null;
            if(m_activatorsQueue.Count > 0)
            {
                var activator = m_activatorsQueue.Dequeue();
                m_currentActivator = activator;
                activator.Start();
            }
        }
        private string GetButton(int index)
        {
            return string.Format(BUTTONS_PATTERN, index);
        }

        protected override bool ShowStartUpScreen()
        {
            return true;
        }

        protected override string GetSelectionsPattern(int forRound)
        {
            return "";
        }

        /// <summary>
        /// All 24 items can be picked in every round, which bounds the random next-fly choice.
        /// </summary>
        protected override int GetSelectionsAvailable(int forRound)
        {
            return SELECTION_COUNT;
        }
        
        protected override string GetRoundPath()
        {
            // Example: round 0 gives m_bonusPath + "/round0/".
            return m_bonusPath + string.Format("/round{0}/", m_currRound);
        }

        protected override string GetFinishPath(int forRound, bool isWinning)
        {
            return m_bonusPath + (isWinning ? "/win/" : "/lose/");
        }
        
		protected override void UpdateTotalWinText()
		{
			// Both counters are comma-formatted; the win is shown as a magnitude.
			m_picks.Text = StringFormater.StringSeparatedByCommaFromNumber(m_totalSelectionsAvailable);
			m_textTotalWin.Text = StringFormater.StringSeparatedByCommaFromNumber(Math.Abs(m_totalWin));
		}
		
	    protected override void PlayFinishSound(FinishResult result)
	    {
	        m_soundManager.Play("moveToWinScreen", false, false);
	    }
	
	    protected override bool AreSelectionsButtons()
	    {
	        return true;
	    }
	    
	    /// <summary>
	    /// Flies and all queued and running activators are stopped before base.Destroy, so no
	    /// animation keeps running on the destroyed scene.
	    /// </summary>
	    public override void Destroy()
	    {
	        foreach (var fly in m_flies)        
	            fly.Dispose();
	        
	        m_flies.Clear();
	        
	        foreach (var activator in m_activatorsQueue)	        
	            activator.Stop();
	        
	        m_activatorsQueue.Clear();
	        
	        if(m_currentActivator != null)
	        {	        
		        m_currentActivator.Stop();
		        m_currentActivator = null;
	        }
	        
	        base.Destroy();
	    }
    }
}
