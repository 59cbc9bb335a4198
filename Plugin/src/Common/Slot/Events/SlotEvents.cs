using System;
using System.Threading.Tasks;
using Evtero.Scene;
using Plugin.MiniGame;
using ReelsEngine;
using ReelsEngine.BaseGame.Config;
using Slots.Common.Plugin.Model;

namespace Plugin.Common.Slot.Events
{
    /// <summary>
    /// Container for the slot message types; each nested class is one message, posted and handled
    /// by type.
    /// </summary>
    public class SlotEvents
    {
        /// <summary>
        /// Fired when spin is started
        /// Do not fired from bonus games
        /// </summary>
        public class SpinStartedEvent
        {
        }
        /// <summary>
        /// Fired when close slot button
        /// </summary>
        public class SlotClosed
        {                    
        }

        /// <summary>
        /// Carries the awaiter the sender waits on and the start parameters for the bonus game.
        /// </summary>
        public class OnBonus
        {
            /// <summary>
            /// Fired when in spin request is bonus
            /// </summary>
            public Awaiter<bool> Awaiter;
            public StartParams StartParams;
            public OnBonus(Awaiter<bool> awaiter, StartParams startParams) 
            {
                Awaiter = awaiter;
                StartParams = startParams;
            }
        }

        /// <summary>
        /// Fired when need to open normal slot (complete close popup in ordinary mode or end bonus)
        /// </summary>
        public class ShowNormalEvent
        {
            /// <summary>
            /// Scene to show when returning to the normal slot; the sender waits on
            /// TaskCompletionSource until the handler completes it.
            /// </summary>
            public SceneObject Scene;            
            public TaskCompletionSource<bool> TaskCompletionSource;
            public float Fade;
            public bool IsShowFromCenter;            
            /// <summary>
            /// Not set by the constructor, so it stays null unless assigned afterwards.
            /// </summary>
            public SharingMessage SharingMessage;            
            /// <summary>
            /// The bonus that ends here, if any; the stage hands its round's win on to the slot.
            /// </summary>
            public StartParams StartParams;

            /// <summary>
            /// Defaults give a 0.35 fade and a show that starts from the center.
            /// </summary>
            public ShowNormalEvent(SceneObject scene, TaskCompletionSource<bool> taskCompletionSource, float fade=0.35f, bool isShowFromCenter = true)
            {
                Scene = scene;
                TaskCompletionSource = taskCompletionSource;
                Fade = fade;
                IsShowFromCenter = isShowFromCenter;
            }
        }

        /// <summary>
        /// Text and total win for a share message attached to ShowNormalEvent.
        /// </summary>
        public class SharingMessage
        {
            public string Title;
            public string Desription;
            public long TotalWin;
        }

        public class InternalAnimation
        {
            public bool Started { get; set; }
        }

        public class ReelGameStarted { }
        
        /// <summary>
        /// Show generic popup
        /// </summary>
        public class ShowGenericPopup
        {
            /// <summary>
            /// The sender waits on this awaiter until the popup is dismissed.
            /// </summary>
            public Awaiter Awaiter;            
            public string Title;
            public string[] Lines;
            public string[] Buttons;
            public ShowGenericPopup(Awaiter awaiter, string title, string[] lines, string[] buttons)
            {
                Title = title;
                Lines = lines;
                Buttons = buttons;
                Awaiter = awaiter;
            }
        }

        /// <summary>
        /// Posted from anywhere, when from slot machine environment chech what need to enabled/disabled if popup is open
        /// </summary>
        public class PopupIsOpened { }

        /// <summary>
        /// Posted from anywhere, when from slot machine environment chech what need to enabled/disabled if popup is closed
        /// </summary>
        public class PopupIsClosed { }

        /// <summary>
        /// Fired when in spin result is bonus
        /// </summary>
        public class BonusInResult { }


        /// <summary>
        /// Fired when machine environment is finished 
        /// </summary>
        public class BonusFinished { } 

        /// <summary>
        /// Fired when need to set visible for all slot elements that need to enable for promotion
        /// </summary>
        public class EnablePromotion { }
       
        #region Progresive bonus
        /// <summary>
        /// Fired when progressive bonus completed used to updating info(all features activation)
        /// </summary>
        public class ProgressiveBonusCompleted { }

        /// <summary>
        /// Fired when progressive bonus must be started (used for signal to bonus game to start)
        /// </summary>
        public class ProgressiveBonusFinished
        {
            /// <summary>
            /// Spin result and start parameters handed to the bonus game when it is signalled to
            /// start.
            /// </summary>
            public SpinResult SpinResult;
            public StartParams StartParams;
            public ProgressiveBonusFinished(SpinResult spinResult, StartParams startParams)
            {
                SpinResult = spinResult;
                StartParams = startParams;
            }
        }
        #endregion
        /// <summary>
        /// Fired on free spin in result
        /// </summary>
        public class FreeSpinInResult { }

        /// <summary>
        /// Fired when server return free spin count != 0
        /// Use to activate free spins explosion sound
        /// </summary>
        public class ReSpinInResult { }

        /// <summary>
        /// Posted when slot stopped
        /// </summary>
        public class SlotStoppedEvent { }

        /// <summary>
        /// Fired when in spin free spin is activated
        /// </summary>
        public class ScatterInResult { }

        /// <summary>
        /// Fired when scatter start
        /// </summary>
        public class ScatterIsStarted
        {
            /// <summary>
            /// Copied from the scatter type at construction, so later changes to that type are not
            /// seen here.
            /// </summary>
            public string ScatterInfo { get; private set; }

            public ScatterIsStarted(ScatterType scatterType)
            {
                ScatterInfo = scatterType.ScatterInfo;
            }
        }

        /// <summary>
        /// Fired when scatter game finished 
        /// FreeSpinModeId is setted to int.MinValue initially. Must set to target freeSpinMode id from scatter
        /// </summary>
        public class ScatterIsFinished
        {
            /// <summary>
            /// Starts at 0 as an int field; a handler that does not assign it leaves it at 0.
            /// </summary>
            public int FreeSpinModeId { get; set; }
        }             

        /// <summary>
        /// Result of a finished scatter game; the awaiter lets the sender wait for the handler.
        /// </summary>
        public class EndScatterGame
        {
            public long TotalWin { get; private set; }
            public int IconId { get; private set; }
            public Awaiter Awaiter { get; private set; }
            
            public EndScatterGame(long totalWin, int iconId, Awaiter awaiter)
            {
                Awaiter = awaiter;
                TotalWin = totalWin;
                IconId = iconId;
            }

        }
        /// <summary>
        /// Result of a finished progressive bonus; the constructor takes the awaiter first and the
        /// win last.
        /// </summary>
        public class EndProgreesBonus
        {
            public int Multiplier { get; private set; }
            public long TotalWin { get; private set; }

            public double ProgressivePrize { get; private set; }
            public Awaiter Awaiter { get; private set; }

            public EndProgreesBonus(Awaiter awaiter, int multiplier, double progressivePrize, long winAmount)
            {                
                Multiplier = multiplier;
                Awaiter = awaiter;
                TotalWin = winAmount;
                ProgressivePrize = progressivePrize;
            }

        }

        /// <summary>
        /// Request to show a popup scene with the given animation; IsPossibleClose says whether the
        /// player may close it.
        /// </summary>
        public class StartSlotPopup
        {
            public Awaiter Awaiter { get; private set; }
            public string AnimationName { get; private set; }
            public bool IsPossibleClose { get; private set; }
            public string ScenePath { get; private set; }            

            public StartSlotPopup(Awaiter awaiter, string animationName, bool isPossibleClose, string scenePath)
            {
                AnimationName = animationName;
                Awaiter = awaiter;
                IsPossibleClose = isPossibleClose;
                ScenePath = scenePath;
            }
        }
        /// <summary>
        /// Message fired when player is run out of coins during spin
        /// </summary>
        public class OutOfCoins { }

        /// <summary>
        /// Action is the bet action passed by the sender, kept for the popup handler.
        /// </summary>
        public class OutOfCoinsPopup
        {
            public Awaiter Awaiter;
            public Action Action;

            public OutOfCoinsPopup(Awaiter awaiter, Action betAction)
            {
                Awaiter = awaiter;
                Action = betAction;
            }
        }

        /// <summary>
        /// Count shows in credits (count / 100), use only for win animation label display
        /// </summary>
        public class Win : BaseCountEvent
        {
            /// <summary>
            /// Stays 0 when the single-argument constructor is used.
            /// </summary>
            public double FreeSpinsAmount { get; private set; }
            public Win(long count, double freeSpinsAmount) : base(count)
            {
                FreeSpinsAmount = freeSpinsAmount;
            }
            public Win(long count)
                : base(count)
            {
                
            }
        }
    }
}
