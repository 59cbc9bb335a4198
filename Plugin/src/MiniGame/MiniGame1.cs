/*
 * A five-round pick-an-item bonus game built on MiniGamePlugin. For each round,
 * FillSelectionControls wires the scene's buttons and builds a shared blinking highlight, which
 * stops on the first touch. A server response then reaches OnSelectionResponse, which reveals the
 * picked item first and the rest in parallel. It then either finishes or calls GotoNextRound,
 * which builds the next scene and sound manager and swaps them in behind a closing-then-opening
 * hole effect. A restored session resumes its round through HandleRestore and Create.
 */
using System;
using System.Collections.Generic;

using Evtero;
using Evtero.Actions;
using Evtero.Input;
using Evtero.Scene;
using Evtero.Scene.Widgets;

using Slots.Common.Plugin;
using Slots.Common.Plugin.Model;

using BrivaRix.Common.Utils;
using Plugin.Common;


namespace Plugin.MiniGame
{
	public class MiniGame1: MiniGamePlugin
	{

		/// <summary>
		/// Blinking highlight for the current round's items. FillSelectionControls replaces it each
		/// round, and it is set to null once the player touches or selects an item, so every
		/// delayed start checks for null and disposal.
		/// </summary>
		private ActionActivator m_selectionHighlightActvtr;
		/// <summary>
		/// Looping win-popup animation, created only for a winning finish in round 5. Its repeat
		/// actions never end on their own, so Destroy must stop it.
		/// </summary>
		private ActionActivator m_actionActivatorWinPopup;

		public MiniGame1 (GameService gameService, StartParams startParams)
			: base (1, 1, gameService, startParams)
		{
		}


		private int GetRoundsCount ()
		{
			return 5;
		}

		/// <summary>
		/// Round 1 offers 7 items, round 5 offers 4, and every other round offers 5. With the
		/// pattern "btn{0}", round 1 therefore uses btn0 to btn6.
		/// </summary>
		protected override int GetSelectionsAvailable (int forRound)
		{
			switch (forRound)
			{
				case 1:
					return 7;
				case 5:
					return 4;
				default:
					return 5;
			}
		}

		protected override string GetSelectionsPattern (int forRound)
		{
			return "btn{0}";
		}

		public override void Create (Slots.Common.SlotsGame game, Evtero.Content.IContentManager commonContentManager)
		{
			base.Create (game, commonContentManager);
			// On restore with a nonzero levelAmount, the stored response is replayed as if it had
			// just arrived, so the round is resolved without highlighting; otherwise the highlight
			// starts after 500 ms.
			if (m_bonusStartGameMessage != null)
			{
				if (m_bonusStartGameMessage.levelAmount > 0)
				{
					OnSelectionResponse (m_bonusStartGameMessage, m_bonusStartGameMessage.userSelection);
					return;
				}

				BuildDelayedAction (() =>
					{
						if (!IsDisposed && m_selectionHighlightActvtr != null)
						{
							m_selectionHighlightActvtr.Start ();
						}
					}, 500);
			}
		}

		public override void Destroy ()
		{
			if (m_actionActivatorWinPopup != null)
			{
				m_actionActivatorWinPopup.Stop ();
				m_actionActivatorWinPopup = null;
			}
			base.Destroy ();
		}

		private void GotoNextRound ()
		{
			m_currRound++;
			Log.Debug ("GotoNextRound: curr round = " + m_currRound);
			// Once the counter passes 5, there is no further scene to build and the game finishes
			// with no result after 2000 ms.
			if (m_currRound > GetRoundsCount ())
			{
				Log.Debug ("   oops.. all rounds played");
				Finish (null, 2000);
				return;
			}

			// The old scene and content manager are kept so the transition callbacks can dispose
			// them only after the hole has fully closed over them.
			Evtero.Content.IContentManager prevContentMngr = m_roundContentManager;
			Evtero.Scene.SceneObject prevScene = m_mainScene;

			Evtero.Size prevSize = prevScene.FindById<Evtero.Scene.SceneObject> ("container").Model.Size;
			m_rootScene.Model.Size = prevSize;

			Evtero.Scene.SceneObject newScene = BuildMainScene ();
			m_mainScene = newScene;
			// The new scene sits beneath the old one, so removing the old scene at the hole's
			// smallest point leaves the new round already in place.
			newScene.DrawOrder = prevScene.DrawOrder - 1;
			m_rootScene.AddChild (newScene);

			ValvoRix.Infrastructure.Sound.ISoundManager soundMngrPrev = m_soundManager;
			// The old sound manager stays alive until the transition begins. The new one loads
			// round-specific sounds, for example "bonus/round3" for round 3.
			m_soundManager = ValvoRix.Infrastructure.Sound.BaseSoundManager.Manager (m_game, ValvoRix.Infrastructure.State.StateType.MiniGame,
				new ValvoRix.Infrastructure.Sound.PackageInfo (this.GetPackageName () + "_common.zip", string.Format ("bonus/round{0}", m_currRound)));

			// Controls stay disabled until the opening half of the transition is done.
			EnableControls (false);

			UpdateTotalWinText ();

			// Half the container's diagonal, so a hole centred on the container covers it
			// entirely; for example, 1024x768 gives sqrt(512² + 384²) = 640.
			float maxHoleRadius = (float)Math.Sqrt (Math.Pow (prevSize.Width * 0.5, 2) + Math.Pow (prevSize.Height * 0.5, 2));

			HoleTransitionEffectBeginSceneObject holeBegin = new HoleTransitionEffectBeginSceneObject (m_game, m_globalContentManager);

			Evtero.Size coinContainerSize = prevScene.FindById<Evtero.Scene.SceneObject> ("container").Model.Size;
			// When the container matches the coordinate system and Left is 0, both offsets are 0
			// and the hole sits at the container's centre.
			Evtero.Vector2D leftOffset = new Vector2D (Utils.CoordinateSystem.Width + Utils.CoordinateSystem.Left * 2 - coinContainerSize.Width,
				                              Utils.CoordinateSystem.Height - coinContainerSize.Height);
			holeBegin.Model.Position = new Evtero.Vector2D
				((coinContainerSize.Width + Math.Abs (leftOffset.X)) * 0.5f, (coinContainerSize.Height + Math.Abs (leftOffset.Y)) * 0.5f);
			// On iPad the centre shifts right by Left; on 480-wide screens it shifts left by the
			// container's extra width, matching CenterScene leaving the scene uncentred there.
			if (Utils.IsIPad)
				holeBegin.Model.Position = new Evtero.Vector2D (holeBegin.Model.Position.X + Utils.CoordinateSystem.Left, holeBegin.Model.Position.Y);
			else
				if (Utils.CoordinateSystem.Width == 480)
					holeBegin.Model.Position = new Evtero.Vector2D (holeBegin.Model.Position.X - (coinContainerSize.Width - Utils.CoordinateSystem.Width), holeBegin.Model.Position.Y);

			holeBegin.R = maxHoleRadius;


			HoleTransitionEffectEndSceneObject holeEnd = new HoleTransitionEffectEndSceneObject (m_game, m_globalContentManager);
			Utils.FixSlotCoordinateSystemPosition (holeBegin);
			Utils.FixSlotCoordinateSystemPosition (holeEnd);

			// The begin hole is drawn behind everything and the end hole above everything.
			holeBegin.DrawOrder = int.MinValue;
			holeEnd.DrawOrder = int.MaxValue;

			// The radius closes from maxHoleRadius down to 4. With t from 0 to 1, the square-root
			// timing reaches half the progress at t = 0.25, so the hole closes quickly and then
			// slows.
			InterpolateAction<float> interpolateBegining = new InterpolateAction<float> ().WithParameters (600f, maxHoleRadius, 4f, MathHelper.LinearInterpolation);

			interpolateBegining.TimeFunction = (t, min, max) => {
				return (float)Math.Sqrt (t);
			};
			interpolateBegining.ValueChange += (v) => {
				holeBegin.R = v; 
			};
			// The hole objects are added only after the 800 ms pause, and the old round's music is
			// stopped and disposed here.
			interpolateBegining.Beginning += () => {
				m_rootScene.AddChild (holeBegin); 
				m_rootScene.AddChild (holeEnd); 

				soundMngrPrev.Stop ("bg_music");
				soundMngrPrev.Dispose ();
			};
			interpolateBegining.Done += () => {
				m_rootScene.RemoveChild (prevScene); 
				prevScene.Dispose (); 

				prevContentMngr.UnLoad ();
				prevContentMngr.Dispose ();
			};


			InterpolateAction<float> interpolateEnding = new InterpolateAction<float> ().WithParameters (600f, 4f, maxHoleRadius, MathHelper.LinearInterpolation);

			// Squared timing makes the reopening start slowly and speed up, mirroring the close.
			interpolateEnding.TimeFunction = (t, min, max) => {
				return t * t;
			};
			interpolateEnding.ValueChange += (v) => {
				holeBegin.R = v; 
			};
			// After reopening, the new round's music starts, controls are re-enabled, and the
			// highlight begins 300 ms later.
			interpolateEnding.Done += () => {
				m_rootScene.RemoveChild (holeBegin);
				m_rootScene.RemoveChild (holeEnd);

				m_soundManager.Play ("bg_music", true, false);

				EnableControls (true);

				if (m_currRound > 1)
					BuildDelayedAction (() =>
						{
							if (!IsDisposed && m_selectionHighlightActvtr != null)
							{
								m_selectionHighlightActvtr.Start ();
							}
						}, 300);
			};

			// The sequence runs an 800 ms pause, then the close, then the open.
			AddActivator (new ActionActivator (m_game, new SequenceAction (
				new EmptyAction { Duration = 800f },
				interpolateBegining, 
				interpolateEnding)), true);
	
		}

		/// <summary>
		/// 480-wide screens keep the scene at its authored position.
		/// </summary>
		protected override SceneObject CenterScene (SceneObject scene)
		{
			if (Utils.CoordinateSystem.Width == 480)
				return scene;
			return base.CenterScene (scene);
		}
		
		protected override SceneObject BuildMainScene ()
		{
			return base.BuildMainScene ();
		}

		protected override void OnStartBtnPressed ()
		{
			base.OnStartBtnPressed ();

			// After the start screen, the highlight begins 500 ms later, guarded against disposal
			// and an already-cleared activator.
			BuildDelayedAction (() =>
				{
					if (!IsDisposed && m_selectionHighlightActvtr != null)
					{
						m_selectionHighlightActvtr.Start ();
					}
				}, 500);
		}

		protected override void FillSelectionControls (SceneObject scene)
		{
			// Each button btn{i} is paired with the scene object item{i}, whose "blinking" actions
			// join one parallel highlight.
			List<AbstractIntervalAction> aa = new List<AbstractIntervalAction> (GetSelectionsAvailable (m_currRound));
			string pattern = GetSelectionsPattern (m_currRound);
			int numSelections = GetSelectionsAvailable (m_currRound);

			m_selectionControls.Clear ();

			for (int i = 0; i < numSelections; i++)
			{
				Button btnSelection = (Button)scene.FindById (string.Format (pattern, i));
				// Copying the index gives each closure its own value instead of the loop's final
				// one.
				int choise = i;
				btnSelection.Up += (b, t1, t2) => 
				{
					// The button is made untouchable before the selection is reported, which
					// blocks a second pick from the same button.
					btnSelection.IsTouchable = false;
					OnItemSelected (choise);
				};

				m_selectionControls.Add (btnSelection);
				
				btnSelection.StateChanged += (button, down) => 
				{
					// The first press anywhere ends the highlight for all items, not just the
					// pressed one.
					if (down && m_selectionHighlightActvtr != null)
					{
						m_selectionHighlightActvtr.End ();
						m_selectionHighlightActvtr = null;
					}
				};

				SceneObject stateHighlighted = (SceneObject)btnSelection.Layout.GetComponent (ButtonState.Highlighted);

				AbstractIntervalAction highliteAction = new ParallelAction (Utils.GetObjectActions (scene.FindById<SceneObject> ("item" + i), "blinking"));
				// When blinking ends, the highlighted state is hidden unless that button is still
				// held down.
				highliteAction.Done += () => 
				{
					if (stateHighlighted.Visible && !btnSelection.Down)
						stateHighlighted.Visible = false;
				};

				aa.Add (highliteAction);
			}

			// The highlight is registered but not started here; the delayed actions in Create,
			// OnStartBtnPressed and GotoNextRound start it.
			m_selectionHighlightActvtr = new ActionActivator (m_game, new ParallelAction (aa));
			AddActivator (m_selectionHighlightActvtr); 
		}

		protected override void OnItemSelected (int selection)
		{
			base.OnItemSelected (selection);
			if (m_selectionHighlightActvtr != null)
			{
				m_selectionHighlightActvtr.End ();
				m_selectionHighlightActvtr = null;
			}
		}


		/// <summary>
		/// Each icons entry holds that item's amount, and nonzero counts as a win. For example,
		/// icons [0, 50, 0, 0, 0] with userSelection 1 shows item 1 as a win and dims the others.
		/// If no index matches userSelection, only the parallel reveal plays.
		/// </summary>
		protected override void OnSelectionResponse (BonusLevelResponse response, int localSelection)
		{
			EnableControls (false);

			int round = m_currRound;
			Evtero.Scene.SceneObject scene = m_mainScene;
			Slots.Common.SlotsGame game = m_game;
			List<Evtero.Actions.AbstractIntervalAction> hideActions = new List<Evtero.Actions.AbstractIntervalAction> (GetSelectionsAvailable (round) - 1);

			double levelAmount = response.levelAmount;
			Evtero.Actions.AbstractIntervalAction callShowdown = null;
			for (int i = 0; i < response.icons.Count; i++)
			{
				int showdownResult = response.icons [i];
				bool isUserSelection = response.userSelection == i;
				bool isWinning = showdownResult != 0;

				if (isUserSelection)
					callShowdown = BuildShowdownAction (i, true, showdownResult, isWinning, scene);
				else
					hideActions.Add (BuildShowdownAction (i, false, showdownResult, isWinning, scene));
			}

			// The total is stored now but shown only after the picked item's reveal finishes.
			m_totalWin = response.amount;

			bool isLosing = levelAmount == 0;
			// The game ends on a zero levelAmount or once round 5 is resolved; otherwise it moves
			// to the next round.
			bool exit = isLosing || round >= GetRoundsCount ();

			m_soundManager.Play (isLosing ? "item_lose" : "item_win", false, false);

			Evtero.Actions.AbstractIntervalAction actionHideShowDownElements;

			if (callShowdown != null)
			{
				actionHideShowDownElements = new SequenceAction (callShowdown, new ParallelAction (hideActions));
				callShowdown.Done += () => 
				{
					UpdateTotalWinText ();
				};
			}
			else
			{
				actionHideShowDownElements = new ParallelAction (hideActions);
			}

			actionHideShowDownElements.Done += () => 
			{
				if (exit)
				{
					Finish (new FinishResult (response.totalWin, response.totalbet, !isLosing, true), 2000);
				}
				else
				{
					GotoNextRound ();
				}
			};

			AddActivator (new ActionActivator (game, actionHideShowDownElements), true);
		}

		private AbstractIntervalAction BuildShowdownAction (int itemIndex, bool isUserSelection, int amount, bool isWinning, SceneObject scene)
		{
			// The amount is written into every label under result{i}, whether or not that item was
			// picked.
			SceneObject result = scene.FindById<SceneObject> ("result" + itemIndex);
			SceneObject itemSceneobject = scene.FindById<SceneObject> ("item" + itemIndex);

			List<TextSceneObject> listLabels = result.FindByType<TextSceneObject> ();

			string amountStr = StringFormater.StringSeparatedByCommaFromNumber (amount);
			foreach (TextSceneObject label in listLabels)
			{
				label.Text = amountStr;
			}

			string statePattern;
			string itemState;

			// For items not picked, rounds 2 and 4 distinguish winning items ("dimmed") from
			// losing ones ("dimmed_no"); other rounds dim them all alike.
			if (!isUserSelection)
				switch (m_currRound)
				{
					case 2:
					case 4:
						itemState = isWinning ? "dimmed" : "dimmed_no";
						break;
					default:
						itemState = "dimmed";
						break;
				}
			else
				itemState = isWinning ? "win" : "loose";


			// In round 1, the picked result always shows "win" and the others "dimmed". Later
			// rounds choose the state by the win flag.
			if (m_currRound == 1)
			{
				statePattern = isUserSelection ? "win" : "dimmed";
			}
			else
			{
				if (isUserSelection)
				{
					statePattern = isWinning ? "win" : "loose";
				}
				else
				{
					statePattern = isWinning ? "dimmed_win" : "dimmed_loose";
				}
			}
			List<AbstractIntervalAction> aa = Utils.GetObjectActions (result, statePattern);
			aa.AddRange (Utils.GetObjectActions (itemSceneobject, itemState));
			return new ParallelAction (aa);
		}

		protected override SceneObject BuildFinishScene (bool isWinning)
		{
			SceneObject result = base.BuildFinishScene (isWinning);
			// Only a win in round 5 loops the rays and the popup animation, and they run until
			// Destroy.
			if (m_currRound == 5 && isWinning)
			{
				AbstractIntervalAction aniRays = BrivaRix.Common.Utils.SceneObjectExtensions.GetAction (result, "rays");
				AbstractIntervalAction aniGo = BrivaRix.Common.Utils.SceneObjectExtensions.GetAction (result, "anim");
				m_actionActivatorWinPopup = new ActionActivator (m_game, new ParallelAction (new RepeatAction (aniGo), new RepeatAction (aniRays)));
				m_actionActivatorWinPopup.Start ();
			}

			return result;
		}


		protected override bool ShowStartUpScreen ()
		{
			// The start screen appears for fresh sessions and for restored ones whose bonusLevel
			// is 0. The cast requires the message to be a SpinGameResponse.
			return !m_startParams.IsRestored || m_startParams.IsRestored && ((SpinGameResponse)m_bonusStartGameMessage).bonusLevel == 0;
		}


		protected override void HandleRestore (BonusLevelResponse bonusStartGameMessage)
		{
			// A bonusLevel of 0 maps to round 1; any other value resumes at that round, and the
			// stored amount becomes the running total.
			if (((SpinGameResponse)bonusStartGameMessage).bonusLevel == 0)
				m_currRound = 1;
			else
				m_currRound = ((SpinGameResponse)bonusStartGameMessage).bonusLevel;
			m_totalWin = bonusStartGameMessage.amount;
		}

	}


}
