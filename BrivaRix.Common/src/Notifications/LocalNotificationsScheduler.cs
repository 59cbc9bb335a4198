/*
 * Schedules a single local reminder for the next special bonus: it is set when the app pauses and
 * cancelled when it resumes. Bonus load and collect events only record the title, message and due
 * time of the next hourly or super bonus. On pause, the reminder is scheduled for the remaining
 * time if the hourly-and-super-bonus feature is on, notifications are enabled and bonus info has
 * been recorded. Any pending notification is cancelled first.
 */
using System;
using System.Linq;
using Slots.Common;
using Slots.Common.DeviceInfo;
using Slots.Common.Events;
using Slots.Common.Lobby.Model;
using Slots.Common.Lobby.Model.Bonus;
using Slots.Common.Notifications;
using Slots.Common.Utils;

namespace BrivaRix.Common.Notifications
{
    public class LocalNotificationsScheduler : IListener<UserBonusesLoadedEvent>, IListener<UserBonusCollectedEvent>, IListener<UserInfoLoadedEvent>, IListener<AuthenticationStateChangedEvent>, IListener<GamePausedEvent>, IListener<GameResumedEvent>
    {
        private readonly UserSettings _userSettings;
        private readonly INotificationProcessor _notificationProcessor;
        private readonly FeaturesChecker.FeaturesChecker _featuresChecker;
        private LocalNotificationMessage _newBonusMessage;
        private DateTime _newBonusEndTime;
        /// <summary>
        /// False until a bonus event records info; until then, pausing schedules nothing.
        /// </summary>
        private bool _hasNewBonusInfo;
        protected static readonly XLog.Logger Log = XLog.LogManager.Default.GetLogger(typeof(LocalNotificationsScheduler).Name);

        public LocalNotificationsScheduler(UserSettings userSettings, INotificationProcessor notificationProcessor, FeaturesChecker.FeaturesChecker featuresChecker)
        {
            _userSettings = userSettings;
            _notificationProcessor = notificationProcessor;
            _featuresChecker = featuresChecker;
        }

        private void ScheduleBonusNotification()
        {
            if (_featuresChecker.IsEnabled(FeaturesChecker.FeatureType.HourlyAndSuperBonus))
            {
                ScheduleHourlyBonusNotification();
            }
        }

        private void ScheduleHourlyBonusNotification()
        {
            if (!_hasNewBonusInfo || !_userSettings.NotificationsEnabled) return;
            LocalNotificationMessage message = _newBonusMessage;
            // Cancels before the time check, so a bonus already due leaves no reminder pending at
            // all.
            _notificationProcessor.CancelNotification();
            TimeSpan timeSpan = _newBonusEndTime - DateTime.Now;
            // Example: an end time 90 s away gives a 90 s span and a scheduled reminder; an end
            // time that has passed gives a negative span, and nothing is scheduled.
            if (timeSpan.TotalMilliseconds > 1)
            {
                _notificationProcessor.ScheduleNotification(message, timeSpan);
            }
        }

        void IListener<UserBonusCollectedEvent>.Handle(UserBonusCollectedEvent message)
        {
            // Only special bonuses are handled. The counter equal to SUPER_BONUS_ID picks the
            // super reminder, and any other counter picks the hourly one.
            if (message.Response.bonusType == "SPECIAL_BONUS")
            {
                var bonusInfo = message.Response.bonusInfo;
                if (bonusInfo.specialBonusCounter == Bonuses.SuperBonus.SUPER_BONUS_ID)
                {
                    SetupSuperBonusNotification(bonusInfo.timeToNextBonus);
                }
                else
                {
                    SetupHourlyBonusNotification(bonusInfo.timeToNextBonus, message.Response.bonusValue);
                }
            }
        }

        void IListener<UserBonusesLoadedEvent>.Handle(UserBonusesLoadedEvent message)
        {
            // Uses the first special bonus in the list; if there is none, the earlier recorded
            // info is kept.
            Bonus bonus = message.Response.userBonuses.FirstOrDefault(b => b.bonusType == "SPECIAL_BONUS");
            if (bonus != null)
            {
                var bonusInfo = bonus.bonusInfo;
                if (bonusInfo.specialBonusCounter == Bonuses.SuperBonus.SUPER_BONUS_ID)
                {
                    SetupSuperBonusNotification(bonusInfo.timeToNextBonus);
                }
                else
                {
                    SetupHourlyBonusNotification(bonusInfo.timeToNextBonus, bonus.bonusValue);
                }
            }
        }

        private void SetupSuperBonusNotification(long timeToNextBonus)
        {
            _newBonusMessage = new LocalNotificationMessage()
            {
                Title = "Play Your Super Bonus",
                Message = "It's time for a spin on the Super Bonus Wheel!"
            };
            // Negative times clamp to zero. The end time is fixed here, so the delay scheduled on
            // pause shrinks the longer the app runs.
            _newBonusEndTime = DateTime.Now + TimeSpan.FromSeconds(Math.Max(timeToNextBonus, 0));
            _hasNewBonusInfo = true;
        }

        private void SetupHourlyBonusNotification(long timeToNextBonus, long bonusValue)
        {
            _newBonusMessage = new LocalNotificationMessage()
            {
                Title = "Collect Your Bonus",
                Message = string.Format("You've got {0} FREE Coins waiting for you in the Lobby!", bonusValue.ToShortenedString(4, 1, "#,0"))
            }; 
            _newBonusEndTime = DateTime.Now + TimeSpan.FromSeconds(Math.Max(timeToNextBonus, 0));
            _hasNewBonusInfo = true;
        }

        /// <summary>
        /// User-info and authentication events are received but change nothing here.
        /// </summary>
        void IListener<UserInfoLoadedEvent>.Handle(UserInfoLoadedEvent message)
        {
        }

        void IListener<AuthenticationStateChangedEvent>.Handle(AuthenticationStateChangedEvent message)
        {
        }

        void IListener<GameResumedEvent>.Handle(GameResumedEvent message)
        {
            // Resuming cancels the pending reminder but keeps the recorded bonus info for the next
            // pause.
            _notificationProcessor.CancelNotification();
        }

        void IListener<GamePausedEvent>.Handle(GamePausedEvent message)
        {
            ScheduleBonusNotification();
        }
    }
}
