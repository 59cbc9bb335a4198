/*
 * Declares the bottom panel screen. It raises events for bonus collection with an int, gifts,
 * super bonus play, social connect and friends, and holds indicator, progress bar and bib
 * indicator state. Its lifecycle members are Initialize, Load, a per-frame Update and
 * Deinitialize. The bonus flow goes through SetBonus, StartBonusCollecting with an amount and game
 * session, and BonusCollectingFailed. BonusType defines only HourlyBonus.
 */
using BrivaRix.Common.Screens.Panels;

using Slots.Common;
using Slots.Common.Navigation;

using System;
using System.Threading.Tasks;

namespace BrivaRix.Common.Screens
{
    public enum BonusType
    {
        HourlyBonus
    }

    public interface IBottomPanel : IScreen
    {
        event Action<int> CollectBonusClick;

        event Action GiftsClick;

        /// <summary>
        /// As a Func&lt;Task&gt; event, a raiser can await the handler's task. With several
        /// subscribers, invoking the delegate returns only the last handler's task.
        /// </summary>
        event Func<Task> PlaySuperBonusClick;

        event Action SnConnectClick;

        event Action OpenFriendsClick;

        BonusType BonusType { get; }

        IScreen Screen { get; }

        bool BibIndicatorVisible { get; set; } 

        /// <summary>
        /// Indictor types, that will be shown.
        /// </summary>
        PromotionIndicatorsGroup VisibleIndicators { get; set; }

        ProgressBarState ProgressBarState { get; set; }

        void Initialize();

        void Deinitialize();

        void Load();

        void Update(Evtero.GameTime time);

        void UpdateBonusAndGiftsIndicator(int numberOfItems);

        void SetRightButton(bool isAuthenticated, long facebookRewardCoins = 0);

        /// <summary>
        /// bonusResponse is typed as object and defaults to null; isRecovery defaults to false.
        /// </summary>
        void SetBonus(object bonusResponse = null, bool isRecovery = false);

        void StartBonusCollecting(int bonus, IGameSession gameSession);

        void BonusCollectingFailed();

        void ShowDecoration();

        void HideDecoration();
    }
}
