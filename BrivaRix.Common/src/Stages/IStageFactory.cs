/*
 * Creates the lobby, slot, plugin and pre-lobby stages and the sub-stages for purchases, bonuses,
 * gifts, friends, settings, deposit box and other flows. It also creates the controllers and
 * preloaders those stages use. Most members take no arguments. The rest take what a product needs,
 * such as a transaction source, a nullable funnel id, a game sub-type id, or the lobby stage,
 * screen and panel. StageManager is the only read-write member.
 */
using BrivaRix.Common.Managers;
using BrivaRix.Common.Payment;
using BrivaRix.Common.Screens;
using BrivaRix.Common.Screens.Lobby;
using BrivaRix.Common.Stages.BuyCoins;
using BrivaRix.Common.Stages.BuyMachine;
using BrivaRix.Common.Stages.DepositBox;
using BrivaRix.Common.Stages.DoubleXp;
using BrivaRix.Common.Stages.Jackpot;
using BrivaRix.Common.Stages.Lobby;
using BrivaRix.Common.Stages.Lobby.DailyBonus;
using BrivaRix.Common.Stages.Lobby.Friends;
using BrivaRix.Common.Stages.Lobby.Gift;
using BrivaRix.Common.Stages.Lobby.SuperBonus;
using BrivaRix.Common.Stages.MGAP;
using BrivaRix.Common.Stages.MysteryGift;
using BrivaRix.Common.Stages.PayToReplay;
using BrivaRix.Common.Stages.PersonalOffers;
using BrivaRix.Common.Stages.Plugin;
using BrivaRix.Common.Stages.PreLobby;
using BrivaRix.Common.Stages.Slot;
using BrivaRix.Common.Stages.Transitions.Manager;

using Slots.Common.Payments;

using System.Collections.Generic;

namespace BrivaRix.Common.Stages
{
    public interface IStageFactory
    {
        BeSocialController BeSocialController();

        /// <summary>
        /// Uses the fully qualified Panels interface and is built from the owning LobbyStage and
        /// the bottom panel view.
        /// </summary>
        BrivaRix.Common.Stages.Panels.IBottomPanelController BottomPanelController(LobbyStage lobbyStage, IBottomPanel bottomPanel);

        BuyCoinsSubStage BuyCoinsSubStage(TransactionSource transactionSource);

        /// <summary>
        /// tranFunnelId is a nullable ulong here and in the machine and personal-offer methods.
        /// </summary>
        BuyDoubleXpSubStage BuyDoubleXpSubStage(ulong? tranFunnelId);

        /// <summary>
        /// The machine is chosen by game sub-type id.
        /// </summary>
        BuyMachineSubStage BuyMachineSubStage(int gameSubTypeId, ulong? tranFunnelId);

        DailyBonusSubStage DailyBonusSubStage();

        FriendsSubStage FriendsSubStage();

        /// <summary>
        /// Returns a sequence of transitions rather than a single object.
        /// </summary>
        IEnumerable<TransitionBase> GetStageTransitions();

        GiftSubStage GiftSubStage();

        /// <summary>
        /// Takes the lobby cancellation token along with the bottom panel and lobby screen.
        /// </summary>
        LobbyBonusController LobbyBonusController(IBottomPanel bottomPanel, ILobbyScreen lobbyScreen, System.Threading.CancellationToken lobbyCancellationToken);

        /// <summary>
        /// Unlike most members, returns an interface, tied to the given lobby screen.
        /// </summary>
        ILobbyContestsController LobbyContestsController(ILobbyScreen lobbyScreen);

        LobbyPreloader LobbyPreloader();

        LobbyStage LobbyStage();

        ILobbyTopPanelController LobbyTopPanelController(LobbyStage lobbyStage);

        MGAPSubStage MGAPSubStage();

        DosSubStage DosSubStage();

        MysteryGiftSubStage MysteryGiftSubStage();

        PayToReplaySubStage PayToReplaySubStage();

        PersonalOfferSubStage PersonalOfferSubStage(ulong? tranFunnelId);

        /// <summary>
        /// Needs the game sub-type info and the view context that hosts the contests.
        /// </summary>
        PluginContestsController PluginContestController(Slots.Common.Lobby.Model.Games.GameSubType gameInfo, IViewContext viewContext);

        /// <summary>
        /// Returns the base preloader type, while LobbyPreloader returns a concrete one.
        /// </summary>
        PreloaderBase PluginPreloader();

        PluginStage PluginStage();

        /// <summary>
        /// Returns a TopPanelController type nested in PluginStage, built for the given stage.
        /// </summary>
        PluginStage.TopPanelController PluginTopPanelController(PluginStage pluginStage);

        PreLobby.PreLobbyStage PreLobbyStage();

        SettingsSubStage SettingsSubStage();

        SlotStage SlotStage();

        /// <summary>
        /// Returns the TopPanelController type nested in SlotStage for the given slot stage.
        /// </summary>
        SlotStage.TopPanelController SlotTopPanelController(SlotStage slotStage);

        /// <summary>
        /// Read-write, so the manager can be attached to the factory after both exist.
        /// </summary>
        StageManager StageManager { get; set; }
        
        SuperBonusSubStage SuperBonusSubStage();

        LevelUpSubStage LevelUpSubStage();

        MachineUnlockedSubStage MachineUnlockedSubStage();

        DepositBoxSubStage DepositBoxSubStage();

        DepositBoxVideoSubStage DepositBoxVideoSubStage();

        CompensationMinigameSubStage CompensationMinigameSubStage();

        EligibilitySubStage EligibilitySubStage();
    }
}
