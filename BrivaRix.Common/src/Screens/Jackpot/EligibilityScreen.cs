/*
 * Shows, for one machine, the bet each jackpot pool needs and each pool's current prize, and
 * reports the bet the player picks. A caller passes bets, pools and the machine sub-type id
 * through UpdateEligibilityData, which redraws the icon, the bet labels and the prize labels;
 * UpdatePoolsData redraws only the prizes. OnInitialized wires the six buttons and fills two maps
 * from pool name to button and from pool name to prize label. Both Set methods write only the
 * names found in those maps, so OnInitialized must run before them. Picking a button raises
 * OnBetChosen, and the close and back actions both raise OnClosePressed.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using BrivaRix.Common.Managers.Jackpot;
using Evtero;
using Evtero.Content;
using Evtero.Events;
using Evtero.Scene;
using Evtero.SceneV2.Widgets;
using Evtero.Scene;
using Evtero.SceneV2.Widgets;
using Slots.Common.Utils;
using BrivaRix.Common.Screens.Popups;


namespace BrivaRix.Common.Screens.Jackpot
{
    [SceneResource(SCENE_FOLDER + "/" + SCENE_NAME, ScreenConstructor.SharedCM)]
    public partial class EligibilityScreen : Popup
    {
        #region Private constants
        private const string SCENE_FOLDER = @"Jackpot/Eligibility";
        private const string SCENE_NAME = @"sceneEligibilityPopup.object";
        private const string CLOSED_JACKPOT_TEXT = @"CLOSED";
        /// <summary>
        /// This bet is reported for any pool with no entry in _bets, and it is always the figure
        /// written on the No Jackpot button.
        /// </summary>
        private const int BET_WITHOUT_JACKPOT = 10000;
        #endregion

        #region Private Fields
        private IGameIconFactory _gameIconFactory;
        private int _machineSubTypeId;
        /// <summary>
        /// UpdateEligibilityData stores the caller's dictionary by reference instead of copying it,
        /// so later changes the caller makes to it show up in BetChosen and GetBetValue.
        /// </summary>
        private Dictionary<JackpotPoolName, long> _bets = new Dictionary<JackpotPoolName, long>();
        private List<JackpotPoolInfo> _jpPools = new List<JackpotPoolInfo>();
        private Dictionary<JackpotPoolName, Button> _betsButtons = new Dictionary<JackpotPoolName, Button>();
        private Dictionary<JackpotPoolName, TextSceneObject> _poolsValues = new Dictionary<JackpotPoolName, TextSceneObject>();
        #endregion

        #region Events 
        public event Action OnClosePressed;
        /// <summary>
        /// Carries the bet amount, not the pool name: if _bets holds Grand at 500, choosing Grand
        /// sends 500.
        /// </summary>
        public event Action<long> OnBetChosen;
        #endregion

        #region DI Init
        public EligibilityScreen(IHierarchicContentManager contentManager, IGameIconFactory gameIconFactory)
            : base(SCENE_FOLDER, SCENE_NAME, contentManager)
        {
            _gameIconFactory = gameIconFactory;
        }
        #endregion

        #region Public Methods
        public void UpdateEligibilityData(Dictionary<JackpotPoolName, long> bets, List<JackpotPoolInfo> jpPools, int machineSubTypeId)
        {
            _machineSubTypeId = machineSubTypeId;
            _bets = bets;
            _jpPools = jpPools;
            InitScreen();
        }

        public void UpdatePoolsData(List<JackpotPoolInfo> jpPools)
        {
            // Keeps the current bets and icon and rewrites only the prize labels.
            _jpPools = jpPools;
            SetJackpotPools();
        }
        #endregion

        #region Private Methods
        protected override void OnInitialized()
        {
            base.OnInitialized();
            // Each handler passes a fixed pool name to BetChosen, and the No Jackpot button maps
            // to JackpotPoolName.None.
            _btnUltimate.Clicked += () =>
            {
                BetChosen(JackpotPoolName.Ultimate);
            };
            _btnSuper.Clicked += () =>
            {
                BetChosen(JackpotPoolName.Super);
            };
            _btnGrand.Clicked += () =>
            {
                BetChosen(JackpotPoolName.Grand);
            };
            _btnMajor.Clicked += () =>
            {
                BetChosen(JackpotPoolName.Major);
            };
            _btnMinor.Clicked += () =>
            {
                BetChosen(JackpotPoolName.Minor);
            };
            _btnNoJackpot.Clicked += () =>
            {
                BetChosen(JackpotPoolName.None);
            };

            // Dictionary.Add throws on a duplicate key, so these maps are meant to be filled once
            // per instance.
            _betsButtons.Add(JackpotPoolName.Ultimate, _btnUltimate);
            _betsButtons.Add(JackpotPoolName.Super, _btnSuper);
            _betsButtons.Add(JackpotPoolName.Grand, _btnGrand);
            _betsButtons.Add(JackpotPoolName.Major, _btnMajor);
            _betsButtons.Add(JackpotPoolName.Minor, _btnMinor);
            _betsButtons.Add(JackpotPoolName.None, _btnNoJackpot);

            // None has no entry here, so the No Jackpot button gets no prize label and
            // SetJackpotPools skips it.
            _poolsValues.Add(JackpotPoolName.Ultimate, _coinsUltimate);
            _poolsValues.Add(JackpotPoolName.Super, _coinsSuper);
            _poolsValues.Add(JackpotPoolName.Grand, _coinsGrand);
            _poolsValues.Add(JackpotPoolName.Major, _coinsMajor);
            _poolsValues.Add(JackpotPoolName.Minor, _coinsMinor);
        }

        protected override void Dispose(bool disposing)
        {
            base.Dispose(disposing);
            ContentManager.DisposeIfNotNull();
        }

        private void InitScreen()
        {
            // SetIcon replaces the holder's icon each time, so repeated UpdateEligibilityData calls
            // show only the current machine.
            SetIcon();
            SetBetsValue();
            SetJackpotPools();
        }

        private void SetBetsValue()
        {
            foreach (JackpotPoolName poolName in Enum.GetValues(typeof(JackpotPoolName)))
            {
                if (_betsButtons.ContainsKey(poolName))
                {
                    // Uses the first text object under the button as its bet label, and First
                    // throws if the button has none. A pool missing from _bets gets an empty
                    // label.
                    _betsButtons[poolName].FindByType<TextSceneObject>().First().Text = GetBetValue(poolName);
                }
            }

            // This runs after the loop, so for None it replaces whatever GetBetValue wrote with
            // the constant.
            _btnNoJackpot.FindByType<TextSceneObject>().First().Text = BET_WITHOUT_JACKPOT.ToCommaSeparatedString();
        }

        private string GetBetValue(JackpotPoolName poolName)
        {
            if (!_bets.ContainsKey(poolName))
            {
                return string.Empty;
            }

            return _bets[poolName].ToCommaSeparatedString();
        }

        private void SetIcon()
        {
            _iconHolder.SetSingleChild(_gameIconFactory.GetMachineIcon(_machineSubTypeId, false));
        }

        private void SetJackpotPools()
        {
            foreach (JackpotPoolName poolName in Enum.GetValues(typeof(JackpotPoolName)))
            {
                if (_poolsValues.ContainsKey(poolName))
                {
                    _poolsValues[poolName].Text = GetPoolValue(poolName);
                }
            }
        }

        private string GetPoolValue(JackpotPoolName poolName)
        {
            // FirstOrDefault takes the first pool with this name and ignores any later pool with
            // the same name.
            var pool = _jpPools.FirstOrDefault(p => p.Name == poolName);

            // A missing pool and a closed pool both read CLOSED, while an open Major pool shows
            // its Prize.
            if (pool != null && pool.Status != PoolStatus.Closed)
            {
                return pool.Prize.ToCommaSeparatedString();
            }

            return CLOSED_JACKPOT_TEXT;
        }

        private void BetChosen(JackpotPoolName poolName)
        {
            if (_bets.ContainsKey(poolName))
            {
                OnBetChosen.SafeInvoke(_bets[poolName]);
                return;
            }

            // Any pool without a bet, including None when _bets lacks it, falls back to 10000.
            OnBetChosen.SafeInvoke(BET_WITHOUT_JACKPOT);
        }

        public override bool OnNavigateBack()
        {
            OnClosePressed.SafeInvoke();
            // Reports the back press as handled and leaves the closing to the OnClosePressed
            // subscribers.
            return true;
        }

        protected override void OnClosePopupCliked()
        {
            // Does not call the base handler, so closing the popup is left to whoever listens to
            // OnClosePressed.
            OnClosePressed.SafeInvoke();
        }
        #endregion
    }
}
