/*
 * Keeps one sub-game's bet choice and line count. The bet choice is an index into a list ordered
 * by level, and both values are clamped to what the session's current level unlocks. The
 * constructor groups the start response's features by level, takes one line entry and one bet
 * candidate per level, lets the subclass filter the bets, sorts them, and then restores the last
 * spin's choice. Every set of LinesCount or FeatureIndex writes both values into the session's
 * per-sub-game dictionaries and publishes BetInfoChanged. A level change publishes it again. While
 * gift flags are set, the getters report the gift value and the maximum lines.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Slots.Common;
using Slots.Common.Lobby.Model.Games;
using Slots.Common.Plugin.Model;
using static Plugin.Common.Slot.Events.BetEvents;

namespace Plugin.VideoSlot
{
    public abstract class GameFeatureManager : IDisposable
    {
        private readonly IEventAggregator _eventAggregator;

        protected abstract void AddGameFeatures(GameFeature feature);

        private int _lineStep;

        public int LineStep
        {
            get { return _lineStep; }
            set { _lineStep = value; }
        }

        public virtual int LinesCount
        {
            // While a gift spin is pending, reads return the maximum whatever was stored.
            get { return _isNextWillBeGift ? MaxLinesCount : _linesCount; }
            set
            {
                // The setter clamps to MaxLinesCount, rounds down to a multiple of LineStep and
                // turns zero into the maximum. Example: with a maximum of 20 and a step of 5,
                // setting 13 stores 10 and setting 3 stores 20. LineStep must not be zero.
                if (value > MaxLinesCount)
                {
                    value = MaxLinesCount;
                }

                var reminder = value % LineStep;
                _linesCount = value - reminder;

                if (_linesCount == 0)
                {
                    _linesCount = MaxLinesCount;
                }

                // The current bet index is saved together with the lines, so the session always
                // holds a matching pair.
                _gameSession.LastGameBetIndexes[_subGameId] = _featureIndex;
                _gameSession.LastGameLinesCounts[_subGameId] = _linesCount;
                OnBetInfoChanged();
            }
        }

        public void SetStaticLinesMode(bool mode)
        {
            _staticLinesMode = mode;
        }

        public int PrevLinesCount
        {
            // Only SetLinesCount updates this value.
            get { return _prevLinesCount; }
        }

        public GameFeature Feature
        {
            get { return _availableBets[FeatureIndex]; }
        }

        public virtual int BetId
        {
            get { return _availableBets[FeatureIndex].id; }
        }

        public virtual int FeatureValue
        {
            get
            {
                // The gift value applies both before a gift spin and during free spins that came
                // from a gift.
                return (_isNextWillBeGift || _isFreeSpinsFromGift) ? _giftFeatureValue : (int)_availableBets[FeatureIndex].value;
            }
        }

        public int FeatureLevel
        {
            get { return _availableBets[FeatureIndex].levelId; }
        }

        public virtual long MaxBetValue
        {
            get
            {
                // If nothing is unlocked (index -1), or the index is past the end, this falls back
                // to the last bet's value.
                var availableMaxBetIndex = GetMaxFeatureIndex();

                return availableMaxBetIndex >= 0 && _availableBets.Count > availableMaxBetIndex
                    ? _availableBets[availableMaxBetIndex].value
                    : _availableBets.Last().value;
            }
        }

        public long TotalFeatureValue
        {
            // The long cast keeps the product from overflowing int. Example: 1000 per line on 25
            // lines gives 25000.
            get { return FeatureValue * ((long)LinesCount); }
        }

        public int MinFeature
        {
            get { return (int)_availableBets[0].value; }
        }

        public long MaxFeatureValue
        {
            get
            {
                // Needs at least one unlocked bet, because an index of -1 would fail here.
                var pMaxBet = _availableBets[GetMaxFeatureIndex()].value;

                return pMaxBet * MaxLinesCount;
            }
        }

        private int _subGameId;
        private GameSession _gameSession;

        protected int _maxLines;
        private readonly List<GameFeature> _availableLines;

        protected readonly List<GameFeature> _availableBets;

        private int _prevLinesCount;
        protected int _linesCount;

        private bool _staticLinesMode;

        protected bool _isNextWillBeGift;
        protected int _giftFeatureValue;

        public virtual int Multiplier
        {
            get { return 1; }
        }

        public virtual int BetMultiplierId
        {
            get { return 1; }
        }

        private int _featureIndex;
        protected bool _isFreeSpinsFromGift;

        protected virtual int FeatureIndex
        {
            get { return _featureIndex; }
            // The setter does no range check. Callers clamp with GetMaxFeatureIndex before
            // setting.
            set
            {
                _featureIndex = value;

                _gameSession.LastGameBetIndexes[_subGameId] = _featureIndex;
                _gameSession.LastGameLinesCounts[_subGameId] = _linesCount;

                OnBetInfoChanged();
            }
        }

        public virtual int MaxLinesCount
        {
            get
            {
                // The result is the smaller of the highest unlocked line entry and the start
                // response's limit. Example: an unlocked entry of 25 with _maxLines 20 gives 20.
                var availableMaxLineIndex = GetMaxLinesIndex();

                return Math.Min(((int)_availableLines[availableMaxLineIndex].value), _maxLines);
            }
        }

        private void GameSession_LevelChanged(int obj)
        {
            OnBetInfoChanged();
        }

        private bool IsFreeSpins(StartGameResponse startConfig)
        {
            return startConfig.lastSpinResult != null && startConfig.lastSpinResult.freeSpins > 0;
        }

        protected virtual void SetMaxLines(StartGameResponse startConfig)
        {
            _maxLines = startConfig.linesCount;
        }

        protected virtual void SetFeatureDataFromStartGameResponse(StartGameResponse startConfig)
        {
            // Looks for the last spin's bet by id. If no bet matches, the index keeps its current
            // value. The lines are then clamped to the current maximum.
            if (startConfig.lastSpinResult != null && startConfig.lastSpinResult.bet != null)
            {
                var bet = startConfig.lastSpinResult.bet;

                for (var i = 0; i < _availableBets.Count; i++)
                {
                    if (_availableBets[i].id != bet.id)
                    {
                        continue;
                    }

                    FeatureIndex = Math.Min(i, GetMaxFeatureIndex());

                    break;
                }

                LinesCount = Math.Min(startConfig.lastSpinResult.linesCount, MaxLinesCount);
                _isNextWillBeGift = startConfig.lastSpinResult.nextSpinWillBeGift;
                _isFreeSpinsFromGift = startConfig.lastSpinResult.giftFreeSpins > 0;

                if (_isNextWillBeGift)
                {
                    _giftFeatureValue = (int)startConfig.lastSpinResult.bet.value;
                }
            }
            else
            {
                // With no previous bet, the first bet and the maximum lines are chosen.
                FeatureIndex = 0;
                LinesCount = MaxLinesCount;
            }
        }

        public virtual bool IsGiftFreeSpins(SpinResult spinResult)
        {
            // A null result leaves every flag unchanged and returns false. A non-null result must
            // carry a bet.
            if (spinResult != null)
            {
                _isNextWillBeGift = spinResult.nextSpinWillBeGift;
                _isFreeSpinsFromGift = spinResult.giftFreeSpins > 0;
                _giftFeatureValue = (int)spinResult.bet.value;

                return _isNextWillBeGift;
            }

            return false;
        }

        public void SetGiftFlags(int value, bool flag)
        {
            _isNextWillBeGift = flag;
            _isFreeSpinsFromGift = flag;
	        _giftFeatureValue = value;
        }

        public void SetLinesCount(int count)
        {
            // The previous value is the effective count, which can be the gift maximum.
            _prevLinesCount = LinesCount;
            LinesCount = Math.Min(count, MaxLinesCount);
        }

        public void SetFeatureValue(int bet)
        {
            // If no bet has exactly this value, index 0 is used. Example: values {10,50,100} give
            // index 1 for 50 and index 0 for 70. The result is then clamped to the unlocked range.
            var index = 0;

            for (var i = 0; i < _availableBets.Count; i++)
            {
                if ((int)_availableBets[i].value != bet)
                {
                    continue;
                }

                index = i;
                break;
            }

            FeatureIndex = Math.Min(index, GetMaxFeatureIndex());
        }

        public void IncreaseLines()
        {
            // Past the top, the count wraps to one step. Example: with a maximum of 20 and a step
            // of 5, 15 goes to 20 and 20 goes to 5.
            if (_linesCount < MaxLinesCount && LinesCount + LineStep <= MaxLinesCount)
            {
                LinesCount += LineStep;
            }
            else
            {
                LinesCount = LineStep;
            }
        }

        public void DecreaseLines()
        {
            // At one step or below, the count wraps to the maximum. This compares the stored
            // count, not the gift-adjusted one.
            if (_linesCount > LineStep)
            {
                LinesCount -= LineStep;
            }
            else
            {
                LinesCount = MaxLinesCount;
            }
        }

        private void OnBetInfoChanged()
        {
            _eventAggregator.SendMessage<BetInfoChanged>( new BetInfoChanged
            {
                IsMaxBet = (FeatureIndex == GetMaxFeatureIndex()),
                IsMaxLines = LinesCount == MaxLinesCount,
            }, null);
        }

        public virtual void SetMaxLines()
        {
            LinesCount = MaxLinesCount;
        }

        public virtual void MaxBet()
        {
            FeatureIndex = GetMaxFeatureIndex();
        }

        public void IncreaseFeature()
        {
            // Past the highest unlocked bet, the index wraps to 0.
            if (FeatureIndex < GetMaxFeatureIndex())
            {
                FeatureIndex++;
            }
            else
            {
                FeatureIndex = 0;
            }
        }

        public void DecreaseFeature()
        {
            if (FeatureIndex > 0)
            {
                FeatureIndex--;
            }
            else
            {
                FeatureIndex = GetMaxFeatureIndex();
            }
        }

        public void SetMaxFeature()
        {
            FeatureIndex = GetMaxFeatureIndex();
        }

        public int GetLevelNeededToUnlock(int preferableLinesCount)
        {
            // Returns the level of the first line entry, in ascending level order, whose value
            // reaches the request, or -1 if none does.
            foreach (var line in _availableLines)
            {
                if (line.value >= preferableLinesCount)
                {
                    return line.levelId;
                }
            }

            return -1;
        }

        public bool ValidateBet()
        {
            return _gameSession.CurrentCoins >= TotalFeatureValue;
        }

        public virtual void FixFeature()
        {
            // Steps the bet down until it is affordable or reaches index 0.
            while (FeatureIndex > 0)
            {
                if (ValidateBet())
                {
                    break;
                }

                FeatureIndex--;
            }

            if (!ValidateBet() && !_staticLinesMode)
            {
                // If the bet is still too high, lowers the lines to what the coins cover, but
                // never below one step. Example: 90 coins at 10 per line with a maximum of 20
                // gives 9, which the setter rounds to 5 when the step is 5. FeatureValue must not
                // be zero.
                LinesCount = Math.Max(LineStep, Math.Min((int)_gameSession.CurrentCoins / FeatureValue, MaxLinesCount));
            }
        }

        public void UpdateFeature()
        {
            // Writes the field directly, which skips the session save and the BetInfoChanged
            // message.
            _featureIndex = GetMaxFeatureIndex();
        }

        protected int GetMaxFeatureIndex()
        {
            var pLevel = _gameSession.CurrentLevel;

           var availableBetsCount  = 0;

            // Counts the leading bets whose level is at most the current level and stops at the
            // first locked one. The answer is correct only because _availableBets is sorted by
            // level. Example: levels {1,3,7} at level 5 give index 1, and a first bet that is
            // locked gives -1.
            for (; availableBetsCount < _availableBets.Count; availableBetsCount++)
            {
                if (_availableBets[availableBetsCount].levelId <= pLevel)
                {
                    continue;
                }

                break;
            }

            return availableBetsCount - 1;
        }

        protected int GetMaxLinesIndex()
        {
            var pLevel = _gameSession.CurrentLevel;
            var availableLinesCount = 0;

            // Works the same way on the line entries, which are built in ascending level order.
            for (; availableLinesCount < _availableLines.Count; availableLinesCount++)
            {
                if (_availableLines[availableLinesCount].levelId <= pLevel)
                {
                    continue;
                }
                break;
            }

            return availableLinesCount - 1;
        }

        protected GameFeatureManager(int subGameId, StartGameResponse startConfig, GameSession gameSession, IEventAggregator eventAggregator, int lineStep)
        {
            _gameSession = gameSession;
            _eventAggregator = eventAggregator;
            _subGameId = subGameId;
            // SetMaxLines runs before the features are read, because the restore step at the end
            // relies on MaxLinesCount.
            _linesCount = 1;
            _lineStep = lineStep;

            _availableLines = new List<GameFeature>();
            _availableBets = new List<GameFeature>();

            SetMaxLines(startConfig);

            // The SortedList keeps the levels ascending, and that sets the order of
            // _availableLines.
            var levels = new SortedList<int, List<GameFeature>>();

            for (var index = 0; index < startConfig.availableBets.Length; index++)
            {
                var feature = startConfig.availableBets[index];

                if (feature == null)
                {
                    continue;
                }

                List<GameFeature> features;

                if (!levels.TryGetValue(feature.levelId, out features))
                {
                    features = new List<GameFeature>();

                    levels.Add(feature.levelId, features);
                }

                features.Add(feature);
            }

            foreach (var levelItem in levels)
            {
                // Sorts each level's features by value, ascending.
                levelItem.Value.Sort((first, second) =>
                {
                    if (first.value < second.value)
                    {
                        return -1;
                    }

                    if (first.value > second.value)
                    {
                        return 1;
                    }

                    return 0;
                });
            }

            foreach (var item in levels)
            {
                var list = item.Value;

                foreach (var line in list)
                {
                    // Every feature in this list shares its level, so only the lowest-value one
                    // becomes that level's line entry.
                    if (_availableLines.Exists(p => p.levelId == line.levelId))
                    {
                        continue;
                    }

                    _availableLines.Add(line);
                }

                var bet = list[0];

                if (bet.levelId == int.MaxValue && item.Key != int.MaxValue)
                {
                    var coppy = bet.Clone();

                    coppy.levelId = item.Key;
                    bet = coppy;
                }

                // The lowest-value feature of each level is offered as that level's bet, and the
                // subclass decides whether to keep it.
                AddGameFeatures(bet);
            }

            // Orders the bets by level so that GetMaxFeatureIndex can stop at the first locked
            // entry.
            _availableBets.Sort((first, second) =>
            {
                if (first.levelId < second.levelId)
                {
                    return -1;
                }

                if (first.levelId > second.levelId)
                {
                    return 1;
                }

                return 0;
            });

            // The restore goes through the setters, so it already saves to the session and
            // publishes messages during construction.
            SetFeatureDataFromStartGameResponse(startConfig);

            _gameSession.LevelChanged += GameSession_LevelChanged;
        }

        public void Dispose()
        {
            _gameSession.LevelChanged -= GameSession_LevelChanged;
        }
    }
}
