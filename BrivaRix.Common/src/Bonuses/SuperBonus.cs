/*
 * Decides whether a special bonus may be offered, and runs its collection as a sub-stage of the
 * calling stage. LoadSuperBonusStatus asks the bonus service for respin recovery info and for the
 * user's bonus list. TryCollect and the IsNeedRecovery property both call it anew, so nothing is
 * cached between reads. TryCollect picks a bonus type from that status, fetches that type's info
 * and shows the sub-stage, under a global loading overlay only when no recovery is pending.
 * Availability is judged separately, from the "SPECIAL_BONUS" entry.
 */
using System;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using BrivaRix.Common.Screens.Overlay;
using BrivaRix.Common.Stages;
using BrivaRix.Common.Stages.Lobby.SuperBonus;
using Slots.Common.Lobby;
using Slots.Common.Lobby.Model.Bonus;
using Slots.Common.Network;

namespace BrivaRix.Common.Bonuses
{
    public sealed class SuperBonus : IBonus
    {
        /// <summary>
        /// CheckSuperBonusAvailable reports the bonus as available only when the "SPECIAL_BONUS"
        /// entry's specialBonusCounter equals this value.
        /// </summary>
        public const int SUPER_BONUS_ID = 4;
        private readonly IBonusService _bonusService;
        private readonly IStageFactory _stageFactory;
        private readonly RequestFacade _requestFacade;
        private readonly ILoadingOverlayManager _overlayManager;

        /// <summary>
        /// Each read starts a new check with fresh service calls; the result is not stored.
        /// </summary>
        public Task<bool> IsBonusAvailable => CheckSuperBonusAvailable();

        public Task<bool> IsNeedRecovery => CheckSuperBonusRecovery();

        public SuperBonus(IBonusService bonusService,
            IStageFactory stageFactory,
            RequestFacade requestFacade,
            ILoadingOverlayManager overlayManager)
        {
            _bonusService = bonusService;
            _stageFactory = stageFactory;
            _requestFacade = requestFacade;
            _overlayManager = overlayManager;
        }

        /// <summary>
        /// Failures from the info request or the sub-stage are caught and put in the Exception of
        /// the returned result rather than thrown. The status load before the try handles its own
        /// failures.
        /// </summary>
        public async Task<T> TryCollect<T>(StageBase requestedStage, CancellationToken cancellationToken) where T : StageResultWithException, new()
        {
            var megaBonus = await LoadSuperBonusStatus();
            var result = new StageResultWithException();
            try
            {
                string bonusType;
                SpinResultSuperBonusInfo bonusInfo = null;
                // Saved bonus info is passed on only when recovery is needed and a matching bonus
                // entry was found.
                if (megaBonus.RecoveringNeeded && megaBonus.CurrentSuperBonus != null)
                    bonusInfo = megaBonus.CurrentSuperBonus.bonusInfo;

                // Example: the server says a respin recovery is pending but the list has no
                // "RESPIN_MEGABONUS" entry, so that type is named here. With no recovery and no
                // bonus found, the type falls back to "MEGA_BONUS".
                if (megaBonus.RecoveringNeeded && megaBonus.CurrentSuperBonus == null)
                    bonusType = "RESPIN_MEGABONUS";
                else
                    bonusType = megaBonus.CurrentSuperBonus?.bonusType ?? "MEGA_BONUS";

                var status = await _requestFacade.CallAndRepeatWhileFails(() => _bonusService.GetSuperBonusInfoAsync(bonusType), requestedStage.Screen, cancellationToken, true, true);
                var subStageParams = new SuperBonusSubStageParams(status, bonusInfo, megaBonus.RecoveringNeeded, megaBonus.BonusRecoveryResponseResult);

                // The recovery path shows the sub-stage without the global overlay. The normal
                // path disposes the overlay once the sub-stage finishes or throws.
                if (megaBonus.RecoveringNeeded)
                {
                    var subStageResult = await requestedStage.ShowSubStage<SuperBonusSubStageParams, SuperBonusSubStageResult>(_stageFactory.SuperBonusSubStage(), subStageParams);
                    result = subStageResult as T;
                }
                else
                    using (_overlayManager.ShowGlobalOverlay())
                    {
                        var subStageResult = await requestedStage.ShowSubStage<SuperBonusSubStageParams, SuperBonusSubStageResult>(_stageFactory.SuperBonusSubStage(), subStageParams);
                        result = subStageResult as T;
                    }
            }
            catch (Exception streamException)
            {
                result.Exception = streamException;
            }
            return result as T;
        }

        private async Task<bool> CheckSuperBonusRecovery()
        {
            var bonusStatus = await LoadSuperBonusStatus();
            return bonusStatus.RecoveringNeeded;
        }

        private async Task<SuperBonusStatus> LoadSuperBonusStatus()
        {
            // Stays false when the recovery call fails, so the lookup below then searches for a
            // plain "MEGA_BONUS".
            var bonusRecoveryResponseResult = false;
            try
            {
                var megabonusRecoveryStatus = await _requestFacade.SafeCall(() => _bonusService.GetBonusRecoveryInfoAsync());
                if (megabonusRecoveryStatus.Success)
                    bonusRecoveryResponseResult = megabonusRecoveryStatus.Result.respinRecover;

                var userBonus = await _requestFacade.SafeCall(() => _bonusService.GetUserBonusesAsync());
                // Without the bonus list the status reports no bonus and no recovery, even if the
                // recovery call said a respin was pending.
                if (!userBonus.Success)
                    return new SuperBonusStatus(null, false, false);

                var bonuses = userBonus.Result.userBonuses;
                Bonus superBonus = null;
                var recoveringNeeded = false;
                // A pending respin always means recovery, whether or not a "RESPIN_MEGABONUS"
                // entry is in the list.
                if (bonusRecoveryResponseResult)
                {
                    superBonus = bonuses.FirstOrDefault(b => b.bonusType == "RESPIN_MEGABONUS");
                    recoveringNeeded = true;
                }
                else
                {
                    superBonus = bonuses.FirstOrDefault(b => b.bonusType == "MEGA_BONUS");
                    // A "MEGA_BONUS" entry that still carries bonusInfo counts as unfinished and
                    // needs recovery.
                    if (superBonus?.bonusInfo != null)
                        recoveringNeeded = true;
                }

                return new SuperBonusStatus(superBonus, recoveringNeeded, bonusRecoveryResponseResult);
            }
            catch (Exception)
            {
                return new SuperBonusStatus(null, false, false);
            }
        }

        /// <summary>
        /// Returns false on a failed call, a missing entry, a counter other than SUPER_BONUS_ID or
        /// any exception.
        /// </summary>
        private async Task<bool> CheckSuperBonusAvailable()
        {
            try
            {
                var userBonus = await _requestFacade.SafeCall(() => _bonusService.GetUserBonusesAsync());

                if (userBonus.Success)
                {
                    var superBonus = userBonus.Result.userBonuses.FirstOrDefault(b => b.bonusType == "SPECIAL_BONUS");
                    if (superBonus != null)
                        return superBonus?.bonusInfo?.specialBonusCounter == SUPER_BONUS_ID;
                }
            }
            catch (Exception)
            {
                return false; //mark super bonus as not available if for some reason we cannot load it's status
            }
            return false;
        }

        /// <summary>
        /// Immutable snapshot passed from LoadSuperBonusStatus to its callers. The last flag is the
        /// raw respin-recovery answer, handed on to the sub-stage params.
        /// </summary>
        private struct SuperBonusStatus
        {
            public Bonus CurrentSuperBonus { get; private set; }
            public bool RecoveringNeeded { get; private set; }
            public bool BonusRecoveryResponseResult { get; private set; }

            public SuperBonusStatus(Bonus currentSuperBonus, bool recoveringNeeded, bool bonusRecoveryResponseResult)
                : this()
            {
                CurrentSuperBonus = currentSuperBonus;
                RecoveringNeeded = recoveringNeeded;
                BonusRecoveryResponseResult = bonusRecoveryResponseResult;
            }
        }
    }
}
