/*
 * Holds shared pieces of the slot 86 game: a comparer that orders icons so that listed ids sort
 * last, a helper with icon ids, progressive constants and lookups on the visible reels, and a
 * component that plays a random voice line after a large win. The voice component hooks spin
 * requests in Initialize and detaches them in Unsubscribe. A new spin request cancels any voice
 * still waiting out its delay. Run reads the spin result stored on the load context, so Load must
 * have run first and a result must be present, otherwise it does nothing.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using BrivaRix.Common.Utils;
using Evtero;
using Evtero.Actions;
using Evtero.Scene;
using Plugin.Common.Slot.Slot.Slot68;
using ReelsEngine;
using ReelsEngine.ReelsSceneObjects;
using Slots.Common;
using Slots.Common.Plugin.Model;
using ReelsEngine.BaseGame;
using Plugin.Common.Slot;
using Plugin.Common.Slot.Components;

//Slot86
namespace Plugin.Common.Slot.Slot.Slot86
{
    /// <summary>
    /// Orders icons so that those whose base id is in the upper list sort after all others. Ties
    /// within either group are broken by column (Position.X), then by row (Position.Y).
    /// </summary>
    internal class Slot86IconsComparer: IComparer<IconsInfo>
    {
        /// <summary>
        /// Base ids that must sort last; membership is checked with a linear Contains on every
        /// comparison.
        /// </summary>
        private readonly List<int> _upperDrawOrderIcons;

        public Slot86IconsComparer(List<int> upperDrawOrderIcons)
        {
            _upperDrawOrderIcons = upperDrawOrderIcons;
        }

        public int Compare(IconsInfo a, IconsInfo b)
        {
            // Ids above 100 are reduced to a base id by integer division, e.g. 1403 becomes 14, so
            // composite ids are matched against the upper list by their base id; 100 itself is
            // left as is.
            int idA = a.Id > 100 ? a.Id / 100 : a.Id;
            int idB = b.Id > 100 ? b.Id / 100 : b.Id;

            // When both or neither are upper-list icons, the order falls to column, then row.
            bool upperA = _upperDrawOrderIcons.Contains(idA);
            bool upperB = _upperDrawOrderIcons.Contains(idB);
            // An upper icon compares greater than a non-upper one, e.g. a = 14, b = 5 returns 1,
            // placing a after b in an ascending sort.
            if (upperA != upperB)
                return upperA ? 1 : -1;
            int col = a.Position.X.CompareTo(b.Position.X);
            if (col != 0)
                return col;
            return a.Position.Y.CompareTo(b.Position.Y);
        }
    }

    internal static class Slot86Helper
    {
        /// <summary>
        /// Shared comparer whose upper list holds 14 and 28, the same values as EWILD_ICON_ID and
        /// EWILD_RESPIN_ICON_ID.
        /// </summary>
        public static readonly Slot86IconsComparer IconsComparer = new Slot86IconsComparer(new List<int> { 14, 28 });

        public const int BONUS_GAME_ICON_ID = 0;
        public const int FREE_SPINS_ICON_ID = 1;
        public const int EXPANDING_WILD_ICON_ID = 2;
        /// <summary>
        /// Regular ids span 3 to 11 inclusive and split into high ids 3 to 7 and low ids 8 to 11.
        /// </summary>
        public const int REGULAR_ICON_START_ID = 3;
        public const int REGULAR_ICON_END_ID = 11;
        public const int HIGH_ICON_START_ID = 3;
        public const int HIGH_ICON_END_ID = 7;
        public const int LOW_ICON_START_ID = 8;
        public const int LOW_ICON_END_ID = 11;
        public const int SMALL_PROGRESSIVE_ICON_ID = 12;
        public const int EWILD_ICON_ID = 14;
        public const int SCATTER_PAY_ICON_ID = 15;
        public const int RANDOM_WILD_ICON_ID = 16;
        public const int BIG_PROGRESSIVE_ICON_ID = 17;
        public const int WILD_ICON_START_ID = 18;
        public const int WILD_ICON_END_ID = 26;
        public const int EWILD_RESPIN_ICON_ID = 28;
        public const int WILD_SUBSTITUTE_ICON_ID = 29;
        public const int EWILD_RESPIN_FAKE_ICON_ID = 31;

        //Progressives
        public const int SMALL_PROGRESSIVE_PRIZE = 1;
        /// <summary>
        /// Equals the 5 progress units the progressive component credits for big progressive icons
        /// before sharing the rest to small ones.
        /// </summary>
        public const int BIG_PROGRESSIVE_PRIZE = 5;
        public const int TARZAN_FEATURES_REEL_NUMBER = 2;
        //This bonus must be singed the last in BonusList to reset progress state 
        public const int LAST_PROGRESSIVE_BONUS_ID = 3;

        //Event
        public const string START_BONUS_STRING = "START_BONUS_GAME";

        /// <summary>
        /// Wraps the animation in an action so the entity is looked up only when the action runs,
        /// not when it is built; the animation is started with an empty name.
        /// </summary>
        public static AbstractIntervalAction GetWildIconAnim(BaseReelsGame reelsGame, IconInfo icon)
        {
            return new FuncAction(() =>
            {
                var wildEntity = reelsGame.ReelEngine.GetStopedEntity(icon.ReelIndex, icon.LineIndex);
                reelsGame.ReelEngine.StartAnimation(wildEntity, "");
            }, true);
        }

        /// <summary>
        /// Scans the visible grid for ids in the inclusive range minID to maxID. viewReels is
        /// indexed by line first, so row i becomes LineIndex and column j becomes ReelIndex.
        /// Returns null rather than an empty list when nothing matches, and callers test for null.
        /// </summary>
        public static List<IconInfo> GetWildList(List<List<int>> viewReels, int minID, int maxID)
        {
            List<IconInfo> wildIcons = null;
            for (int i = 0; i < viewReels.Count; ++i)
                for (int j = 0; j < viewReels[i].Count; ++j)
                {
                    var iconID = viewReels[i][j];
                    if (iconID >= minID && iconID <= maxID)
                    {
                        if (wildIcons == null)
                            wildIcons = new List<IconInfo>();
                        wildIcons.Add(new IconInfo { ReelIndex = j, LineIndex = i, Id = iconID });
                    }
                }
            return wildIcons;
        }

        /// <summary>
        /// Looks only at the first progressive state and returns true as soon as one of its
        /// checkpoints has winType START_BONUS_GAME; null or empty states, or null checkpoints,
        /// give false.
        /// </summary>
        public static bool IsProgressiveGameReceived(List<ProgressiveState> states)
        {
            if (states == null || states.Count == 0)
                return false;

            var checkpoints = states[0].checkpoints;
            if (checkpoints == null)
                return false;

            for (int j = 0; j < checkpoints.Count; ++j)
            {
                if (checkpoints[j].winType == START_BONUS_STRING)
                {
                    return true;
                }
            }
            return false;
        }
    }
}

namespace Plugin.Common.Slot.Slot.Slot86
{
    /// <summary>
    /// Plays a random voice line after a spin whose win beats the total bet, waiting 2.5 seconds
    /// first when expanding wilds are on the grid.
    /// </summary>
    class Slot86RandomVoiceComponent : SlotComponent, IRunnerComponent
    {
        private Random _random = new Random();

        private LoadContext _loadContext;
        private BaseReelsGame _reelsGame;
        private SceneObject _randomVoice;

        /// <summary>
        /// Set only while a delayed voice is pending; OnSpin and Unload cancel it, and the finally
        /// block in Run disposes and clears it.
        /// </summary>
        private System.Threading.CancellationTokenSource _cancellationTokenSource;
        /// <summary>
        /// Exclusive upper bound for the voice index, giving events vo_0 to vo_5.
        /// </summary>
        private const int MAX_RANDOM_VOICES = 6;

        public override void Load(LoadContext context)
        {
            _loadContext = context;
            _reelsGame = context.ReelsGame;
        }

        public override void Unload(LoadContext context)
        {
            base.Unload(context);

            if (_cancellationTokenSource != null)
                _cancellationTokenSource.Cancel();
        }

        public override void Initialize()
        {
            base.Initialize();

            // A new spin request cancels a voice still waiting out its delay.
            _reelsGame.GameLogic.MakeRequest.Entering += OnSpin;
        }

        public override void OnGameSceneLoaded(SceneObject scene)
        {
            _randomVoice = scene.FindById<SceneObject>("random_voice");
        }

        public override void Unsubscribe()
        {
            base.Unsubscribe();

            if (_reelsGame != null && _reelsGame.GameLogic != null)
            {
                _reelsGame.GameLogic.MakeRequest.Entering -= OnSpin;
            }
        }

        /// <summary>
        /// Conditions to play a random voice: the win exceeds the total bet
        /// </summary>
        /// <param name="spinResult">Incoming spinResult</param>
        /// <returns>true if spinResult will trigger random voice, false by default</returns>
        protected virtual bool CheckRandomVoiceConditions(SpinResult spinResult)
        {
            // Example: 20 lines at a bet value of 2 need a win above 40; a win of exactly 40 plays
            // nothing.
            return spinResult.winAmount > spinResult.linesCount * spinResult.bet.value;
        }

        /// <summary>
        /// In slot 86 random voice is delayed if spinResult contains expanding wild icons
        /// </summary>
        /// <param name="spinResult">Incoming spinResult of spin request</param>
        /// <returns>true if spinResult contains SpecialIcons, false by default</returns>
        protected virtual bool CheckForSpecialIcons(SpinResult spinResult)
        {
            var viewReels = spinResult.viewReels;
            for (int i = 0; i < viewReels.Count; ++i)
            for (int j = 0; j < viewReels[i].Count; ++j)
            {
                // Returns on the first expanding wild (id 2) found anywhere on the grid.
                if (viewReels[i][j] == Slot86Helper.EXPANDING_WILD_ICON_ID)
                    return true;
            }
            return false;
        }

        private void OnSpin()
        {
            if (_cancellationTokenSource != null)
                _cancellationTokenSource.Cancel();
        }

        /// <summary>
        /// Runs fire-and-forget as async void. A missing scene object, context, response wrapper or
        /// spin result ends it silently before any delay.
        /// </summary>
        public async void Run(Awaiter<bool> awaiter)
        {
            if (_randomVoice == null || _loadContext == null || _loadContext.ResponseWrapper == null || _loadContext.ResponseWrapper.SpinResult == null)
                return;

            SpinResult spinResult = _loadContext.ResponseWrapper.SpinResult;

            if (!CheckRandomVoiceConditions(spinResult))
                return;

            try
            {
                // With expanding wilds the voice waits 2500 ms; a cancel from OnSpin or Unload
                // throws TaskCanceledException and the voice is dropped.
                if (CheckForSpecialIcons(spinResult))
                {
                    _cancellationTokenSource = new System.Threading.CancellationTokenSource();
                    await System.Threading.Tasks.Task.Delay(2500, _cancellationTokenSource.Token);
                }
            }
            catch (System.Threading.Tasks.TaskCanceledException)
            {
                return;
            }
            finally
            {
                // Runs on both paths, so once the delay ends or is cancelled the field is null and
                // OnSpin has nothing left to cancel.
                if (_cancellationTokenSource != null)
                {
                    _cancellationTokenSource.Dispose();
                    _cancellationTokenSource = null;
                }
            }

            // The default event is posted before the chosen vo_ event.
            _randomVoice.PostStateMachineEventAsync("default");
            _randomVoice.PostStateMachineEventAsync("vo_" + _random.Next(0, MAX_RANDOM_VOICES));
        }
    }
}
