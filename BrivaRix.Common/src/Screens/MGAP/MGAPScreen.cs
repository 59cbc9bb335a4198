using System;
using System.Collections.Generic;
using System.Globalization;
using BrivaRix.Common.Screens.Popups;
using Evtero;
using Evtero.Content;
using Evtero.Scene;
using Evtero.SceneV2.Widgets;
using Slots.Common.DeviceInfo;
using Slots.Common.Lobby.Model.Bonus.MGAP;
using Slots.Common.Utils;
using XLog;

namespace BrivaRix.Common.Screens.MGAP
{
    /// <summary>
    /// Mini-game after purchase: a row of closed items. The first tap on any item raises
    /// OnItemClicked; when the server's rewards arrive the tapped item opens on the won reward, the
    /// others show the rest, and AllAnimationEnded is raised when the win animation is over.
    /// </summary>
    [SceneResource("MGAP/scene.object", ScreenConstructor.SharedCM)]
    public class MGAPScreen : Screen
    {
        private static readonly Logger Log = LogManager.Default.GetLogger(typeof(MGAPScreen).Name);

        private const string ITEM_ID = "Item{0}";
        private const string COINS = "COINS";

        private static class States
        {
            public static readonly FastString INIT = FastString.Make("init");
            public static readonly FastString WIN = FastString.Make("win");
            public static readonly FastString OPEN = FastString.Make("open");
            public static readonly FastString OPEN_COINS = FastString.Make("open_coins");
            public static readonly FastString OPEN_DOUBLE_XP = FastString.Make("open_double_xp");
        }

        private readonly List<Button> _items = new List<Button>();
        private int _clickedIndex = -1;

        public event Action OnItemClicked;

        public event Action AllAnimationEnded;

        public MGAPScreen(IHierarchicContentManager commonContentManager, UserSettings userSettings, FeaturesChecker.FeaturesChecker featuresChecker)
            : base("MGAP", "scene.object", commonContentManager)
        {
        }

        protected override bool PreserveAspectRation { get { return true; } }

        protected override void InitializeComponents()
        {
            // Items are numbered from 0 up to the first id the scene lacks.
            for (var i = 0; ; i++)
            {
                var item = _sceneObject.FindById<Button>(string.Format(ITEM_ID, i));
                if (item == null)
                {
                    break;
                }
                _items.Add(item);
            }
            base.InitializeComponents();
        }

        /// <summary>
        /// Closes every item and waits for the first tap.
        /// </summary>
        public void Initialize()
        {
            _clickedIndex = -1;
            _sceneObject.PostStateMachineEvent(States.INIT);
            for (var i = 0; i < _items.Count; i++)
            {
                var index = i;
                _soundManager.Subscribe(_items[i]);
                _items[i].PostStateMachineEvent(States.INIT);
                _items[i].Clicked += () => ItemClicked(index);
            }
        }

        private void ItemClicked(int index)
        {
            // Only the first tap counts.
            if (_clickedIndex != -1)
            {
                return;
            }
            _clickedIndex = index;
            foreach (var item in _items)
            {
                item.IsTouchable = false;
            }
            OnItemClicked.SafeInvoke();
        }

        /// <summary>
        /// The won reward goes to the tapped item and the other rewards, in order, to the other
        /// items. AllAnimationEnded is raised once the scene's win state has played.
        /// </summary>
        public async void OnShowWinAnim(CollectMGapMessage response)
        {
            try
            {
                var won = _clickedIndex < 0 ? 0 : _clickedIndex;
                var others = new Queue<MGapReward>();
                for (var i = 0; i < response.rewards.Count; i++)
                {
                    if (i != response.winRewardIndex)
                    {
                        others.Enqueue(response.rewards[i]);
                    }
                }
                for (var i = 0; i < _items.Count; i++)
                {
                    var reward = i == won ? response.rewards[response.winRewardIndex] : (others.Count > 0 ? others.Dequeue() : null);
                    if (reward != null)
                    {
                        ShowReward(_items[i], reward);
                    }
                }
                if (won < _items.Count)
                {
                    await _items[won].PostStateMachineEventAsync(States.OPEN);
                }
                await _sceneObject.PostStateMachineEventAsync(States.WIN);
            }
            catch (Exception e)
            {
                Log.Error("MGAP win animation failed", e);
            }
            AllAnimationEnded.SafeInvoke();
        }

        private static void ShowReward(SceneObject item, MGapReward reward)
        {
            var text = item.FindById<TextSceneObject>("RewardText");
            if (reward.rewardType == COINS)
            {
                item.PostStateMachineEvent(States.OPEN_COINS);
                if (text != null)
                {
                    text.Text = reward.coinsAmount.ToCommaSeparatedString();
                }
            }
            else
            {
                item.PostStateMachineEvent(States.OPEN_DOUBLE_XP);
                if (text != null)
                {
                    text.Text = string.Format(CultureInfo.InvariantCulture, "{0}X XP", reward.rewardValue);
                }
            }
        }
    }
}
