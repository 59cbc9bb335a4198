/*
 * Exposes the current Dos round to its screen by reading state pushed in separately: stage
 * parameters and a TRS controller through Initialize, the latest bet response, collect responses,
 * and currency info. Each property is computed on read, so it reflects whatever was last set.
 * Initialize must come first: several members dereference the stage parameters or the controller
 * without a null check, while the round counters fall back to 0.
 */
using System;
using System.Linq;

using Slots.Common.Lobby.Model.DOS;
using Slots.Common.Lobby.Model.Payments;

using BrivaRix.Common.Managers.TotalRewardSocial;

namespace BrivaRix.Common.Stages
{
    class DosDataProvider : IDosDataProviderInitializeble
    {
        private DosStageParams _stageParams;
        private DosBetResponse _betResponse;
        private DosCurrencyInfo _currencyInfo;
        private ITrsController _trsController;
        /// <summary>
        /// Fixed at 4 and returned by HistoryCapacity regardless of how many entries History
        /// actually holds.
        /// </summary>
        public const Int32 HISTORY_CAPACITY = 4;

        public void Initialize(DosStageParams stageParams, ITrsController trsController)
        {
            _stageParams = stageParams;
            _trsController = trsController;
        }

        public void SetBetResponse(DosBetResponse betResponse)
        {
            // Stored even when null, which clears the lose option and chosen card; DosLevelUpInfo
            // is only replaced by a non-null value, so it keeps the last one seen from either a
            // bet or a collect.
            _betResponse = betResponse;

            if (betResponse != null && betResponse.dosLevelUpInfo != null)
            {
                DosLevelUpInfo = betResponse.dosLevelUpInfo;
            }
        }

        public void SetCollectResponse(DOSCollectResponse collectResponse)
        {
            if (collectResponse != null && collectResponse.dosLevelUpInfo != null)
            {
                DosLevelUpInfo = collectResponse.dosLevelUpInfo;
            }
        }

        public void SetCurrencyInfo(DosCurrencyInfo currencyInfo)
        {
            _currencyInfo = currencyInfo;
        }

        #region IDosDataProvider implementation

        public Int32 CurrentRound
        {
            get
            {
                return _stageParams != null ? _stageParams.CurrentRound : 0;
            }
        }

        public Int32 RoundsCount
        {
            get
            {
                return _stageParams != null ? _stageParams.MaxRoundsAmount : 0;
            }
        }

        public String Token
        {
            get
            {
                return _stageParams.DosToken;
            }
        }

        public LoseOption LoseOption
        {
            get
            {
                if (_betResponse == null || _betResponse.loseOption == null)
                {
                    return null;
                }

                // A new object is built on every read, so changing it does not alter the stored
                // bet response.
                return new LoseOption
                {
                    loseType = _betResponse.loseOption.loseType,
                    coinsReward = _betResponse.loseOption.coinsReward,
                    rewardValue = _betResponse.loseOption.rewardValue,
                };
            }
        }

        public String ChosenCard
        {
            get
            {
                // Empty rather than null before any bet response has arrived.
                return _betResponse != null ? _betResponse.chosenCard : String.Empty;
            }
        }

        public Double OriginalWinAmount
        {
            get
            {
                return _stageParams.OriginalWinAmount;
            }
        }

        public Int32 HistoryCount
        {
            get
            {
                return _stageParams.History.Count;
            }
        }

        public String HistoryByIndex(Int32 index)
        {
            // ElementAt throws for an index outside 0 to HistoryCount minus 1.
            return _stageParams.History.ElementAt(index);
        }

        public Int32 HistoryCapacity
        {
            get
            {
                return HISTORY_CAPACITY;
            }
        }

        public Double RoundWinByIndex(Int32 index)
        {
            // Each round doubles the win: with an original win of 100, index 0 gives 200 and index
            // 2 gives 800.
            return OriginalWinAmount * Math.Pow(2.0, index + 1); // 2^(index + 1)
        }

        public DosLevelUpInfo DosLevelUpInfo
        {
            get;
            private set;
        }

        public Int32 TrsPoints
        {
            get
            {
                // The short-circuit leaves the controller untouched while currency info is absent;
                // otherwise the controller turns the cost into status points, and 0 is returned
                // when TRS is disabled.
                if (_currencyInfo != null && _trsController.IsEnabled)
                {
                    return _trsController.GetStatusPointsAmountForPurchase(_currencyInfo.cost);
                }
                
                return 0;
            }
        }
        #endregion
    }
}
