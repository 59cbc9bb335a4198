/*
 * Runs a pick bonus with four tracked prize kinds. It counts how many times each kind is hit and
 * scales the displayed values by the latest multiplier. Every server response passes through
 * WinProgress.Readin, which updates the per-kind hit counts and the current multiplier.
 * ConvertResponceToMessage then reads that shared state to build the round messages, and
 * WinResult.Parse maps each raw pick code to a prize id, name and message type.
 * InitializeStartMessage must run before any pick or restore replay, because it loads the base
 * values that every later message scales.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ValvoRix.Infrastructure;
using ValvoRix.Infrastructure.Helpers;
using MinigameEngine.Core.Messaging;
using MinigameEngine.Infrastructure.Messaging;
using Slots.Common.Plugin;
using Slots.Common.Plugin.Model;

namespace Plugin.Common.Minigame
{
    class MiniGame101: MiniGamePluginV3
    {
        public MiniGame101(GameService gameService, MiniGame.StartParams startParams) 
            : base(1, 101, gameService, startParams)
        { }

        protected override void InitializeStartMessage(IRoundMessage initMessage, BonusLevelResponse response)
        {
            // Loads the unscaled prize values; every later GetValues call multiplies them by the
            // current multiplier.
            _progress.Initialise(response);
            initMessage.Picks = 30;
            initMessage.AllValues = _progress.GetValues().Cast<object>();
        }

        protected override INextRoundMessage CreateRestoreMessages(BonusLevelResponse restore)
        {
            var result = new RoundMessage();
            // Reuses the start setup so _progress holds base values before the recorded picks are
            // replayed below.
            InitializeStartMessage(result, restore);

            var mults = restore.GetAdditionalValueList<int>("MULTIPLIERS");
            var choises = restore.GetAdditionalValueList<int>("RESTORE_CHOISES");
            var icons = restore.GetAdditionalValueList<int>("RESTORE_ICONS");
            if (icons != null && choises != null)
            {
                var multiplyer = 1;
                // -1 means no multipliers were recorded, so negative icons then leave the
                // multiplier at 1.
                var index = mults != null && mults.Count > 0 ? 0 : -1;

                for (var i = 0; i < icons.Count; ++i)
                {
                    // Each negative icon takes the next recorded multiplier in order; e.g. mults
                    // [2,3] and icons [1,-1,2,-1] replay with multipliers 1, 2, 2, 3. choises must
                    // have at least as many entries as icons.
                    if (icons[i] < 0 && index >= 0)
                        multiplyer = mults[index++];

                    var userSlection = choises[i];
                    var response = new BonusLevelResponse { levelAmount = icons[i], userSelection = userSlection, multiplayer = multiplyer };
                    // AddRange enumerates the iterator at once, so each replayed pick updates
                    // _progress before the next one is built.
                    RestoreMessages.AddRange(ConvertResponceToMessage(response, response.userSelection));
                }
                return new NextRoundMessage(1, result);
            }
            return new NextRoundMessage(0, result);
        }

        protected override IEnumerable<IMessageCore> ConvertResponceToMessage(BonusLevelResponse response, int localSelection)
        {
            // Readin runs first, so the values, steps and multiplier read below already include
            // this pick.
            var win = _progress.Readin(response);
            var values = _progress.GetValues();
            var steps = _progress.GetSteps();
            var message = new RoundMessage(win.Type)
            {
                SelectionArgs = GetSelectionArgs(response.userSelection),
                AllValues = values.Cast<object>()
            };
            message.SetValue("WinId", win.Id);
            message.SetValue("WinResult", win.Name);
            message.SetValue("WinStep", _progress.GetStep(win));
            message.SetValue("WinProgress", steps);
            // Indices 0 to 3 of values follow WinResult ids: wheel, anchor, whaler, whale.
            message.SetValue("WheelValue", values[0]);
            message.SetValue("AnchorValue", values[1]);
            message.SetValue("WhalerValue", values[2]);
            message.SetValue("WhaleValue", values[3]);
            // Switches to play once any kind has been hit at least three times.
            message.SetValue("WinState", steps.Any(x => x > 2) ? "play" : "default");

            yield return new RoundMessage(MessageResult.Flip);
            yield return message;

            // On close, a reveal message lists the id of every icon in the response and marks
            // kinds hit four or more times as show, then the finish round follows.
            if (BonusGameState == BonusState.Closed)
            {
                yield return new RoundMessage(MessageResult.Bomb)
                    {
                        AllValues = 
                            response.icons.Select(WinResult.Parse)
                            .Select(x => x.Id).Cast<object>(),
                        OtherValues = steps.Select(x => x < 4 ? "default" : "show").Cast<object>()
                    };
                yield return new NextRoundMessage(2, GetFinishMessage(response));
            }
        }

        protected override IRoundMessage GetFinishMessage(BonusLevelResponse response, string formula = null)
        {
            var message = base.GetFinishMessage(response, formula);
            var steps = _progress.GetSteps();
            // The result is a win only when all four kinds reached four hits; a single kind below
            // four makes it lose.
            message.SetValue("WinType", steps.Any(x => x < 4) ? "lose" : "win");
            return message;
        }

        readonly WinProgress _progress = new WinProgress();

        /// <summary>
        /// Holds hit counts and base values for the four prize kinds, indexed by WinResult.Id 0 to
        /// 3, plus the last multiplier above 1 that was seen.
        /// </summary>
        class WinProgress
        {
            readonly int[] _steps = new int[4];
            readonly int[] _values = new int[4];
            int _multiplayer = 1;

            public List<int> GetSteps()
            {
                return (_steps.ToList());
            }

            public List<int> GetValues()
            {
                // E.g. base values [100, 200, 50, 400] with multiplier 3 give [300, 600, 150,
                // 1200]; the stored values stay unscaled.
                return (_values.Select(x => _multiplayer * x)).ToList();
            }

            public int GetStep(WinResult win)
            {
                // Ids 4 and 5 have no counter and report 0.
                return win.Id < _steps.Length ? _steps[win.Id] : 0;
            }

            public void Initialise(BonusLevelResponse response)
            {
                var mults = response.GetAdditionalValueList<int>("MULTIPLIERS");
                // The last MULTIPLIERS entry is treated as already applied to response.values, so
                // dividing recovers base values; e.g. 600 with multipliers [2,3] stores 200.
                // Integer division drops any remainder.
                var multiplayer = mults != null && mults.Count > 0 ? mults[mults.Count - 1] : 1;
                for (var i = 0; i < _values.Length; ++i)
                    _values[i] = (response.values[i] / multiplayer);
            }

            public WinResult Readin(BonusLevelResponse response)
            {
                var win = WinResult.Parse((int)response.levelAmount);
                // Ids 0 to 3 bump only their own counter, a scatter (id 5) bumps all four, and id
                // 4 changes none.
                if (win.Id < _steps.Length)
                    ++_steps[win.Id];
                else if (win.Type == MessageResult.Scatter)
                    for (var i = 0; i < _steps.Length; ++i)
                        ++_steps[i];

                // Values of 1 or less keep the previous multiplier rather than resetting it.
                if (response.multiplayer > 1)
                    _multiplayer = response.multiplayer;
                return win;
            }
        }

        class WinResult
        {
            public int Id { get; private set; }
            public string Name { get; private set; }
            public MessageResult Type { get; private set; }

            private WinResult(int id, string name, MessageResult type)
            {
                Id = id;
                Name = name;
                Type = type;
            }

            /// <summary>
            /// Codes 1 to 4 map to ids 0 to 3, code 0 to id 5 and code -1 to id 4; any other code
            /// throws ArgumentException.
            /// </summary>
            public static WinResult Parse(int value)
            {
                switch (value)
                {
                    case 1: return new WinResult(0, "wheel", MessageResult.BookPage);
                    case 2: return new WinResult(1, "anchor", MessageResult.BookPage);
                    case 3: return new WinResult(2, "whaler", MessageResult.BookPage);
                    case 4: return new WinResult(3, "whale", MessageResult.BookPage);
                    case 0: return new WinResult(5, "wild", MessageResult.Scatter);
                    case -1: return new WinResult(4, "bamp", MessageResult.ChestOpen);
                    default: throw new ArgumentException();
                }
            }
        }
    }
}
