/*
 * Runs a pick mini-game in three rounds plus a finish round, turning server responses into engine
 * messages and animating the scene to match. Round 1 awards a number of picks. Round 2 polls card
 * positions every frame, and each click queues a position that is later paired with the matching
 * server response to fly a win score to the total panel. The last round 2 animation moves the game
 * to round 3, which either finishes with round 4 or loops back to round 1. A restore path replays
 * previously picked wins through the same click and animation code, and `_isDisposed` guards every
 * callback that can run late.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using ValvoRix.Infrastructure;
using ValvoRix.Infrastructure.Helpers;
using BrivaRix.Common.Utils;
using MinigameEngine.Core.Messaging;
using MinigameEngine.Infrastructure.Messaging;
using Evtero;
using Evtero.Actions;
using Evtero.Scene;
using Evtero.SceneV2.Widgets;
using Evtero.States;
using Plugin.MiniGame;
using Slots.Common.Exceptions;
using Slots.Common.Plugin;
using Slots.Common.Plugin.Model;
using Slots.Common.Utils;

namespace Plugin.Common.Minigame
{
	internal class MiniGame75 : MiniGamePluginV3
	{
		/// <summary>
		/// Card skin states are named card_0 to card_2; `StaticRandom.Next(0, SKINS_COUNT)` uses an
		/// exclusive upper bound, so it picks one of these three.
		/// </summary>
		private const int SKINS_COUNT = 3;

		/// <summary>
		/// Length of every per-card array; `PrepareRound2` looks up the scene objects suffixed 0 to
		/// 5.
		/// </summary>
		private const int ROUND2_BUTTONS_COUNT = 6;

		private const string DEFAULT_STATE = "default";

		private readonly SceneObject[] _placeholders = new SceneObject[ROUND2_BUTTONS_COUNT];


		private readonly Card[] _cards = new Card[ROUND2_BUTTONS_COUNT];


		private readonly SceneObject[] _winAnimations = new SceneObject[ROUND2_BUTTONS_COUNT];


		private readonly SceneObject[] _winScore = new SceneObject[ROUND2_BUTTONS_COUNT];


		private readonly ActionActivator[] _flyingObjActivator = new ActionActivator[ROUND2_BUTTONS_COUNT];


		/// <summary>
		/// FIFO of (clamped click position, card index). `OnRound2ItemClicked` enqueues, and round
		/// 2 responses or `RestoreAnimation` dequeue, so the nth response animates at the nth
		/// clicked card.
		/// </summary>
		private readonly Queue<Tuple<Vector2D, int>> _positionsInfo = new Queue<Tuple<Vector2D, int>>();


		private SceneObject _startPlaceholder;


		private SceneObject _totalWinPanel;


		private SceneObject _jester;


		/// <summary>
		/// Half the size of win_score_0, used as the edge margin in `GetCorrectPosition`.
		/// </summary>
		private Size _winScoreSize;


		/// <summary>
		/// Picks left in round 2. It is set from the round 1 icon or from restore and decremented
		/// on each click, and at zero the frame handler locks all cards.
		/// </summary>
		private int _picks;


		/// <summary>
		/// Running total used only while replaying restored picks.
		/// </summary>
		private long _totalWin;


		private TextSceneObject _pickTxt;


		/// <summary>
		/// Set on restore; `OnRoundReady` clears it on the first new round 2 or 3 and sends
		/// `RoundReady`.
		/// </summary>
		private bool _isRestored;


		/// <summary>
		/// True while restored picks still need replaying. Meanwhile user clicks are dropped and
		/// the frame handler drives `RestoreAnimation` instead.
		/// </summary>
		private bool _isNeedRestoreSelectedItems;


		/// <summary>
		/// Position in `_restoredValues` of the next value to replay.
		/// </summary>
		private int _restoredIndex;


		private List<int> _restoredValues;


		/// <summary>
		/// Checked by the frame handler, the round-ended handler and async animation continuations,
		/// which may run after `Dispose`.
		/// </summary>
		private bool _isDisposed;


		/// <summary>
		/// Set by `PrepareRound2` and cleared when the last round 2 animation ends; the frame
		/// handler does nothing while it is false.
		/// </summary>
		private bool _isRound2Initiliazed;


		public MiniGame75(GameService gameService, MiniGame.StartParams startParams) : base(1, 75, gameService, startParams)
		{
		}

		protected override void InitializeStartMessage(IRoundMessage initMessage, BonusLevelResponse bonusMessage)
		{
			MiniGame75.InitRound1Message(initMessage);
			base.InitializeStartMessage(initMessage, bonusMessage);
		}

		/// <summary>
		/// Example: a `TotalWin` of 500 gives "jocker", and 0 gives "default".
		/// </summary>
		private static void InitRound1Message(IRoundMessage initMessage)
		{
			initMessage.SetValue("instructionState", (initMessage.TotalWin > 0L) ? "jocker" : "default");
		}

		/// <summary>
		/// Bonus level 0 restores round 1, and level 1 restores round 2 with replay data; the
		/// returned round index is bonus level plus one. Example: amount 1000, RESTORE_ICONS [100,
		/// 200] and bonusMaxLevel 3 give 5 picks and a TotalWin of 700.
		/// </summary>
		protected override INextRoundMessage CreateRestoreMessages(BonusLevelResponse bonusMessage)
		{
			RoundMessage roundMessage = new RoundMessage(MessageResult.RoundRestore);
			roundMessage.TotalWin = (int)bonusMessage.amount;
			this._isRestored = true;
			long bonusLevel = bonusMessage.bonusLevel;
			if (bonusLevel != 0L)
			{
				if (bonusLevel == 1L)
				{
					this._restoredValues = bonusMessage.GetAdditionalValueList<int>("RESTORE_ICONS");
					// Includes the already used picks, because each replayed value decrements
					// `_picks` again through `OnRound2ItemClicked`; 5 picks end at 3 after two
					// replays.
					this._picks = this._restoredValues.Count + bonusMessage.bonusMaxLevel;
					roundMessage.Picks = this._picks;
					for (int i = 0; i < this._restoredValues.Count; i++)
					{
						// Restored wins are subtracted so that `RestoreAnimation` can add them
						// back one at a time.
						roundMessage.TotalWin -= this._restoredValues[i];
					}
					this._totalWin = roundMessage.TotalWin;
					this._isNeedRestoreSelectedItems = (this._restoredValues.Count > 0);
				}
			}
			else
			{
				MiniGame75.InitRound1Message(roundMessage);
			}
			return new NextRoundMessage((int)(bonusMessage.bonusLevel + 1L), roundMessage);
		}

		/// <summary>
		/// Runs as a lazy iterator, so state changes such as `_picks` happen only when the engine
		/// enumerates it. Each failing step is rethrown as `AnalyticException` carrying the
		/// response.
		/// </summary>
		protected override IEnumerable<IMessageCore> ConvertResponceToMessage(BonusLevelResponse response, int localSelection)
		{
			int totalWin = (int)response.amount;
			int selection = response.userSelection;
			int currentRoundIndex = base.MiniGameEngine.CurrentRoundIndex;
			switch (currentRoundIndex)
			{
				case 1:
					{
						IRoundMessage roundMessage = null;
						try
						{
							// The picks won are the icon value at the user's selected position.
							int wonPicks = response.icons[selection];
							this._picks = wonPicks;
							roundMessage = this.GetRoundMessage(totalWin, 0, wonPicks, response.userSelection);
							roundMessage.Result = MessageResult.RoundStop;
							roundMessage.AllValues = response.icons.Cast<object>();
						}
						catch (Exception ex)
						{
							throw new AnalyticException(string.Format("Exception: ConvertResponceToMessage:case:1-1;\n Message:{0};\n StackTrace:{1};Responce:{2}", ex.Message, ex.StackTrace, response));
						}
						yield return roundMessage;
						NextRoundMessage nextRoundMessage = null;
						try
						{
							RoundMessage restoreMessage = new RoundMessage(MessageResult.RoundRestore)
							{
								Picks = this._picks,
								TotalWin = totalWin,
								SelectedValue = selection
							};
							// Once round 1 ends, `CurrentRoundOnOnEnded` sends `RoundReady` for
							// round 2 and unsubscribes itself.
							base.MiniGameEngine.CurrentRound.OnEnded += this.CurrentRoundOnOnEnded;
							nextRoundMessage = new NextRoundMessage(2, restoreMessage);
						}
						catch (Exception ex)
						{
							throw new AnalyticException(string.Format("Exception: ConvertResponceToMessage:case:1-2;\n Message:{0};\n StackTrace:{1};Responce:{2}", ex.Message, ex.StackTrace, response));
						}
						yield return nextRoundMessage;
						break;
					}
				case 2:
					{
						try
						{
							Tuple<Vector2D, int> posInfo = this._positionsInfo.Dequeue();
							// A response is last when no picks remain and no clicks are pending.
							// With `_picks` 0 and one queued click, the dequeue leaves a count of
							// 0, so `isLast` is true.
							bool isLast = this._picks == 0 && this._positionsInfo.Count == 0;
							this.Round2WinAnimation(isLast, totalWin, (int)response.levelAmount, posInfo.Item2, posInfo.Item1);
						}
						catch (Exception ex)
						{
							throw new AnalyticException(string.Format("Exception: ConvertResponceToMessage:case:2;\n Message:{0};\n StackTrace:{1};Responce:{2}", ex.Message, ex.StackTrace, response));
						}
						yield return new RoundMessage();
						break;
					}
				case 3:
					{
						IRoundMessage roundMessage;
						try
						{
							roundMessage = this.GetRoundMessage(totalWin, 0, 0, selection);
							// Gives one state per unselected position, in order. Example: values
							// [0, 50, 0] with selection 1 give ["dim_lose", "dim_lose"].
							roundMessage.States =
								(from t in response.values.Where((int t, int i) => i != selection)
								select (t > 0) ? "dim_win" : "dim_lose").ToList();
						}
						catch (Exception ex)
						{
							throw new AnalyticException(string.Format("Exception: ConvertResponceToMessage:case:3;\n Message:{0};\n StackTrace:{1};Responce:{2}", ex.Message, ex.StackTrace, response));
						}
						// A closed bonus finishes through round 4; otherwise play returns to round
						// 1 with its instruction state set.
						if (base.BonusGameState == BonusState.Closed)
						{
							roundMessage.Result = MessageResult.RoundRightChoice;
							yield return roundMessage;
							NextRoundMessage nextRoundMessage = null;
							try
							{
								nextRoundMessage = new NextRoundMessage(4, this.GetFinishMessage(response, null));
							}
							catch (Exception ex)
							{
								throw new AnalyticException(string.Format("Exception: ConvertResponceToMessage:case:3-1;\n Message:{0};\n StackTrace:{1};Responce:{2}", ex.Message, ex.StackTrace, response));
							}
							yield return nextRoundMessage;
						}
						else
						{
							roundMessage.Result = MessageResult.RoundStop;
							yield return roundMessage;
							RoundMessage freeSpinMessage = null;
							try
							{
								freeSpinMessage = new RoundMessage(MessageResult.RoundRestore);
								freeSpinMessage.TotalWin = totalWin;
								MiniGame75.InitRound1Message(freeSpinMessage);
							}
							catch (Exception ex)
							{
								throw new AnalyticException(string.Format("Exception: ConvertResponceToMessage:case:3-3;\n Message:{0};\n StackTrace:{1};Responce:{2}", ex.Message, ex.StackTrace, response));
							}
							yield return new NextRoundMessage(1, freeSpinMessage);
						}
						break;
					}
				default:
					yield break;
			}

			yield break;
		}

		protected override void OnRoundLoaded(object sender, EventArgs e)
		{
			base.OnRoundLoaded(sender, e);
			if (base.MiniGameEngine.CurrentRoundIndex == 2)
			{
				this.PrepareRound2();
			}
		}

		protected override void OnRoundReady(object sender, RoundReadyEventArgs e)
		{
			if (base.MiniGameEngine.CurrentRoundIndex == 3 || base.MiniGameEngine.CurrentRoundIndex == 2)
			{
				if (this._isRestored)
				{
					if (e.RoundContext.Result == MessageResult.IsNewRound)
					{
						this._isRestored = false;
						base.MiniGameEngine.ProceedMessage(new RoundMessage(MessageResult.RoundReady), false);
					}
				}
			}
		}

		/// <summary>
		/// When starting directly in round 2 (the restore case), the scene objects are found here
		/// and the cards stay locked during replay. The frame handler is attached to the current
		/// round's game, and `Stop` detaches it.
		/// </summary>
		public override void Start()
		{
			if (base.MiniGameEngine.CurrentRoundIndex == 2)
			{
				this.PrepareRound2();
				if (this._isNeedRestoreSelectedItems)
				{
					Card[] cards = this._cards;
					for (int i = 0; i < cards.Length; i++)
					{
						Card card = cards[i];
						card.Button.IsTouchable = false;
					}
				}
			}
			base.MiniGameEngine.CurrentRound.Scene.Game.FramePulsate += this.OnRound2FramePulsate;
			base.Start();
		}

		public override void Stop()
		{
			base.MiniGameEngine.CurrentRound.Scene.Game.FramePulsate -= this.OnRound2FramePulsate;
			base.Stop();
		}

		/// <summary>
		/// Each call creates a new `Card` and `ActionActivator` for every index, replacing any
		/// earlier ones.
		/// </summary>
		private void PrepareRound2()
		{
			SceneObject scene = base.MiniGameEngine.CurrentRound.Scene;
			for (int i = 0; i < ROUND2_BUTTONS_COUNT; i++)
			{
				this._placeholders[i] = scene.BFSearch<SceneObject>(string.Format("placeholder_{0}", i));
				this._winAnimations[i] = scene.BFSearch<SceneObject>(string.Format("win_animation_{0}", i));
				this._winScore[i] = scene.BFSearch<SceneObject>(string.Format("win_score_{0}", i));
				AbstractButton button = scene.BFSearch<AbstractButton>(string.Format("card_{0}", i));
				this._cards[i] = new Card(button);
				this._flyingObjActivator[i] = new ActionActivator(scene.Game);
			}
			this._winScoreSize = new Size(this._winScore[0].Model.Size.Width / 2, this._winScore[0].Model.Size.Height / 2);
			this._jester = scene.BFSearch<SceneObject>("jester");
			this._totalWinPanel = scene.BFSearch<SceneObject>("win_score_move");
			this._startPlaceholder = scene.BFSearch<SceneObject>("start_cards_placeholder");
			this._pickTxt = scene.BFSearch<TextSceneObject>("picks");
			this._isRound2Initiliazed = true;
		}

		private void CurrentRoundOnOnEnded(object sender, EventArgs eventArgs)
		{
			// Skips the work when the engine or round is already gone or the game is disposed.
			if (base.MiniGameEngine != null && base.MiniGameEngine.CurrentRound != null && !this._isDisposed)
			{
				base.MiniGameEngine.CurrentRound.OnEnded -= this.CurrentRoundOnOnEnded;
				base.MiniGameEngine.ProceedMessage(new RoundMessage(MessageResult.RoundReady), false);
			}
		}

		/// <summary>
		/// Records a pick: decrements `_picks`, updates the picks text, queues the clamped
		/// position, hides the card and shows its win animation.
		/// </summary>
		private void OnRound2ItemClicked(Card card, int index)
		{
			AbstractButton button = card.Button;
			this._picks--;
			this._pickTxt.Num = this._picks;
			Vector2D correctPosition = this.GetCorrectPosition(button);
			this._positionsInfo.Enqueue(new Tuple<Vector2D, int>(correctPosition, index));
			button.PostStateMachineEvent("hide");
			SceneObject winAnimation = this._winAnimations[index];
			SceneObject winAnimationSkins = winAnimation.BFSearch<SceneObject>("skins");
			// The card's current skin state id, e.g. card_2, is posted to the win animation skins
			// so that both show the same skin.
			var state = card.Skins.StateMachine.ActiveStates[0];
			winAnimationSkins.PostStateMachineEvent(state.Id);
			winAnimation.PostStateMachineEvent("default");
			winAnimation.PostStateMachineEvent("show");
		}

		/// <summary>
		/// Clamps the position so the win score stays inside the coordinate system. Example: Right
		/// 1000, half width 60 and X 980 give 940. With Left 0, an X of -70 becomes 60, while an X
		/// of -30 is left unchanged.
		/// </summary>
		private Vector2D GetCorrectPosition(SceneObject sceneObject)
		{
			Vector2D position = sceneObject.Model.WorldPosition;
			Rectangle coordinateSystem = Utils.CoordinateSystem;
			if (position.X + this._winScoreSize.Width > coordinateSystem.Right)
			{
				position.X = coordinateSystem.Right - this._winScoreSize.Width;
			}
			if (coordinateSystem.Left - this._winScoreSize.Width > position.X)
			{
				position.X = coordinateSystem.Left + this._winScoreSize.Width;
			}
			if (position.Y + this._winScoreSize.Height > coordinateSystem.Bottom)
			{
				position.Y = coordinateSystem.Bottom - this._winScoreSize.Height;
			}
			if (coordinateSystem.Top - this._winScoreSize.Height > position.Y)
			{
				position.Y = coordinateSystem.Top + this._winScoreSize.Height;
			}
			return position;
		}

		protected override void OnUserSelection(object sender, SelectionEventArgs e)
		{
			// During replay, clicks are dropped completely, including the base handling.
			if (base.MiniGameEngine.CurrentRoundIndex == 2)
			{
				if (this._isNeedRestoreSelectedItems)
				{
					return;
				}
				this.OnRound2ItemClicked(this._cards[e.Index], e.Index);
			}
			base.OnUserSelection(sender, e);
		}

		/// <summary>
		/// Runs every frame in round 2 and updates each card from its position relative to the
		/// placeholders and the screen.
		/// </summary>
		private void OnRound2FramePulsate(float gameTime)
		{
			if (base.MiniGameEngine == null || base.MiniGameEngine.CurrentRoundIndex != 2 || !this._isRound2Initiliazed || this._isDisposed)
			{
				return;
			}
			for (int i = 0; i < this._cards.Length; i++)
			{
				Card card = this._cards[i];
				if (card != null)
				{
					AbstractButton button = card.Button;
					// With no picks left, the jester goes static, cards become untouchable, and
					// cards reaching the start placeholder are deactivated.
					if (this._picks <= 0)
					{
						if (this._jester.StateMachine.ActiveStates[0].Id != "static")
						{
							this._jester.PostStateMachineEvent("static");
						}
						button.IsTouchable = false;
						if (card.Button.Active && this.IsPoint(this._startPlaceholder, button))
						{
							card.SetActive(false);
						}
					}
					else
					{
						// A card entering the start placeholder is re-skinned at random and
						// raised. It stays untouchable while replay is pending.
						if (card.State != CardState.Restored && card.State != CardState.Start && this.IsPoint(this._startPlaceholder, button))
						{
							card.State = CardState.Start;
							card.Skins.PostStateMachineEvent(string.Format("card_{0}", StaticRandom.Instance.Next(0, SKINS_COUNT)));
							button.PostStateMachineEvent("up");
							if (this._isNeedRestoreSelectedItems)
							{
								button.IsTouchable = false;
							}
							else
							{
								button.IsTouchable = true;
								// Skips the visibility check for this card on this frame.
								continue;
							}
						}
						if (this._isNeedRestoreSelectedItems)
						{
							this.RestoreAnimation(card, i);
						}
						else
						{
							// A card outside the coordinate system is marked NotVisible, so that
							// its next pass through the start placeholder gives it a new skin.
							Vector2D worldPosition = button.Model.WorldPosition;
							if (card.State != CardState.NotVisible)
							{
								if (Utils.CoordinateSystem.Left <= worldPosition.X)
								{
									if (worldPosition.X <= Utils.CoordinateSystem.Right)
									{
										if (Utils.CoordinateSystem.Top <= worldPosition.Y)
										{
											if (worldPosition.Y <= Utils.CoordinateSystem.Bottom)
											{
												continue;
											}
										}
									}
								}
								card.State = CardState.NotVisible;
							}
						}
					}
				}
			}
		}

		/// <summary>
		/// Replays one restored pick when a card reaches its own placeholder. It goes through the
		/// click path and then dequeues that same entry right away, so the queue stays balanced.
		/// </summary>
		private void RestoreAnimation(Card card, int index)
		{
			AbstractButton button = card.Button;
			// The Restored state stops the same card from replaying twice.
			if (card.State != CardState.Restored && this.IsPoint(this._placeholders[index], button))
			{
				card.State = CardState.Restored;
				this.OnRound2ItemClicked(card, index);
				// Example: with restored [100, 200] and `_totalWin` 700, the totals shown are 800
				// and then 1000.
				int totalWin = this._restoredValues[this._restoredIndex++];
				this._totalWin += totalWin;
				Tuple<Vector2D, int> info = this._positionsInfo.Dequeue();
				this.Round2WinAnimation(false, this._totalWin, totalWin, index, info.Item1);
				if (this._restoredIndex >= this._restoredValues.Count)
				{
					this._isNeedRestoreSelectedItems = false;
				}
			}
		}

		/// <summary>
		/// Strict inside test against the placeholder rectangle taken from its world position and
		/// size, so points on the edges are excluded.
		/// </summary>
		private bool IsPoint(SceneObject placeholder, SceneObject item)
		{
			Vector2D worldPosition = item.Model.WorldPosition;
			Vector2D antherPos = placeholder.Model.WorldPosition;
			Size size = placeholder.Model.Size;
			return worldPosition.X > antherPos.X && worldPosition.Y > antherPos.Y && worldPosition.X < antherPos.X + size.Width && worldPosition.Y < antherPos.Y + size.Height;
		}

		/// <summary>
		/// Async void, so callers do not wait for it. It shows the score at the clicked position
		/// and then flies it to the total panel. `_isDisposed` is rechecked after each await.
		/// </summary>
		private async void Round2WinAnimation(bool isLast, long totalWin, int levelAmount, int index, Vector2D position)
		{
			SceneObject animationItem = this._winScore[index];
			animationItem.Model.Position = position;
			MiniGame75.ChangeText(animationItem, levelAmount);
			await animationItem.PostStateMachineEventAsync("show");
			if (this._isDisposed)
			{
				return;
			}
			// Linear movement from `a` to `b` over a duration of 2250.
			AbstractIntervalAction flyAction = new MoveToObject(animationItem, this._totalWinPanel).WithInterpolateFunction((Vector2D a, Vector2D b, float time) => a + (b - a) * time).WithDuration(2250f);
			// The fire-once subscriptions post "move" when the flight begins and update the total
			// panel when it is done.
			Utils.SubscribeFireOnceEvent(delegate(Action a)
			{
				flyAction.Beginning += a;
			}, delegate(Action a)
			{
				flyAction.Beginning -= a;
			}, delegate
			{
				animationItem.PostStateMachineEvent("move");
			});
			Utils.SubscribeFireOnceEvent(delegate(Action a)
			{
				flyAction.Done += a;
			}, delegate(Action a)
			{
				flyAction.Done -= a;
			}, async delegate
			{
				if (!this._isDisposed)
				{
					animationItem.PostStateMachineEvent("default");
					MiniGame75.ChangeText(this._totalWinPanel, totalWin);
					this._totalWinPanel.PostStateMachineEvent("default");
					await this._totalWinPanel.PostStateMachineEventAsync("blink");
					if (!this._isDisposed)
					{
						// After the last pick, it stops all flights and the round, sends
						// `RoundNoTransaction`, then hooks round end and moves on to round 3 with
						// the total.
						if (isLast)
						{
							int i = 0;
							while (i < this._flyingObjActivator.Length)
							{
								this._flyingObjActivator[i].Stop();
								i++;
							}
							base.MiniGameEngine.CurrentRound.Stop(true);
							this._isRound2Initiliazed = false;
							base.MiniGameEngine.ProceedMessage(new RoundMessage(MessageResult.RoundNoTransaction), false);
							RoundMessage nextRoundMessage = new RoundMessage
							{
								TotalWin = totalWin
							};
							base.MiniGameEngine.CurrentRound.OnEnded += this.CurrentRoundOnOnEnded;
							base.MiniGameEngine.ProceedMessage(new NextRoundMessage(3, nextRoundMessage), false);
						}
					}
				}
			});
			// There is one activator per card index, so a later pick on the same index replaces
			// that index's running action.
			ActionActivator flyingObjActivator = this._flyingObjActivator[index];
			flyingObjActivator.Action = flyAction;
			flyingObjActivator.Start();
		}

		protected override IRoundMessage GetFinishMessage(BonusLevelResponse response, string formula = null)
		{
			IRoundMessage finishMessage = base.GetFinishMessage(response, formula);
			// The finish message also carries the comma-formatted server total.
			finishMessage.SetValue("totalWin", response.totalWin.ToCommaSeparatedString());
			return finishMessage;
		}

		public override void Dispose()
		{
			// Set before the base dispose so that pending callbacks see it.
			this._isDisposed = true;
			base.Dispose();
		}

		/// <summary>
		/// Writes the formatted value into every `TextSceneObject` found under `obj`.
		/// </summary>
		private static void ChangeText(ComplexGameComponent obj, long value)
		{
			string text = value.ToCommaSeparatedString();
			foreach (TextSceneObject current in obj.FindByType<TextSceneObject>())
			{
				current.Text = text;
			}
		}
	}
}
