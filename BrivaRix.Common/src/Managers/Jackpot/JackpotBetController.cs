/*
 * Keeps the jackpot feature bet in line with a player's total bet. TryToSetTotalBet stores the
 * bet; when it is non-zero, lines are reset to the maximum, and the GameFeatureManager's feature
 * value is then stepped up or down until its total reaches the bet or hits a limit. The resulting
 * lines, feature value and total are sent as a BetAndLinesChanged message, even for a zero bet.
 */
using BrivaRix.Common.FeaturesChecker;
using static Plugin.Common.Slot.Events.BetEvents;
using Plugin.VideoSlot;
using Slots.Common;

namespace BrivaRix.Common.Managers.Jackpot
{
	public class JackpotBetController
	{
		private long _totalBet;
		private readonly GameFeatureManager _gameFeatureManager;
		private readonly IEventAggregator _eventAggregator;

		public JackpotBetController(
			GameFeatureManager gameFeatureManager,
			IEventAggregator eventAggregator)
		{
			_gameFeatureManager = gameFeatureManager;
			_eventAggregator = eventAggregator;
		}

		public void TryToSetTotalBet(long totalBet)
		{
			_totalBet = totalBet;
			SetJackpotBet();
		}

		private void SetJackpotBet()
		{
			if (_totalBet != 0)
			{
				// Lines are reset to the maximum first, so each adjustment starts from the same
				// line count whatever earlier calls left.
				_gameFeatureManager.SetMaxLines();

				if (_gameFeatureManager.TotalFeatureValue < _totalBet)
				{
					TryIncreaseFeature();
				}
				else
				{
					TryDecreaseFeature();
				}
			}
			UpdateFooter();
		}

		private void TryIncreaseFeature()
		{
			//TRY TO INCREASE FEATURE
			while (_gameFeatureManager.TotalFeatureValue < _totalBet)
			{
				// Stops at the feature cap, so the total can stay below the bet.
				if (_gameFeatureManager.TotalFeatureValue >= _gameFeatureManager.MaxFeatureValue)
				{
					break; // WE CAN'T INCREASE FEATURE BECAUSE MAX FEATURE VALUE REACHED
				}
				else
				{
					_gameFeatureManager.IncreaseFeature();
				}
			}
		}

		private void TryDecreaseFeature()
		{
			// Computed once from the line count at entry; at or below this total, lines are
			// removed instead of lowering the feature.
			var minDowngradeBet = _gameFeatureManager.MinFeature * _gameFeatureManager.LinesCount;

			//TRY TO DECREASE FEATURE
			while (_gameFeatureManager.TotalFeatureValue > _totalBet)
			{
				if (_gameFeatureManager.TotalFeatureValue <= minDowngradeBet
				    && _gameFeatureManager.LinesCount <= _gameFeatureManager.MaxLinesCount)
				{
					if (_gameFeatureManager.LinesCount == _gameFeatureManager.LineStep) // IT MEANS THAT WE SHOULD'T DECREASE FEATURE FURTHER
					{
						return;
					}
					_gameFeatureManager.DecreaseLines();
				}
				else
				{
					_gameFeatureManager.DecreaseFeature();
				}
			}

			// The decrease loop can step past the bet, so the total is raised back toward it where
			// the cap allows.
			if (_gameFeatureManager.TotalFeatureValue < _totalBet)
			{
				TryIncreaseFeature(); // TO BE SURE THAT TOTALBET > J20BET
			}
		}

		private void UpdateFooter()
		{
			_eventAggregator.SendMessage(new BetAndLinesChanged(_gameFeatureManager.LinesCount,
				_gameFeatureManager.FeatureValue, _gameFeatureManager.TotalFeatureValue));
		}
	}
}
