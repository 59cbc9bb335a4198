/*
 * Variant of the feature manager in which the bet list holds bet-multiplier features and the
 * "lines" value carries the bet amount from the last spin. BetMultiplier candidates become the
 * selectable list and Bet candidates go to a separate list. Multiplier returns LinesCount, and the
 * maximum lines are fixed to the last spin's bet value. While a gift spin is pending, the
 * FeatureValue getter moves the index to the gift multiplier and moves it back on a later read,
 * using the values IsGiftFreeSpins records.
 */
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json;
using Slots.Common;
using Slots.Common.Helpers;
using Slots.Common.Lobby.Model.Games;
using Slots.Common.Plugin.Model;
using System;

namespace Plugin.VideoSlot
{
    public class MultiplierManager : GameFeatureManager
    {
        public MultiplierManager(int subGameId, StartGameResponse startConfig, GameSession gameSession, IEventAggregator eventAggregator)
            : base(subGameId, startConfig, gameSession, eventAggregator, 1)
        {
        }

        public override void SetMaxLines()
        {
            // Here "max lines" means choosing the highest unlocked multiplier.
            SetMaxFeature();
        }

        public long GetMaxMultiplier
        {
            get { return 0; }
        }

        protected override void AddGameFeatures(GameFeature feature)
        {
            var betMl = feature as BetMultiplier;

            if (betMl != null)
            {
                _availableBets.Add(betMl);
            }

            var bet = feature as Bet;

            if (bet != null)
            {
                _betFeaturesByLevelId.Add(bet);
            }
        }

        public override int BetId
        {
            get
            {
                // Uses the multiplier's index to look into the Bet list as well, and returns that
                // entry's levelId.
                return _betFeaturesByLevelId[FeatureIndex].levelId;
            }
        }

        public override long MaxBetValue
        {
            get
            {
                // The result is the highest unlocked multiplier times the fixed bet amount.
                // Example: a multiplier of 5 with _maxLines 100 gives 500. An index past the end
                // falls back to the last multiplier.
                var availableMaxBetIndex = GetMaxFeatureIndex();
                var availableMaxLuneIndex = availableMaxBetIndex;

                return ((_availableBets.Count > availableMaxLuneIndex ? _availableBets[availableMaxLuneIndex].value : _availableBets.Last().value) * _maxLines);
            }
        }

        private readonly List<GameFeature> _betFeaturesByLevelId = new List<GameFeature>();

        public override int Multiplier
        {
            get { return LinesCount; }
        }

        public override int BetMultiplierId
        {
            // The base BetId is the id of the currently selected multiplier feature.
            get { return base.BetId; }
        }

        /// <summary>
        /// Returns actual win multiplier. If next spin from gift, sets FeatureIndex to real multiplier
        /// </summary>
        public override int FeatureValue
        {
            get
            {
                var featureValue = base.FeatureValue;

                // Example: the player is on index 2 and the gift multiplier 3 sits at index 0. The
                // first read saves 2, moves to 0 and returns 3. Once the gift clears, the next
                // read restores 2.
                if (_isNextWillBeGift)
                {
                    // The index is saved only once per gift, so repeated reads do not overwrite it
                    // with the gift index.
                    if (!_isDirty)
                    {
                        _oldFeatureIndex = FeatureIndex;
                    }

                    if (_isFreeSpins)
                    {
                        for (int i = 0; i < _availableBets.Count; i++)
                        {
                            if (_availableBets[i].value == _betMultiplier)
                            {
                                FeatureIndex = Math.Min(i, GetMaxFeatureIndex());
                                featureValue = _betMultiplier;
                                break;
                            }
                        }
                    }

                    // After a gift, the getter restores the saved index on a later read; each
                    // FeatureIndex set saves to the session and raises an event, so this getter
                    // has side effects.
                    _isDirty = true;
                }
                else if (_isDirty)
                {
                    _isDirty = false;
                    FeatureIndex = _oldFeatureIndex;
                    featureValue = base.FeatureValue;
                }

                return featureValue;
            }
        }

        /// <summary>
        /// Reads the multiplier, not the bet, from the result. It also records whether any free
        /// spins remain, because FeatureValue moves the index only in that case.
        /// </summary>
        public override bool IsGiftFreeSpins(SpinResult spinResult)
        {
            if (spinResult != null)
            {
	            _isNextWillBeGift = spinResult.nextSpinWillBeGift;
	            _isFreeSpinsFromGift = spinResult.giftFreeSpins > 0;
                _giftFeatureValue = (int) spinResult.betMultiplier.value;
                _isFreeSpins = spinResult.totalFreeSpins > 0;
                _betMultiplier = _giftFeatureValue;

                return _isNextWillBeGift;
            }
 
            return false;
        }

        private bool _isDirty;
        private int _oldFeatureIndex;
        private bool _isFreeSpins;
        private int _betMultiplier;

        protected override void SetFeatureDataFromStartGameResponse(StartGameResponse startConfig)
        {
            // Needs lastSpinResult and its bet. The setter clamps against _maxLines, which
            // SetMaxLines has already set to this same value.
            LinesCount = (int)startConfig.lastSpinResult.bet.value;

            if (startConfig.lastSpinResult != null && startConfig.lastSpinResult.betMultiplier != null)
            {
                var multiplier = startConfig.lastSpinResult.betMultiplier;

                // If the multiplier id is not found, the index keeps its current value.
                for (var i = 0; i < _availableBets.Count; i++)
                {
                    if (_availableBets[i].id != multiplier.id)
                    {
                        continue;
                    }

                    FeatureIndex = Math.Min(i, GetMaxFeatureIndex());

                    break;
                }

                if (_isNextWillBeGift)
                {
                    _giftFeatureValue = (int)startConfig.lastSpinResult.betMultiplier.value;
                }
            }
        }

        protected override void SetMaxLines(StartGameResponse startConfig)
        {
            // The limit comes from the last spin's bet value instead of the response's line count.
            _maxLines = (int)startConfig.lastSpinResult.bet.value;
        }

        public override void FixFeature()
        {
            // Only the multiplier is stepped down. The lines, which carry the bet amount, are
            // never changed here.
            while (FeatureIndex > 0)
            {
                if (ValidateBet())
                {
                    break;
                }

                FeatureIndex--;
            }
        }

        public override int MaxLinesCount
        {
            get
            {
                // Ignores the level-unlocked line entries, so the limit stays at the value taken
                // at start.
                return _maxLines;
            }
        }
    }
}
