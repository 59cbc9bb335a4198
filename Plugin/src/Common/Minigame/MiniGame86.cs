/*
 * Runs a pick-the-item garden bonus. An intro pick sets the number of lives, then each garden pick
 * from the server response becomes a win, boost or lose message for the scene.
 * ConvertResponceToMessage hands each response to the Converter delegate, which starts at Intro
 * and becomes Garden after the intro; restore goes straight to Garden and rebuilds the counters
 * from the response's icon lists. _step, _fails, _stepValues and _selectedItems persist across
 * calls and feed the progress backgrounds, heart indexes and the final dimming of unpicked items.
 * When the bonus closes, the game ends on the EndWin round if seven steps were reached and on
 * EndLose otherwise.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using MinigameEngine;
using Evtero;
using Evtero.Scene;
using Evtero.SceneV2;
using MinigameEngine.Core.Messaging;
using MinigameEngine.Infrastructure.Messaging;
using Slots.Common.Plugin.Model;
using Slots.Common.Plugin;
using Evtero.Actions;
using Plugin.MiniGame;
using ValvoRix.Infrastructure;
using ValvoRix.Infrastructure.Helpers;
using Evtero.SceneV2.Widgets;
using BrivaRix.Common.Utils;

namespace Plugin.Common.Minigame
{
	class MiniGame86 : MiniGamePluginV3
	{
		/// <summary>
		/// Phase handler for the next response: Intro from the constructor, then Garden once the
		/// intro is consumed or after a restore.
		/// </summary>
		private Func<BonusLevelResponse, IEnumerable<IMessageCore>> Converter;

		private static class Rounds
		{
			public const int Intro = 0;
			public const int Garden = 1;
			public const int EndWin = 2;
			public const int EndLose = 3;
		}

		private const int STEP_COUNT = 7;
		private const int GARDEN_ITEMS_COUNT = 15;
		private const int BOOST_MULTIPLIER = 2;
		private const int WIN_REWARD = 1;
		/// <summary>
		/// Subtracted from _lives before lives go to the scene, so 5 lives are sent as 3.
		/// </summary>
		private const int LIVES_OFFSET = 2;

		private const string StepValueKey = "StepValue";
		private const string HeartIndexKey = "HeartIndex";
		private const string SelectedIndexesKey = "selectedIndexes";
		private const string SelectedStatesKey = "selectedStates";
		private const string WinTypeKey = "WinType";
		private const string BgStateKey = "BgState";
		private const string DefaultBgState = "default";

		private const string ItemPattern = "item_{0}";

		private const string DimWinState = "dim_win";
		private const string DimLoseState = "dim_lose";
		private const string DimBoostState = "dim_boost";
		private const string DimStatesKey = "DimStates";
		private const string DimItemsKey = "DimItems";

		private const string LivesKey = "Lives";
		private const string StepIndexesKey = "StepIndexes";
		private const string StepValuesKey = "StepValues";

		private const string LoseState = "lose";
		private const string WinState = "win";
		private const string BoostState = "boost";

		private const string ResetParticleKey = "ResetParticle";
		private const string ParticleWinKey = "particle_win";
		private const string ParticleBoostKey = "particle_boost";
		private const string ParticleLoseKey = "particle_lose";

		private int _lives;
		private int _fails;
		private int _step;

		/// <summary>
		/// True once _step reaches STEP_COUNT (7); it selects EndWin over EndLose and "win" over
		/// "lose" for WinType.
		/// </summary>
		private bool IsBigWin { get { return _step >= STEP_COUNT; } }
		private string WinType { get { return IsBigWin ? WinState : LoseState; } }

		/// <summary>
		/// -1 means no checkpoint has been reached; otherwise it indexes _progressCheckpoints, so
		/// steps 2, 4 and 6 give 0, 1 and 2 and the backgrounds "win0", "win1" and "win2".
		/// </summary>
		private int _progressStep = -1;
		private readonly List<int> _progressCheckpoints = new List<int> { 2, 4, 6 };

		private List<int> _stepValues = new List<int>();
		private readonly List<int> _selectedItems = new List<int>();

		public MiniGame86(GameService gameService, StartParams startParams) :
			base(1, 86, gameService, startParams)
		{
			Converter = Intro;
		}

		protected override IEnumerable<IMessageCore> ConvertResponceToMessage(BonusLevelResponse response, int localSelection)
		{
			return Converter(response);
		}

		/// <summary>
		/// Doubles every step value in place, so [10, 20, 30] becomes [20, 40, 60]; boosts
		/// compound, and two boosts give ×4.
		/// </summary>
		private void ChangeStepValues()
		{
			for (int i = 0; i < _stepValues.Count; i++)
				_stepValues[i] *= BOOST_MULTIPLIER;
		}

		protected override INextRoundMessage CreateRestoreMessages(BonusLevelResponse bonusMessage)
		{
			Converter = Garden;
			_lives = bonusMessage.GetAdditionalValue("LIVES", 0);

			// Without additionalIcons there are no earlier picks to replay, so the garden starts
			// fresh.
			if (bonusMessage.additionalIcons == null)
			{
				return new NextRoundMessage(Rounds.Garden, GetStartGardenMessage(bonusMessage));
			}

			// Sorted ascending, as in GetStartGardenMessage, so the step indexes follow the same
			// order as in live play.
			_stepValues = bonusMessage.values.OrderBy(x => x).ToList();
			var stepIndexes = Enumerable.Range(0, _stepValues.Count);

			var selectedIndexes = new List<int>();
			var selectedStates = new List<string>();

			// Replays each earlier pick, with additionalIcons[i] as the outcome of icons[i]: 1 is
			// a win, above 1 a boost, anything else a lose. This is the rule Garden uses, so the
			// counters end where live play would leave them. additionalIcons must be at least as
			// long as icons.
			for (int i = 0; i < bonusMessage.icons.Count; i++)
			{
				int index = bonusMessage.icons[i];
				int add = (int)bonusMessage.additionalIcons[i];

				selectedIndexes.Add(index);
				_selectedItems.Add(index);

				if (add == 1)
				{
					selectedStates.Add(WinState);
					_step++;
				}
				else if (add > 1)
				{
					selectedStates.Add(BoostState);
					ChangeStepValues();
				}
				else
				{
					selectedStates.Add(LoseState);
					_fails++;
				}
			}

			// Scans from the highest checkpoint down and keeps the first one reached, so _step 5
			// gives index 1 (checkpoint 4).
			for (int i = _progressCheckpoints.Count - 1; i >= 0; i--)
			{
				if (_step >= _progressCheckpoints[i])
				{
					_progressStep = i;
					break;
				}
			}

			const int RestoreGardenParameters = 9;
			var restoreMessage = new RoundMessage
			{
				Result = (MessageResult)RestoreGardenParameters
			};
			restoreMessage.SetValue(LivesKey, _lives - LIVES_OFFSET);
			restoreMessage.SetValue(SelectedIndexesKey, selectedIndexes);
			restoreMessage.SetValue(SelectedStatesKey, selectedStates);
			restoreMessage.SetValue(StepIndexesKey, stepIndexes);
			restoreMessage.SetValue(StepValuesKey, _stepValues);
			// Lost hearts are the top _fails slots: 5 lives and 2 fails give [3, 4], the same
			// indexes Garden sends one at a time as 4 and then 3.
			restoreMessage.SetValue(HeartIndexKey, Enumerable.Range(_lives - _fails, _fails).ToList());
			restoreMessage.SetValue(StepValueKey, _step);
			restoreMessage.SetValue(BgStateKey, _progressStep < 0 ? DefaultBgState : WinState + _progressStep);
			restoreMessage.Picks = GARDEN_ITEMS_COUNT;
			restoreMessage.SelectionArgs = new SelectionEventArgs(selectedIndexes);
			// Queued for replay; the returned restart round has PlayStartAnimation off.
			RestoreMessages.Add(restoreMessage);

			const int RestoreRestartParameters = 10;
			RoundMessage restartRound = new RoundMessage
			{
				Result = (MessageResult)RestoreRestartParameters
			};

			return new NextRoundMessage(Rounds.Garden, restartRound)
			{
				PlayStartAnimation = false
			};
		}

		private IEnumerable<IMessageCore> Intro(BonusLevelResponse response)
		{
			// The value of the intro icon the player picked becomes the lives count.
			_lives = response.icons[response.userSelection];

			yield return new RoundMessage
			{
				Result = MessageResult.PlayAnimation,
				AllValues = response.icons.Cast<object>(),
				SelectionArgs = GetSelectionArgs(response.userSelection)
			};

			yield return new NextRoundMessage(Rounds.Garden, GetStartGardenMessage(response));

			// This runs only when the engine enumerates past the second yield, so Converter stays
			// Intro until both intro messages have been taken.
			Converter = Garden;
		}

		private IEnumerable<IMessageCore> Garden(BonusLevelResponse response)
		{
			var message = new RoundMessage();
			
			_selectedItems.Add(response.userSelection);
			// The outcome comes from the first of response.values: 1 is a win, above 1 a boost,
			// and 0 or less a lose.
			bool isWin = response.values.First() == WIN_REWARD;
			bool isBoost = response.values.First() > WIN_REWARD;

			if (isWin)
			{
				_step++;
				message.Result = MessageResult.PlayAnimation;
				message.SetValue(StepValueKey, _step);
				message.DynamicActions.Add(ResetParticleKey, ResetParticle(ParticleWinKey));
			}
			else if (isBoost)
			{
				ChangeStepValues();
				message.Result = MessageResult.StepValuesChanged;
				message.SetValue(StepValueKey, _step);
				message.SetValue(StepIndexesKey, Enumerable.Range(0, _stepValues.Count));
				message.SetValue(StepValuesKey, _stepValues);
				message.DynamicActions.Add(ResetParticleKey, ResetParticle(ParticleBoostKey));
			}
			else
			{
				_fails++;
				message.Result = MessageResult.ShowAllValues;
				// Hearts count down from the top: with 5 lives the first fail sends index 4.
				message.SetValue(HeartIndexKey, _lives - _fails);
				message.DynamicActions.Add(ResetParticleKey, ResetParticle(ParticleLoseKey));
			}

			message.SelectionArgs = GetSelectionArgs(response.userSelection);

			yield return message;

			// Only a win can move _step, and the background updates only when _step lands exactly
			// on a checkpoint.
			if (isWin && _progressCheckpoints.Contains(_step))
			{
				_progressStep++;
				yield return GetProgressStepMessage();
			}

			// Once the server closes the bonus, pending messages are stopped and cleared, then
			// unpicked items are dimmed, then the finish round follows.
			if (BonusGameState == BonusState.Closed)
			{
				StopMessagesQueue(true);
				ClearMessagesQuery();

				yield return GetFinalMessage(response);

				var finishMessage = GetFinishMessage(response, GetFormula(response));
				finishMessage.SetValue(WinTypeKey, WinType);
				yield return new NextRoundMessage(IsBigWin ? Rounds.EndWin : Rounds.EndLose, finishMessage);
			}
		}

		private IRoundMessage GetProgressStepMessage()
		{
			const int UpdateBgParameters = 6;
			var message = new RoundMessage
			{
				Result = (MessageResult)UpdateBgParameters
			};
			message.SetValue(BgStateKey, WinState + _progressStep);
			return message;
		}

		/// <summary>
		/// Deferred action: it looks up the scene object by id when it runs and resets every
		/// ParticleSceneObject found under it.
		/// </summary>
		private AbstractAction ResetParticle(string particleId)
		{
			return new FuncAction(() =>
			{
				var sceneObject = MiniGameEngine.CurrentRound.Scene.FindById<SceneObject>(particleId);
				foreach (var particle in sceneObject.FindByType<ParticleSceneObject>())
					particle.Reset();
			}, true);
		}

		private IMessageCore GetFinalMessage(BonusLevelResponse response)
		{
			var dimStates = new List<string>();
			var dimItems = new List<string>();

			// Only positions never picked are dimmed, and each gets its state by the 1 / above 1 /
			// otherwise rule: position 3 with value 2 gives "item_3" and "dim_boost".
			foreach (Icon icon in response.zIcons)
			{
				if (!_selectedItems.Contains(icon.position))
				{
					dimItems.Add(string.Format(ItemPattern, icon.position));
					dimStates.Add(icon.value == WIN_REWARD ? DimWinState : icon.value > WIN_REWARD ? DimBoostState : DimLoseState);
				}
			}

			const int FinishGardenParameters = 8;
			var message = new RoundMessage
			{
				Result = (MessageResult)FinishGardenParameters
			};
			message.SetValue(DimStatesKey, dimStates);
			message.SetValue(DimItemsKey, dimItems);
			return message;
		}

		private IRoundMessage GetStartGardenMessage(BonusLevelResponse response)
		{
			// Also resets _stepValues, so both the intro and a restore without picks start from
			// the server's sorted values.
			_stepValues = response.values.OrderBy(x => x).ToList();
			var stepIndexes = Enumerable.Range(0, _stepValues.Count);

			const int StartGardenParameters = 7;
			var message = new RoundMessage
			{
				Result = (MessageResult)StartGardenParameters,
				Picks = GARDEN_ITEMS_COUNT
			};
			message.SetValue(LivesKey, _lives - LIVES_OFFSET);
			message.SetValue(StepIndexesKey, stepIndexes);
			message.SetValue(StepValuesKey, _stepValues);
			return message;
		}
	   
		protected override void OnRoundLoaded(object sender, EventArgs e)
		{
			base.OnRoundLoaded(sender, e);

			// When a round loads after the bonus has closed, "sound_main" is muted if the scene
			// has it.
			if (BonusGameState == BonusState.Closed)
			{
				var soundObject = Scene.FindById<SceneObject>("sound_main");
				if (soundObject != null)
				{
					soundObject.PostStateMachineEventAsync("mute");
				}
			}
		}

		/// <summary>
		/// The multiplier is win over bet: 500 won on a bet of 50 reads "10 X 50 = 500".
		/// totalbet is a double, so fractions such as 1.5 are kept.
		/// </summary>
		private string GetFormula(BonusLevelResponse response)
		{
			return String.Format("{0} X {1} = {2}",
				StringFormater.StringSeparatedByCommaFromNumber(response.totalWin / response.totalbet),
				StringFormater.StringSeparatedByCommaFromNumber(response.totalbet),
				StringFormater.StringSeparatedByCommaFromNumber(response.totalWin));
		}
	}
}
