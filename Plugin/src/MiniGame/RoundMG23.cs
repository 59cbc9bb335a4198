/*
 * Drives a pick round with four safes. Each picked item reveals an amount, which is matched to a
 * safe by its rank among the sorted safe values and counted toward that safe's unlock level. Live
 * picks and picks replayed on restore are both queued as pairs: an executor animation followed by
 * an end handler, so they play one after another. The end handler lights a safe once its pick
 * count reaches a per-safe threshold, and it finishes the round after the last queued pick. A
 * robber animation loops from the closing of the intro popup until the finish popup appears.
 */
using System;
using System.Collections.Generic;
using ValvoRix.Infrastructure.Helpers;
using Slots.Common.Plugin.Model;
using ValvoRix.Infrastructure.Sound;
using Evtero;
using Evtero.Actions;
using Evtero.Content;
using Evtero.Events;
using Evtero.Scene;
using Evtero.States;
using Plugin.Common;
using Slots.Common;
using Slots.Common.Plugin;
using Newtonsoft.Json.Linq;

namespace Plugin.MiniGame
{
	public class RoundMG23 : Common.Minigame.SmartMiniGameV2.Round
	{
		/// <summary>
		/// Safe values sorted ascending; a value's position is its safe index, with 0 the lowest
		/// and 3 the highest.
		/// </summary>
		private readonly List<int> m_values = new List<int>(m_coutSafes);
		/// <summary>
		/// One list per safe whose length counts the picks that landed on it; only Count is ever
		/// read.
		/// </summary>
		private readonly List<List<int>> m_levelUnlockSafes = new List<List<int>>(m_coutSafes);
		private readonly List<SceneObject> m_safeSceneObject = new List<SceneObject>(m_coutSafes);
		private bool m_isMinigameFinished;
		private List<int> m_icons;
		/// <summary>
		/// Set by Restore so that touch is re-enabled by the first end handler that neither lights
		/// a safe nor finishes the round.
		/// </summary>
		private bool m_isNeedSetEnableControls;
		private State m_manState;
		private SceneObject m_manSceneObject;
		private int m_currentValue;
		/// <summary>
		/// Makes the background music switch happen only the first time any safe lights.
		/// </summary>
		private bool m_isNeedChangeBgMusic = true;
		/// <summary>
		/// Safes lit after reaching their threshold; on finish every one except the winning safe
		/// gets light_end.
		/// </summary>
		private readonly List<int> m_indexSafesGlow = new List<int>();
		private const int m_coutSafes = 4;

		public RoundMG23(SlotsGame game, string path, XmlNode config, int roundId = 1)
			: base(game, path, config, roundId)
		{
		}

		public override void Create(IContentManager contentManager, BonusLevelResponse response, ISoundManager soundManager, StartParams startParams)
		{
			base.Create(contentManager, response, soundManager, startParams);
			for (var index = 0; index < m_coutSafes; index++)
			{
				m_levelUnlockSafes.Add(new List<int>());
				m_safeSceneObject.Add(Scene.FindById<SceneObject>("safe_" + index));
			}

			m_manSceneObject = Scene.FindById<SceneObject>("robber");
			m_manState = m_manSceneObject.StateMachine.FindStateById<State>("anim");
			m_manState.EnterAction.Done += AnimationManFinished;
			m_manState.EnterAction.Beginning += AnimationManStart;
		}

		private void AnimationManStart()
		{
			if (SoundManager != null)
			{
				SoundManager.Stop("robber_music");
                SoundManager.Play("robber_music", false, false);
            }
		}

		private void AnimationManFinished()
		{
			if (IsDestroyed) return;

			// Loops the robber by leaving and re-entering its anim state, except when the round is
			// finished and only one queued entry remains.
			if (!m_isMinigameFinished || m_queueAnimationManager.Count != 1)
			{
				m_manSceneObject.StateMachine.PostEvent(new ParamEvent<FastString>("static"));
				m_manSceneObject.StateMachine.PostEvent(new ParamEvent<FastString>(m_manState.Id));
			}
		}

		public override void SetRoundTouchable(bool isTouchable)
		{
			// Picked items are disabled, so only unpicked ones change touchability.
			foreach (var item in m_items)
			{
				if (item.Enable)
				{
					item.IsTouchable = isTouchable;
				}
			}
		}

		public override void Restore(BonusLevelResponse mBonusStartGameMessage)
		{
			// RESTORE_ICONS carries the safe values, while icons and values hold the earlier picks
			// and their amounts, paired by index.
			List<int> values = mBonusStartGameMessage.GetAdditionalValueList<int>("RESTORE_ICONS");
			SetValues(values);

			SetRoundTouchable(false);
			m_isNeedSetEnableControls = true;
			m_manSceneObject.StateMachine.PostEvent(new ParamEvent<FastString>(m_manState.Id));

			// Replays each earlier pick through the same two-entry queue as a live pick, with
			// touch held off until the replay ends.
			for (int index = 0; index < mBonusStartGameMessage.icons.Count; index++)
			{
				m_items[mBonusStartGameMessage.icons[index]].Enable = false;
                // Copy of the index, so each queued lambda keeps its own pick instead of the
                // loop's final value.
                var indexLocal = index;
				m_queueAnimationManager.AddToQueue(() => StartItemAnimation(mBonusStartGameMessage.icons[indexLocal], mBonusStartGameMessage.values[indexLocal])
					, Common.Minigame.SmartMiniGameV2.ActionType.ExecuterMachine);
				m_queueAnimationManager.AddToQueue(ExecutorStatesOnOnExecuteEnded, Common.Minigame.SmartMiniGameV2.ActionType.Default);
			}
		}

		public override void StartSelectedAnimation(int selection, BonusLevelResponse response, bool isMinigameFinished = false)
		{
			// On the final pick response, icons holds a value per item, which the finishing
			// animation uses to dim unpicked items by safe.
			if (isMinigameFinished)
			{
				m_isMinigameFinished = true;
				m_icons = response.icons;
				SetRoundTouchable(false);
			}

			m_queueAnimationManager.AddToQueue(() => StartItemAnimation(selection, (int)response.amount)
				, Common.Minigame.SmartMiniGameV2.ActionType.ExecuterMachine);
			m_queueAnimationManager.AddToQueue(ExecutorStatesOnOnExecuteEnded, Common.Minigame.SmartMiniGameV2.ActionType.Default);
		}

		private void StartItemAnimation(int selection, int amount)
		{
			var nameAnimation = "SelectionRun";
			bool isFinished = false;
			m_currentValue = amount;
			// Example: with sorted values 50, 100, 500, 5000, an amount of 500 maps to safe 2.
			var indexSafe = GetIndexSafe(amount);
			m_items[selection].Enable = false;
			m_items[selection].Container.IsTouchable = false;

			// Actions are keyed by the names that the executor's state config refers to.
			var actions = new Dictionary<string, AbstractAction>();
			AbstractAction inAction = new EmptyAction();
			inAction.Beginning += () =>
			{
				if (SoundManager != null)
				{
                    SoundManager.Play("item" + indexSafe, false, false);
                }
			};
			actions.Add("ActionItemSelectionPlay", inAction);

			AbstractAction outAction = new EmptyAction();
			var currentIndexSafe = indexSafe;
			// The finishing animation is used only once the round is finished and the queue holds
			// two entries or fewer.
			if (m_queueAnimationManager.Count <= 2 && m_isMinigameFinished)
			{
				nameAnimation = "SelectionRunFinished";
				isFinished = true;
				outAction.Beginning += () =>
				{
					if (IsDestroyed) return;

					for (var index = 0; index < m_icons.Count; index++)
					{
						if (m_items[index].Enable)
						{
							m_items[index].SetState("dim_" + GetIndexSafe(m_icons[index]));
						}
					}

					// The winning safe keeps its light; every other lit safe gets light_end.
					m_indexSafesGlow.Remove(currentIndexSafe);

					foreach (var index in m_indexSafesGlow)
					{
						m_safeSceneObject[index].StateMachine.PostEvent(new ParamEvent<FastString>("light_end"));
					}
				};

                AbstractAction outAction00 = new EmptyAction();
                outAction00.Beginning += () =>
                {
                    if (SoundManager != null)
                    {
                        // Safe 3, the highest value, gets the big opening sound.
                        SoundManager.Play(currentIndexSafe == 3 ? "safe_big_open" : "safe_small_open" , false, false);
                    }
                };
                actions.Add("ActionFinishedPlay", outAction00);
            }
			actions.Add("ActionItemRun", outAction);
            SoundManager.Play("item", false, false);

			m_executorStates.Execute(Scene, nameAnimation, CreateParametrs(selection, indexSafe, isFinished), actions);
		}

		private void ExecutorStatesOnOnExecuteEnded()
		{
			var indexSafe = GetIndexSafe(m_currentValue);
			if (IsDestroyed) return;

			// Example: a second pick on safe 0 brings its count to 2, so safe 0 lights and is
			// recorded in m_indexSafesGlow.
			if (IsLastButOne(indexSafe))
			{
				m_safeSceneObject[indexSafe].StateMachine.PostEvent(new ParamEvent<FastString>("light"));
				m_indexSafesGlow.Add(indexSafe);
				if (m_isNeedChangeBgMusic)
				{
					m_isNeedChangeBgMusic = false;
					SoundManager.Stop("bg_music");
                    SoundManager.Play("bg_music_one_pick", true, false);
                }
			}
			else
			{
				// With the round finished and one queue entry left, this is the final handler: it
				// plays the win sound and raises round completion.
				if (m_isMinigameFinished && m_queueAnimationManager.Count == 1)
				{
					SoundManager.Play(indexSafe == 3 ? "safe_big_win" : "safe_small_win", false, false);
					OnFinishAnimationCompleted();
					return;
				}

				if (m_isNeedSetEnableControls)
				{
					m_isNeedSetEnableControls = false;
					SetRoundTouchable(true);
				}
			}
		}

		private bool IsLastButOne(int indexSafe)
		{
			// Count already includes the current pick, because CreateParametrs recorded it before
			// the animation ran. The thresholds are 2 picks for safes 0 and 1, 3 for safe 2 and 4
			// for safe 3.
			var count = m_levelUnlockSafes[indexSafe].Count;
			switch (indexSafe)
			{
				case 0:
				case 1:
					if (count == 2)
					{
						return true;
					}
					break;
				case 2:
					if (count == 3)
					{
						return true;
					}
					break;
				case 3:
					if (count == 4)
					{
						return true;
					}
					break;
			}

			return false;
		}

		private object[] CreateParametrs(int selection, int indexSafe, bool isFinished)
		{
			// The finished variant repeats safe_<index> as an extra parameter for the finishing
			// animation.
			return isFinished ? new object[]
			{
				"win_" + indexSafe, 
				string.Format(m_configReader.ItemPattern, selection), 
				string.Format("item{0}safe{1}", selection, indexSafe), 
				"unlock_" + GetLevelUnlockSafe(indexSafe), 
				"safe_" + indexSafe,
				"safe_" + indexSafe
			} : new object[]
			{
				"win_" + indexSafe, 
				string.Format(m_configReader.ItemPattern, selection), 
				string.Format("item{0}safe{1}", selection, indexSafe), 
				"unlock_" + GetLevelUnlockSafe(indexSafe), 
				"safe_" + indexSafe
			};
		}

		/// <summary>
		/// Returns the count from before this pick and then records the pick, so the first pick on
		/// a safe yields unlock_0 and the second yields unlock_1.
		/// </summary>
		private int GetLevelUnlockSafe(int indexSafe)
		{
			var count = m_levelUnlockSafes[indexSafe].Count;
			m_levelUnlockSafes[indexSafe].Add(0);
			return count;
		}

		public void SetValues(IEnumerable<int> values)
		{
			foreach (var value in values)
			{
				m_values.Add(value);
			}

			// Sorting makes both the safe texts and GetIndexSafe follow value rank regardless of
			// input order; at least four values are expected here.
			m_values.Sort();

			for (var i = 0; i < m_coutSafes; i++)
			{
				var sceneObject = Scene.FindById<TextSceneObject>(string.Format("safe_{0}_text", i));
				sceneObject.Text = StringFormater.StringSeparatedByCommaFromNumber(m_values[i]);
                Utils.FixTextScale(sceneObject);
            }
        }

        protected override void ShowIntroScene(StartParams startParams, BonusLevelResponse response)
		{
			// No earlier picks means a fresh start, so the intro popup shows; a resumed round
			// skips the popup and becomes touchable.
			if (response.icons == null)
			{
				PopupRound.ShowIntroScene();
				SoundManager.Play("bg_music_start_popup", true, false);
			}
			else
			{
				SetRoundTouchable(true);
			}
		}

		protected override void AfterCloseStartPopup(object sender, EventArgs eventArgs)
		{
            SoundManager.Stop("bg_music_start_popup");
            SoundManager.Play("bg_music", true, false);

			// Entering the anim state here starts the robber loop that AnimationManFinished keeps
			// going.
			m_manSceneObject.StateMachine.PostEvent(new ParamEvent<FastString>(m_manState.Id));
		}

		protected override void AfterAddFinishPopup(object sender, SceneObject scene)
		{
			// Moves the robber to its empty state once the finish popup is added.
			m_manSceneObject.StateMachine.PostEvent(new ParamEvent<FastString>("empty"));
		}

		private int GetIndexSafe(int amount)
		{
			// Returns -1 for an amount that is not among the values.
			for (var i = 0; i < m_values.Count; i++)
			{
				if (m_values[i] == amount)
				{
					return i;
				}
			}

			return -1;
		}

		public override void Dispose()
		{
			// Removes the robber handlers added in Create before base disposal.
			m_manState.EnterAction.Done -= AnimationManFinished;
			m_manState.EnterAction.Beginning -= AnimationManStart;
			base.Dispose();
		}
	}
}
