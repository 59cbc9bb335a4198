/*
 * Runs a pick game over 16 items by turning each BonusLevelResponse into a stream of round
 * messages. The Converter delegate holds the current handler: picks go through GetJarsMessages
 * until a negative amount arrives. The handler then switches to GetJarsAutoGameMessages, which
 * keeps requesting random unused items while results are positive and switches back on any other
 * result. _selectedItems and _unselectedItems record which items have been consumed; both handlers
 * and the random picker share them. On restore, past choices are replayed through the same
 * handlers into RestoreMessages, with _isRestored suppressing the automatic requests. When the
 * game is closed, a final message reveals the unpicked items and a finish round shows the win
 * formula.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using MinigameEngine.Core;
using MinigameEngine.Core.Messaging;
using MinigameEngine.Infrastructure;
using MinigameEngine.Infrastructure.Messaging;
using Evtero;
using Evtero.Actions;
using Evtero.SceneV2;
using Slots.Common.Plugin;
using Slots.Common.Plugin.Model;
using ValvoRix.Infrastructure;
using MinigameEngine.Infrastructure.Interface;
using Evtero.Content;
using Evtero.Scene;
using Slots.Common.Utils;

namespace Plugin.Common.Minigame
{
    class MiniGame97 : MiniGamePluginV3
    {
        /// <summary>
        /// Sets the pick count, the index range 0 to 15 held in _unselectedItems, and the capacity
        /// of the final reveal lists.
        /// </summary>
        const int PICKS_MAX_COUNT = 16;
        /// <summary>
        /// Keys for values and dynamic actions attached to messages; the two particle constants are
        /// scene ids of particle groups passed to ResetParticle.
        /// </summary>
        const string FAILS_COUNT = "FailsCount";
        const string DIMMED_INDEXES = "DimmedIndexes";
        const string DIMMED_STATES = "DimmedStates";
        const string DIMMED_VALUES = "Dimmed_Values";
        const string RESET_PARTICLE_KEY = "ResetParticle";
        const string WIN_FLYING_PARTICLES = "win_flying_particles";
        const string LOSE_FLYING_PARTICLES = "lose_flying_particles";

        readonly Random _rnd = new Random();

        /// <summary>
        /// Every processed selection, restored ones included; used to ignore repeated clicks and to
        /// leave picked items out of the final reveal.
        /// </summary>
        readonly List<int> _selectedItems = new List<int>();
        /// <summary>
        /// Four groups of item indexes filled by the constructor; the position of the group holding
        /// an item decides its colour index.
        /// </summary>
        readonly List<List<int>> _itemColors = new List<List<int>>();
        /// <summary>
        /// Starts as 0..15, and every processed or randomly drawn pick is removed, so
        /// GetRandomIndex only draws unused items.
        /// </summary>
        readonly List<int> _unselectedItems = Enumerable.Range(0, PICKS_MAX_COUNT).ToList();

        /// <summary>
        /// Current response handler. Start and restore set it to the normal handler; a negative
        /// amount switches it to the auto handler, and a non-positive auto result switches it back.
        /// </summary>
        Func<BonusLevelResponse, IEnumerable<IMessageCore>> Converter;
        /// <summary>
        /// True while past choices are replayed. It stops random selection requests and makes
        /// OnRoundReady start the round once.
        /// </summary>
        bool _isRestored;
        /// <summary>
        /// Found on first use by BottleExplosionMove and then moved from bottle to bottle.
        /// </summary>
        SceneObject _bottleExplosion;

        public MiniGame97(GameService gameService, MiniGame.StartParams startParams)
            : base(1, 97, gameService, startParams)
        {
            // Together the four groups cover each index 0..15 exactly once, so GetColorIndex gives
            // 1 to 4 for every valid item.
            _itemColors.Add(new List<int>
            {
                1, 3, 6, 10
            });

            _itemColors.Add(new List<int>
            {
                2, 5, 11, 14
            });

            _itemColors.Add(new List<int>
            {
                0, 4, 9, 15
            });

            _itemColors.Add(new List<int>
            {
                7, 8, 12, 13
            });
        }

        protected override void InitializeStartMessage(IRoundMessage initMessage, BonusLevelResponse bonusMessage)
        {
            initMessage.Picks = PICKS_MAX_COUNT;
            Converter = GetJarsMessages;
            base.InitializeStartMessage(initMessage, bonusMessage);
        }

        protected override INextRoundMessage CreateRestoreMessages(BonusLevelResponse bonusMessage)
        {
            Converter = GetJarsMessages;
            var initMessage = new RoundMessage
            {
                Result = MessageResult.Restore,
                Picks = PICKS_MAX_COUNT
            };

            List<object> userChoices = bonusMessage.userChoices;
            if (userChoices != null && userChoices.Count > 0)
            {
                _isRestored = true;
                double totalAmount = 0;
                int failsCount = 0;
                bool isDimmed = false;
                // Needs icons to hold at least as many entries as userChoices, and each choice
                // must be a boxed int because the cast unboxes it.
                for (int i = 0; i < userChoices.Count; i++)
                {
                    var newResponse = new BonusLevelResponse
                    {
                        levelAmount = bonusMessage.icons[i],
                        userSelection = (int)userChoices[i]
                    };
                    // The running total counts only non-negative amounts. For example, amounts 5,
                    // -1, 0, 0 give totals 5, 5, 5, 5.
                    if (newResponse.levelAmount < 0)
                    {
                        isDimmed = true;
                    }
                    else
                    {
                        totalAmount += newResponse.levelAmount;
                    }
                    newResponse.amount = totalAmount;
                    // A zero that ends a run begun by a negative amount is not counted and clears
                    // the flag. With 5, -1, 0, 0 only the last zero is counted, giving a
                    // failsCount of 1.
                    if ((int)newResponse.levelAmount == 0)
                    {
                        if (!isDimmed)
                        {
                            failsCount++;
                        }
                        isDimmed = false;
                    }
                    newResponse.failsCount = failsCount;
                    // The handler can switch during the loop, so later choices in a restored auto
                    // run go through the auto handler. _isRestored keeps it from sending requests.
                    foreach (IMessageCore msg in Converter(newResponse))
                    {
                        RestoreMessages.Add(msg);
                    }
                }
            }

            return new NextRoundMessage(1, initMessage);
        }

        /// <summary>
        /// localSelection is ignored; the response goes to whichever handler is current.
        /// </summary>
        protected override IEnumerable<IMessageCore> ConvertResponceToMessage(BonusLevelResponse response, int localSelection)
        {
            return Converter(response);
        }

        IEnumerable<IMessageCore> GetJarsMessages(BonusLevelResponse response)
        {
            return GetJarsMessages(response, false);
        }

        /// <summary>
        /// This is an iterator, so the list updates, queue calls and Converter switch run only when
        /// the caller enumerates the result.
        /// </summary>
        IEnumerable<IMessageCore> GetJarsMessages(BonusLevelResponse response, bool isAutoGame)
        {
            int responseSelection = response.userSelection;
            _selectedItems.Add(responseSelection);
            _unselectedItems.Remove(responseSelection);

            // The result of the open message depends on isAutoGame: auto picks yield Open and
            // other picks yield RestoreOpen.
            yield return new RoundMessage(isAutoGame ? MessageResult.Open : MessageResult.RestoreOpen)
            {
                SelectionArgs = GetSelectionArgs(response.userSelection)
            };

            if (response.levelAmount < 0)
            {
                //BigWin
                StopMessagesQueue(true);
                ClearMessagesQuery();
                yield return GetBigWinMessage(response);
                // From here on, responses go to the auto handler. Outside a restore, a random
                // unused item is requested at once to start the run.
                Converter = GetJarsAutoGameMessages;
                if (!_isRestored)
                {
                    SendSelectionRequest(GetRandomIndex());
                }
            }
            else if (response.levelAmount > 0)
            {
                yield return GetWinMessage(response, isAutoGame);
            }
            else
            {
                yield return GetLoseMessage(response, isAutoGame);
            }

            // Checked after the per-pick message, so the last pick is still shown before the
            // reveal and the finish round.
            if (BonusGameState == BonusState.Closed)
            {
                StopMessagesQueue(true);
                ClearMessagesQuery();
                yield return GetFinalMessage(response);
                yield return new NextRoundMessage(MiniGameEngine.LastRoundIndex, GetFinishMessage(response, GetFormula(response)));
            }
        }

        IEnumerable<IMessageCore> GetJarsAutoGameMessages(BonusLevelResponse response)
        {
            // The normal handler runs first with isAutoGame true, including its list updates and
            // any close handling.
            foreach (IMessageCore msg in GetJarsMessages(response, true))
            {
                yield return msg;
            }
            // A positive auto result requests another random pick, so the run continues until a
            // zero or negative amount arrives.
            if (response.levelAmount > 0)
            {
                if (!_isRestored)
                {
                    SendSelectionRequest(GetRandomIndex());
                }
            }
            else
            {
                StopMessagesQueue(false);
                // This runs after the inner handler. If the inner handler had just switched to
                // auto on a negative amount, this assignment takes precedence and the auto run
                // ends.
                Converter = GetJarsMessages;
                yield return new RoundMessage(MessageResult.ButtonClosed);
            }
        }

        IMessageCore GetFinalMessage(BonusLevelResponse response)
        {
            var msg = new RoundMessage
            {
                Result = MessageResult.Finish,
                TotalWin = (int)response.amount
            };
            // The three lists stay parallel, one entry per unpicked icon index. When icons is
            // null, all three stay empty.
            var dimmedIndexes = new List<int>(PICKS_MAX_COUNT - _selectedItems.Count);
            var dimmedStates = new List<string>(dimmedIndexes.Capacity);
            var dimmedValues = new List<int>(dimmedIndexes.Capacity);
            for (int i = 0; response.icons != null && i < response.icons.Count; i++)
            {
                if (!_selectedItems.Contains(i))
                {
                    dimmedIndexes.Add(i);
                    dimmedStates.Add(GetDimmedState(response.icons[i]));
                    dimmedValues.Add(response.icons[i]);
                }
            }
            msg.SetValue(DIMMED_INDEXES, dimmedIndexes);
            msg.SetValue(DIMMED_STATES, dimmedStates);
            msg.SetValue(DIMMED_VALUES, dimmedValues);
            return msg;
        }

        /// <summary>
        /// Maps an icon amount's sign to a reveal state: negative, positive or zero.
        /// </summary>
        string GetDimmedState(int amount)
        {
            if (amount < 0)
            {
                return "dim_ghost";
            }
            if (amount > 0)
            {
                return "dim_win";
            }
            return "dim_lose";
        }

        IMessageCore GetBigWinMessage(BonusLevelResponse response)
        {
            var msg = new RoundMessage
            {
                Result = MessageResult.BigWin,
                SelectionArgs = GetSelectionArgs(response.userSelection)
            };
            msg.DynamicActions.Add(RESET_PARTICLE_KEY, ResetParticle(WIN_FLYING_PARTICLES));

            return msg;
        }

        IMessageCore GetWinMessage(BonusLevelResponse response, bool isAutoGame)
        {
            var msg = new RoundMessage
            {
                Result = MessageResult.Win,
                SelectionArgs = GetSelectionArgs(response.userSelection),
                SelectedValue = (int)response.levelAmount,
                TotalWin = (int)response.amount
            };

            SetColor(response, msg);
            // The action moves the shared explosion under the chosen bottle; selection 7 targets
            // "item_7".
            msg.DynamicActions.Add("BottleExplosionMove", BottleExplosionMove(string.Format("item_{0}", response.userSelection)));
            // Auto wins carry the "big_ghost" string and other wins carry an empty sequence.
            msg.SetValue("Ghost", isAutoGame ? "big_ghost" : Enumerable.Empty<string>());
            msg.DynamicActions.Add(RESET_PARTICLE_KEY, ResetParticle(WIN_FLYING_PARTICLES));
            return msg;
        }

        void SetColor(BonusLevelResponse response, RoundMessage msg)
        {
            msg.SetValue("ColorIndex", GetColorIndex(response.userSelection));
        }

        IMessageCore GetLoseMessage(BonusLevelResponse response, bool isAutoGame)
        {
            var msg = new RoundMessage
            {
                Result = isAutoGame ? MessageResult.RestoreLose : MessageResult.Lose,
                SelectionArgs = GetSelectionArgs(response.userSelection),
                TotalWin = (int)response.amount
            };
            SetColor(response, msg);
            // Lose resets both particle groups, while win and big win reset only the win group.
            msg.DynamicActions.Add(RESET_PARTICLE_KEY, ResetParticle(WIN_FLYING_PARTICLES, LOSE_FLYING_PARTICLES));
            msg.SetValue(FAILS_COUNT, response.failsCount);
            return msg;
        }

        protected override void OnRoundReady(object sender, RoundReadyEventArgs e)
        {
            // Starts the round once after a restore. Clearing the flag lets random selection
            // requests resume.
            if (_isRestored)
            {
                _isRestored = false;
                MiniGameEngine.CurrentRound.Start();
            }
        }

        protected override void OnUserSelection(object sender, SelectionEventArgs e)
        {
            // Clicks on already processed items are dropped before the base class handles them.
            if (_selectedItems.Contains(e.Index))
            {
                return;
            }
            base.OnUserSelection(sender, e);
        }

        /// <summary>
        /// Draws uniformly among unused items and removes the one chosen. It needs at least one
        /// unused item, since an empty list makes the indexer throw.
        /// </summary>
        int GetRandomIndex()
        {
            int randomIndex = _rnd.Next(0, _unselectedItems.Count);
            int result = _unselectedItems[randomIndex];
            _unselectedItems.Remove(result);
            return result;
        }

        AbstractAction BottleExplosionMove(string selectedItem)
        {
            return new FuncAction(() =>
                {
                    // The action may run when no scene exists, and in that case it does nothing.
                    if (MiniGameEngine == null ||
                        MiniGameEngine.CurrentRound == null ||
                        MiniGameEngine.CurrentRound.Scene == null)
                    {
                        return;
                    }
                    if (_bottleExplosion == null)
                    {
                        _bottleExplosion = MiniGameEngine.CurrentRound.Scene.BFSearch<SceneObject>("bottle_explosion");
                        // Zeroing position and origin makes the explosion sit at its new holder's
                        // origin after each move.
                        _bottleExplosion.Model.Position = Vector2D.Zero;
                        _bottleExplosion.Model.Origin = Vector2D.Zero;
                    }
                    SceneObject selectedBottle = MiniGameEngine.CurrentRound.Scene.BFSearch<SceneObject>(selectedItem);
                    SceneObject holder = selectedBottle.BFSearch<SceneObject>("bottle_explosion_holder");

                    // The explosion is detached from its current parent before being attached, so
                    // it only ever has one parent.
                    _bottleExplosion.SceneParent.RemoveChild(_bottleExplosion);

                    holder.AddChild(_bottleExplosion);
                }, true);
        }

        AbstractAction ResetParticle(params string[] particleIds)
        {
            return new FuncAction(() =>
                {
                    foreach (string id in particleIds)
                    {
                        // When there is no current round, every id is skipped; otherwise each
                        // particle object under the named scene node is reset.
                        if (MiniGameEngine.CurrentRound == null)
                        {
                            continue;
                        }
                        var particles = MiniGameEngine.CurrentRound.Scene.FindById<SceneObject>(id).FindByType<ParticleSceneObject>();
                        foreach (ParticleSceneObject particle in particles)
                        {
                            particle.Reset();
                        }
                    }
                }, true);
        }

        int GetColorIndex(int itemIndex)
        {
            // Returns one plus the position of the group holding the item. Item 9 is in the third
            // group, so it gives 3, and an index in no group gives 1.
            int colorIndex = 1;
            for (int i = 0; i < _itemColors.Count; i++)
            {
                if (_itemColors[i].Contains(itemIndex))
                {
                    colorIndex += i;
                    break;
                }
            }
            return colorIndex;
        }

        string GetFormula(BonusLevelResponse response)
        {
            // The multiplier is totalWin divided by totalbet in floating point, so 500 and 50 give
            // the numbers 10, 50 and 500. A zero bet gives an infinite or NaN multiplier instead
            // of throwing.
            return string.Format("{0} X {1} = {2}",
                StringFormater.StringSeparatedByCommaFromNumber(response.totalWin/(double)response.totalbet),
                StringFormater.StringSeparatedByCommaFromNumber(response.totalbet),
                StringFormater.StringSeparatedByCommaFromNumber(response.totalWin));
        }
    }
}
