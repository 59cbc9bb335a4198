/*
 * Drives the visuals of a burger-building pick bonus by turning each server bonus response into
 * round messages. The dynamic actions in those messages load ingredient scenes, stack them, raise
 * the dish and cue the next pick prompt. Each ingredient is named Ingredient{n} from a running
 * step counter and attached under the previous ingredient's holder. So the counter, the last
 * ingredient id and the last holder form a chain that every path must advance in order. A
 * three-value state moves from waiting to cooking on the first winning pick and to cooked when the
 * bonus closes; GetRestoredBurger rebuilds the same state and stack from a restore message.
 */
namespace Plugin.Common.Minigame
{
    using System;
    using System.Collections.Generic;
    using System.Linq;

    using ValvoRix.Infrastructure;
    using ValvoRix.Infrastructure.Helpers;

    using BrivaRix.Common.Utils;

    using Evtero;
    using Evtero.Actions;

    using MinigameEngine.Core.Messaging;
    using MinigameEngine.Infrastructure.Executor.CustomAction;
    using MinigameEngine.Infrastructure.Executor.Extensions;
    using MinigameEngine.Infrastructure.Interface;
    using MinigameEngine.Infrastructure.Messaging;

    using ReelsEngine;

    using SceneObject = Evtero.Scene.SceneObject;
    using TextSceneObject = Evtero.Scene.TextSceneObject;

    using Slots.Common.Utils;

    using Slots.Common.Plugin.Model;

    /// <summary>
    /// Keeps per-bonus mutable state, so one instance should follow one bonus round from restore or
    /// first pick to the end.
    /// </summary>
    internal class BurgerBuilder
    {
        /// <summary>
        /// Number of pickable items; index ranges 0..24 are built from it for pick states and
        /// not-selected items.
        /// </summary>
        private const int MAX_PICKS = 25;
        private const int BUN_BURGER_BUNS_COUNT = 2;
        /// <summary>
        /// Pick prompts are only shown while the step counter is below this, so late in a tall
        /// burger no further prompt animation is started.
        /// </summary>
        private const int MAX_STEP_TO_SHOW_PICK_A_TOPPING = 16;
        /// <summary>
        /// Below this step the multiplier message targets the bun of the last ingredient; from here
        /// on it targets the fixed bun multiplier element.
        /// </summary>
        private const int MAX_STEP_TO_MOVING_MULTIPLIER_PANEL = 23;
        /// <summary>
        /// Bacon count that selects the six-bacon burger name, and the modulus for cycling bacon
        /// sound events 0..5.
        /// </summary>
        private const int MAX_BACONS = 6;
        /// <summary>
        /// The fully loaded name needs strictly more ingredients than this, so 21 or more.
        /// </summary>
        private const int MIN_FULL_LOADED_BURGER_INGREDIENTS_COUNT = 20;

        private const int BUN = 0;
        private const int BACON = 1;

        /// <summary>
        /// Ingredient type codes as they appear in the response's prize lists; BUN and BACON above
        /// use the same code space.
        /// </summary>
        private static readonly int[] BEEF = new[] { 2, 3, 4 };
        private static readonly int[] CHEESES = new[] { 7, 8, 9 };
        private static readonly int[] VEGETABLES = new[] { 11, 12, 13, 14, 15, 16, 17 };
        private static readonly int[] SAUCES = new[] { 18, 19, 20, 21 };
        private const int CHICKEN = 6;
        private const int CHILI = 5;

        private const string BACON_PATTERN = "bacon{0}";
        private const string BACON_SOUND_ID = "bacon_sound";
        private const string BG_STATE_KEY = "BgState";
        private const string BLUE_BG_STATE = "blue";
        public const string CUSTOM_ACTIONS_KEY = "CustomActions";
        private const string DEFAULT_STATE = "default";
        private const string DELAY_STATE_PATTERN = "delay_{0}";
        private const string DIM_STATE = "dim";
        private const string DISH_HOLDER_ID = "dish_holder";
        private const string DISH_ID = "dish";
        private const string ELEMENT_ID_KEY = "ElementId";
        private const string EVENT_ID_KEY = "EventId";
        private const string FIND_A_BUN_STATE = "find_a_bun";
        /// <summary>
        /// Child holder path of an ingredient, e.g. Ingredient3 gives Ingredient3.holder; the next
        /// ingredient is attached there.
        /// </summary>
        private const string HOLDER_PATTERN = "{0}.holder";
        private const string INGREDIENT_ID_KEY = "IngredientId";
        private const string INGREDIENT_PATH_KEY = "IngredientPath";
        private const string INGREDIENT_PATTERN = "Ingredient{0}";
        private const string INGREDIENT_TYPE_KEY = "IngredientType";
        private const string ITEM_PATTERN = "item_{0}";
        private const string MILIPLIERS_INDEXES_KEY = "MilipliersIndexes";
        private const string MILIPLIERS_STATES_KEY = "MilipliersStates";
        private const string MULTIPLIER_KEY = "Multiplier";
        private const string MULTIPLIER_STATE_PATTERN = "mult_x{0}";
        private const string NOT_SELECTED_ITEMS_KEY = "NotSelectedItems";
        private const string PRIZE_PATH_PATTERN = "bonus/round/prize{0}.object";
        private const string PRIZE_PATTERN = "prize{0}";
        private const string RESTORED_TYPES_KEY = "RestoredTypes";
        private const string RESTORED_VALUES_KEY = "RestoredValues";
        private const string SELECTED_ITEMS_KEY = "SelectedItems";
        private const string STATE_STATE = "anim";
        private const string STATIC_STATE = "static";
        private const string TARGET_HOLDER_KEY = "TargetHolder";
        private const string TOP_PATH = "top";
        private const string WIM_STATE = "win";
        private const string WIN_TXT_ID = "win_txt";
        private const string YELLOW_BG_STATE = "yellow";
        public const string START_SOUND_STATE = "StartSoundState";
        private const string BUN_MULTIPLIER_ID = "bun_multiplier";
        private const string ADD_COMPONENT_ACTIONS_KEY = "AddComponentActions";
        private const string BONUS_ROUND_PATH_PATTERN = "bonus/round/{0}.object";

        /// <summary>
        /// WaitCooking until a pick wins anything, Cooking while ingredients stack, Cooked once the
        /// bonus reports it is closed.
        /// </summary>
        private enum BurgerState
        {
            Cooking,
            Cooked,
            WaitCooking
        }

        private BurgerState _burgerState = BurgerState.WaitCooking;
        /// <summary>
        /// Index of the next ingredient to place; it names scene ids and drives prompt timing and
        /// the multiplier target.
        /// </summary>
        private int _step;
        private int _multiplier = 1;
        private string _lastIngredientId;
        /// <summary>
        /// Starts at the root holder of the scene and then follows the most recently placed
        /// ingredient's holder.
        /// </summary>
        private string _lastHolder = "holder";
        /// <summary>
        /// Shared by all instances; used for random bacon looks and random burger names.
        /// </summary>
        private static readonly Random _rnd = new Random();
        /// <summary>
        /// Total win seen on the previous response; the bacon count is derived from the increase
        /// over it.
        /// </summary>
        private double _previousTotalWin;
        /// <summary>
        /// Bacons won on the bacon pick; used to repeat bacon in a restored stack, to adjust pick
        /// step and for the six-bacon name.
        /// </summary>
        private int _winBaconsCount;
        /// <summary>
        /// Evaluated on every use, so actions see the round current at that time; several builders
        /// return an empty action when it yields null.
        /// </summary>
        private readonly Func<IRound> _currentRound;

        public BurgerBuilder(Func<IRound> currentRound)
        {
            _currentRound = currentRound;
        }

        /// <summary>
        /// Reads the restore lists, treating the indexes and prize types as parallel (entry i of
        /// each is the same pick). It sets the cooking state and multiplier, adds a round update
        /// with per-pick states to restoreMessages, and returns a round end message that rebuilds
        /// the stack.
        /// </summary>
        public IRoundMessage GetRestoredBurger(BonusLevelResponse bonusMessage, List<IMessageCore> restoreMessages)
        {
            var restoredValues = bonusMessage.GetAdditionalValueList<int>("RESTORE_ICONS");
            var restoredIndexes = bonusMessage.GetAdditionalValueList<int>("USER_CHOISE_IN_NEW_LEWEL");
            var prizesType = bonusMessage.GetAdditionalValueList<int>("PRIZE_TYPES");
            _winBaconsCount = bonusMessage.GetAdditionalValue<int>("KEYS_COUNTER");
            // The bacon prize's restored value is scaled by the bacon count, so one bacon pick
            // shows the total of all its bacons.
            if (prizesType.Contains(BACON))
            {
                restoredValues[prizesType.IndexOf(BACON)] *= _winBaconsCount;
            }

            // Per-pick event: dim before the first bun, win from the first bun on, or find_a_bun
            // for every pick when no bun exists.
            var milipliersStates = new List<string>(restoredValues.Count);
            var indexes = Enumerable.Range(0, MAX_PICKS).ToList();
            var states = new string[MAX_PICKS];
            string eventValue = prizesType.Contains(BUN) ? DIM_STATE : FIND_A_BUN_STATE;
            var state = DEFAULT_STATE;
            var multipliersCount = 0;
            // Each pick's state is written before a bun updates it. For types [11, 0, 2, 0] the
            // states are default, default, default, default, and the second bun switches to
            // mult_x2. The unpicked items then all get mult_x2 and the multiplier becomes 2.
            for (var i = 0; i < restoredIndexes.Count; ++i)
            {
                states[restoredIndexes[i]] = state;
                if (prizesType[i] == BUN)
                {
                    ++multipliersCount;
                    eventValue = WIM_STATE;

                    if (multipliersCount > 1)
                    {
                        state = string.Format(MULTIPLIER_STATE_PATTERN, multipliersCount);
                    }
                }

                milipliersStates.Add(eventValue);
            }

            // Items never picked take the state reached after the last bun, so the grid shows the
            // current multiplier.
            foreach (var index in indexes)
            {
                if (!restoredIndexes.Contains(index))
                {
                    states[index] = state;
                }
            }

            // A bun has been found, so cooking resumes; without one the round still waits for the
            // first bun.
            _burgerState = prizesType.Contains(BUN) ? BurgerState.Cooking : BurgerState.WaitCooking;

            // Each restored bun counts as one multiplier step; with no bun the multiplier keeps
            // its previous value.
            if (multipliersCount > 0)
            {
                _multiplier = multipliersCount;
            }

            var updateRoundMessage = new RoundMessage(MessageResult.RoundUpdateResult);
            updateRoundMessage.SetValue(ELEMENT_ID_KEY, restoredIndexes);
            updateRoundMessage.SetValue(EVENT_ID_KEY, milipliersStates);
            updateRoundMessage.SetValue(RESTORED_VALUES_KEY, restoredValues);
            updateRoundMessage.SetValue(RESTORED_TYPES_KEY, prizesType);
            updateRoundMessage.SetValue(BG_STATE_KEY, _burgerState == BurgerState.Cooking ? YELLOW_BG_STATE : BLUE_BG_STATE);
            updateRoundMessage.SetValue(MILIPLIERS_INDEXES_KEY, indexes);
            updateRoundMessage.SetValue(MILIPLIERS_STATES_KEY, states);
            restoreMessages.Add(updateRoundMessage);

            // The round end message carries the restored total and marks all picks as used.
            var unCompressedRoundMessage = new RoundMessage(MessageResult.RoundEndResult)
                                               {
                                                   TotalWin = (long)bonusMessage.bonusWinSum,
                                                   Picks = MAX_PICKS
                                               };
            unCompressedRoundMessage.SetValue(START_SOUND_STATE, new object[0]);
            // The stack rebuild is attached as a dynamic action, so it runs when the client
            // executes this message, not here.
            unCompressedRoundMessage.DynamicActions.Add(CUSTOM_ACTIONS_KEY, BuildRestoredBurger(prizesType));

            // Seeds the win baseline so the next bacon pick's count is computed from the restored
            // total.
            _previousTotalWin = bonusMessage.bonusWinSum;

            return unCompressedRoundMessage;
        }

        /// <summary>
        /// Only builds a stack when a bun was found; the double lazy wrapping defers both scene
        /// lookup and loading until the action runs.
        /// </summary>
        private AbstractAction BuildRestoredBurger(List<int> restoredPrizes)
        {
            if (!restoredPrizes.Contains(BUN))
            {
                return new EmptyAction();
            }

            return new LazyAction(() => new FuncAction(() => MakeRestoredBurger(restoredPrizes)));
        }

        /// <summary>
        /// Rebuilds the stack from the first bun on by loading each prize scene and chaining it
        /// under the last holder. It sums the dish rise and moves the dish once at the end, with no
        /// animations, and then cues the next pick.
        /// </summary>
        private void MakeRestoredBurger(List<int> restoredPrizes)
        {
            var scene = _currentRound().Scene;
            // Prizes before the first bun are not part of the burger.
            var prizes = restoredPrizes.SkipWhile(i => i != BUN).ToList();
            var dish = scene.FindById<SceneObject>(DISH_ID);
            var heightDelta = scene.FindById<SceneObject>(DISH_HOLDER_ID).Model.Size.Height;

            var moveDishAction = 0;

            for (var i = 0; i < prizes.Count; ++i)
            {
                // Bacon is placed once per won bacon; every other prize is placed once.
                for (var j = 0; j < (prizes[i] == BACON ? _winBaconsCount : 1); ++j)
                {
                    // Chili and sauces sit without adding height, matching MoveDish, so they do
                    // not raise the dish.
                    if (prizes[i] != CHILI && !SAUCES.Contains(prizes[i]))
                    {
                        moveDishAction += heightDelta;
                    }
                    var prize = SceneHelper.LoadScene(scene.ContentManager, scene.Game, string.Format(PRIZE_PATH_PATTERN, prizes[i]), "root");

                    // Picks one of bacon1..bacon3 at random for each bacon's look.
                    if (prizes[i] == BACON)
                    {
                        prize
                            .BFSearch<SceneObject>("bacon")
                            .PostStateMachineEvent(string.Format(BACON_PATTERN, _rnd.Next(1, 4)));
                    }

                    // Advances the step per placed piece, keeping ids in sync with live cooking,
                    // where each bacon also takes its own step.
                    _lastIngredientId = string.Format(INGREDIENT_PATTERN, _step++);
                    prize.Id = _lastIngredientId;
                    prize.PostStateMachineEvent(STATIC_STATE);
                    scene.FindByUniqueId(_lastHolder).AddSceneAsChild(prize);

                    // The next piece attaches under this one's holder.
                    _lastHolder = string.Format(HOLDER_PATTERN, _lastIngredientId);
                }
            }

            // One jump by the summed heights, e.g. four non-sauce pieces raise the dish by four
            // holder heights.
            dish.Model.Position = new Vector2D(dish.Model.Position.X, dish.Model.Position.Y + moveDishAction);

            // Shows static when only the bun is placed, otherwise a delayed prompt whose delay
            // comes from GetPickStep.
            if (_step < MAX_STEP_TO_SHOW_PICK_A_TOPPING)
            {
                _currentRound().ProceedMessage(StartPickAnimation(prizes.Count == 1 ? STATIC_STATE : DELAY_STATE_PATTERN));
            }
        }

        /// <summary>
        /// Produces the messages for one pick: state change, cooking step, optional multiplier
        /// change and optional bun-only burger message.
        /// </summary>
        public IEnumerable<IMessageCore> AppendIngredient(BonusLevelResponse response, SelectionEventArgs selectionArgs)
        {
            // ToList forces both sequences to run in full here, in this order. The state change is
            // applied before the cooking step picks its message kind. Step and last ingredient
            // updates also land before the multiplier message reads them.
            foreach (var message in UpdateCookingState(response, selectionArgs).Union(GetCookStepMessage(response, selectionArgs)).ToList())
            {
                yield return message;
            }

            // IsMultiplierChanged also stores the new multiplier, so it must be called once per
            // response.
            if (IsMultiplierChanged(response))
            {
                yield return GetMultiplierMessage(response);
            }

            if (_burgerState == BurgerState.Cooked && IsBunBurger(response))
            {
                yield return GetBunBurgerMessage(response);
            }

            // Updated only after enumeration, so the bacon count above still used the previous
            // total.
            _previousTotalWin = response.amount;
        }

        /// <summary>
        /// True when the burger from the first bun on is exactly two buns.
        /// </summary>
        private bool IsBunBurger(BonusLevelResponse response)
        {
            var ingredients = GetBurgerIngredients(response);
            return (ingredients.Count == BUN_BURGER_BUNS_COUNT) && (ingredients.All(i => i == BUN));
        }

        /// <summary>
        /// SelectedValue is the total minus the sum of icon values from the first bun on, and the
        /// message targets the last placed ingredient.
        /// </summary>
        private IMessageCore GetBunBurgerMessage(BonusLevelResponse response)
        {
            var bunBurgerMessage = new RoundMessage(MessageResult.GameAction)
                       {
                           TotalWin = (long)response.amount,
                           SelectedValue = (long)(response.amount - response.icons.Skip(response.additionalIcons.IndexOf(BUN)).Sum())
                       };
            bunBurgerMessage.SetValue(TARGET_HOLDER_KEY, _lastIngredientId);
            return bunBurgerMessage;
        }

        /// <summary>
        /// Yields the pick result, then the ingredient placement messages, then a round end with
        /// the total. The pick result is a user action while waiting and a game action otherwise.
        /// The step advances after placement only while cooking.
        /// </summary>
        private IEnumerable<IMessageCore> GetCookStepMessage(BonusLevelResponse response, SelectionEventArgs selectionArgs)
        {
            // The newest prize type is the last entry of the response's additional icons.
            var ingredientType = (int)response.additionalIcons.Last();
            var gameActionResult = new RoundMessage
                                       {
                                           SelectionArgs = selectionArgs,
                                           SelectedValue = (long)response.levelAmount,
                                           Result = _burgerState == BurgerState.WaitCooking ? MessageResult.UserActionsResult : MessageResult.GameActionResult
                                       };

            gameActionResult.SetValue(INGREDIENT_TYPE_KEY, ingredientType);
            yield return gameActionResult;

            foreach (var message in FillBurgerIngredient(ingredientType, response))
            {
                yield return message;
            }

            var totalWin = (long)response.amount;
            // For a bun-only burger the shown total is reduced to the sum of icon values from the
            // first bun on.
            if (_burgerState == BurgerState.Cooked && IsBunBurger(response))
            {
                totalWin = response.icons.Skip(response.additionalIcons.IndexOf(BUN)).Sum();
            }

            yield return new RoundMessage(MessageResult.RoundEndResult) { TotalWin = totalWin };

            // Runs after placement because the cooking builders name the new piece from the
            // current step; the bacon builder leaves the step one short so this increment
            // completes it.
            if (_burgerState == BurgerState.Cooking)
            {
                ++_step;
            }
        }

        /// <summary>
        /// Waiting adds nothing, cooking adds the picked ingredient (bacon has its own builder),
        /// and cooked adds the top bun.
        /// </summary>
        private IList<IMessageCore> FillBurgerIngredient(int ingredientType, BonusLevelResponse response)
        {
            var messages = new List<IMessageCore>();

            switch (_burgerState)
            {
                case BurgerState.Cooking:
                    messages.AddRange(ingredientType != BACON ? GetCookingMessages(ingredientType) : GetCookingBaconMessages(ingredientType, response));
                    break;
                case BurgerState.Cooked:
                    messages.AddRange(GetCookedMessages());
                    break;
            }
            
            return messages;
        }

        /// <summary>
        /// Message creation order matters: the add message captures the current holder before it is
        /// advanced to the new piece's holder.
        /// </summary>
        private IEnumerable<IMessageCore> GetCookingMessages(int ingredientType)
        {
            _lastIngredientId = string.Format(INGREDIENT_PATTERN, _step);
            var prizePath = string.Format(PRIZE_PATTERN, ingredientType);
            yield return MakeAddIngredientMessage(prizePath);

            yield return PlayAnimation(_lastIngredientId, STATE_STATE, ingredientType);

            _lastHolder = string.Format(HOLDER_PATTERN, _lastIngredientId);

            // The first piece (step 0) prompts with static; later pieces use the delayed prompt.
            if (_step < MAX_STEP_TO_SHOW_PICK_A_TOPPING)
            {
                yield return StartPickAnimation(_step == 0 ? STATIC_STATE : DELAY_STATE_PATTERN);
            }
        }

        /// <summary>
        /// Derives how many bacons the pick won and adds one piece per bacon. Each piece's
        /// animation is preceded by a bacon look, a win text update and a sound.
        /// </summary>
        private IEnumerable<IMessageCore> GetCookingBaconMessages(int ingredientType, BonusLevelResponse response)
        {
            var prizePath = string.Format(PRIZE_PATTERN, ingredientType);
            var baconCost = response.levelAmount;
            // Win of this pick, divided by the multiplier, in units of the level amount. E.g.
            // totals 100 to 160 with multiplier 2 give 30; at a level amount of 10 that is 3
            // bacons.
            var freebieWin = (response.amount - _previousTotalWin) / response.multiplayer;

            _winBaconsCount = (int)(freebieWin / baconCost);

            for (var i = 0; i < _winBaconsCount; ++i)
            {
                _lastIngredientId = string.Format(INGREDIENT_PATTERN, _step++);
                yield return MakeAddIngredientMessage(prizePath);
                // The picked item's win text shows the running bacon total, e.g. 10, 20, 30 for
                // three bacons costing 10.
                yield return
                    PlayAnimation(_lastIngredientId, STATE_STATE, ingredientType, 
                        ChangeBaconState(_lastIngredientId + ".bacon", string.Format(BACON_PATTERN, _rnd.Next(1, 4)), 
                        i , response.userSelection, baconCost * i + baconCost));
                _lastHolder = string.Format(HOLDER_PATTERN, _lastIngredientId);
            }

            // Undoes the last increment so GetCookStepMessage's increment lands the step just past
            // the last bacon. E.g. from step 5 three bacons take 5..7, the step goes 8 then 7, and
            // it ends at 8.
            if (--_step < MAX_STEP_TO_SHOW_PICK_A_TOPPING)
            {
                yield return StartPickAnimation(DELAY_STATE_PATTERN);
            }
        }

        /// <summary>
        /// Adds the top bun under the last holder and animates it as a bun, which raises the dish.
        /// </summary>
        private IEnumerable<IMessageCore> GetCookedMessages()
        {
            _lastIngredientId = string.Format(INGREDIENT_PATTERN, _step);
            yield return MakeAddIngredientMessage(TOP_PATH);
            yield return PlayAnimation(_lastIngredientId, STATE_STATE, BUN);
        }

        /// <summary>
        /// The add action is built now, capturing the current id and holder, though it attaches the
        /// piece only when executed.
        /// </summary>
        private IMessageCore MakeAddIngredientMessage(string prizePath)
        {
            return new RoundMessage(MessageResult.RoundEndAction)
                       {
                           DynamicActions = { { ADD_COMPONENT_ACTIONS_KEY, AddIngredientAction(prizePath, _lastIngredientId, _lastHolder) } }
                       };
        }

        /// <summary>
        /// Loads the piece scene from bonus/round/{path}.object immediately. Attaching it under the
        /// holder and giving it the id is deferred to the returned action; a missing round or scene
        /// gives an empty action.
        /// </summary>
        private AbstractIntervalAction AddIngredientAction(string prizePath, string lastIngredientId, string lastHolder)
        {
            var round = _currentRound();
            if (round == null)
            {
                return new EmptyAction();
            }

            var scene = round.Scene;
            var prize = SceneHelper.LoadScene(scene.ContentManager, scene.Game, string.Format(BONUS_ROUND_PATH_PATTERN, prizePath), "root");
            if (prize != null)
            {
                return new FuncAction(
                    () =>
                        {
                            prize.Id = lastIngredientId;
                            scene.FindByUniqueId(lastHolder).AddChild(prize);
                        });
            }

            return new EmptyAction();
        }


        /// <summary>
        /// Wraps the animation sequence from MoveDish as a round end event.
        /// </summary>
        private IMessageCore PlayAnimation(string elementId, string state, int ingredientType, AbstractIntervalAction beforeAnim = null)
        {
            return new RoundMessage(MessageResult.RoundEndEvent)
                       {
                           DynamicActions = { { CUSTOM_ACTIONS_KEY, MoveDish(elementId, state, ingredientType, beforeAnim) } }
                       };
        }

        /// <summary>
        /// Runs the optional pre-step, plays the piece's state and waits, then raises the dish by
        /// one holder height with a linear move. Chili and sauces skip the rise. Scene lookups are
        /// lazy so they find objects added by earlier actions.
        /// </summary>
        private AbstractIntervalAction MoveDish(string elementId, string state, int ingredientType, AbstractIntervalAction beforeAnim)
        {
            var round = _currentRound();
            if (round == null)
            {
                return new EmptyAction();
            }

            return
                new SequenceAction(
                    beforeAnim ?? new EmptyAction(),
                    new LazyAction(() => round.Scene.FindById<SceneObject>(elementId).PostStateMachineEventAndWait(state, 0.0f)),
                    (ingredientType == CHILI || SAUCES.Contains(ingredientType)) ? new EmptyAction() : new LazyAction(
                        () => 
                        {
                            var dish = round.Scene.FindById<SceneObject>(DISH_ID);
                            var heightDelta = round.Scene.FindById<SceneObject>(DISH_HOLDER_ID).Model.Size.Height;
                            return new MoveToPosition(
                                dish, 
                                new Vector2D(dish.Model.Position.X, dish.Model.Position.Y + heightDelta))
                                .WithInterpolateFunction(Vector2D.LinearInterpolation).WithDuration(500);
                        }));
        }

        /// <summary>
        /// Three steps in order: set the bacon piece's look, write the amount into the picked
        /// item's win text, and post a bacon sound event cycling bacon0..bacon5 by index.
        /// </summary>
        private AbstractIntervalAction ChangeBaconState(string elementId, string state, int index, int userSelection, double amount)
        {
            var round = _currentRound();
            if (round == null)
            {
                return new EmptyAction();
            }

            return
                new SequenceAction(
                    new FuncAction(
                        () =>
                        round.Scene.FindByUniqueId(elementId)
                             .PostStateMachineEvent(state)),
                             new FuncAction(() =>
                          round.Scene
                                .BFSearch<SceneObject>(string.Format(ITEM_PATTERN, userSelection))
                                .BFSearch<TextSceneObject>(WIN_TXT_ID).Text = amount.ToCommaSeparatedString()),
                    new FuncAction(() => round.Scene.BFSearch<SceneObject>(BACON_SOUND_ID).PostStateMachineEvent(string.Format(BACON_PATTERN, index % MAX_BACONS))));
        }

        /// <summary>
        /// Compares and stores in one call, so a second call for the same response returns false.
        /// </summary>
        private bool IsMultiplierChanged(BonusLevelResponse response)
        {
            if (_multiplier == response.multiplayer)
            {
                return false;
            }

            _multiplier = response.multiplayer;
            return true;
        }

        private RoundMessage GetMultiplierMessage(BonusLevelResponse response)
        {
            var multiplierMessage = new RoundMessage(MessageResult.RoundUpdateAction);
            multiplierMessage.SetValue(MULTIPLIER_KEY, response.multiplayer);
            // Lists every index 0..24 the user has not chosen in this response.
            multiplierMessage.SetValue(NOT_SELECTED_ITEMS_KEY, Enumerable.Range(0, MAX_PICKS).Where(i => !response.userChoices.Contains(i)));
            multiplierMessage.SetValue(ELEMENT_ID_KEY, _step < MAX_STEP_TO_MOVING_MULTIPLIER_PANEL ? _lastIngredientId + ".bun" : BUN_MULTIPLIER_ID);
            return multiplierMessage;
        }

        /// <summary>
        /// The first pick with a positive total starts cooking and announces the selected items. A
        /// closed bonus marks the burger cooked in the same response, so the top bun is added then.
        /// </summary>
        private IEnumerable<IMessageCore> UpdateCookingState(BonusLevelResponse response, SelectionEventArgs selectionArgs)
        {
            if (_burgerState == BurgerState.WaitCooking && response.amount > 0)
            {
                _burgerState = BurgerState.Cooking;

                var stateMessage = new RoundMessage { Result = MessageResult.RoundUpdateEvent, SelectionArgs = selectionArgs };
                stateMessage.SetValue(SELECTED_ITEMS_KEY, response.userChoices);
                yield return stateMessage;
            }

            if (response.GetBonusState() == BonusState.Closed)
            {
                _burgerState = BurgerState.Cooked;
            }
        }

        /// <summary>
        /// The event pattern gets the pick step inserted, e.g. delay_5; a pattern without a
        /// placeholder such as static is passed through unchanged.
        /// </summary>
        public IRoundMessage StartPickAnimation(string eventId = DELAY_STATE_PATTERN)
        {
            var animMessage = new RoundMessage(MessageResult.UserActionsMessage);
            animMessage.SetValue(EVENT_ID_KEY, string.Format(eventId, GetPickStep()));
            animMessage.SetValue(TARGET_HOLDER_KEY, _lastHolder);
            return animMessage;
        }

        private int GetPickStep()
        {
            // Counts a multi-bacon pick as one step: at step 6 with 3 bacons the pick step is 4,
            // which maps to 5.
            var pickStep = _step - (_winBaconsCount > 0 ? _winBaconsCount - 1 : 0);

            // Maps the pick step to 2 below 3, 5 below 5, and 8 otherwise.
            if (pickStep < 3)
            {
                return 2;
            }

            if (pickStep < 5)
            {
                return 5;
            }

            return 8;
        }

        /// <summary>
        /// Maps multiplier 2 and 3 to stamp states; any other value uses the default state.
        /// </summary>
        public static string GetStampState(BonusLevelResponse response)
        {
            switch (response.multiplayer)
            {
                case 2:
                    return "double";
                case 3:
                    return "triple";
                default:
                    return DEFAULT_STATE;
            }
        }

        /// <summary>
        /// Checks run in order and the first match wins, so e.g. a burger with two beef pieces and
        /// six bacons gets a beef name. Several cases pick a random name from a set.
        /// </summary>
        public string GetBurgerState(BonusLevelResponse response)
        {
            var ingredients = GetBurgerIngredients(response);

            // • 2 пекарні булочки без соуса  - “Bunworks”: //1 prize
            if (ingredients.All(i => i == BUN))
            {
                // All on an empty list is true, so a response with no bun also yields this name.
                return "bun";
            }

            // в будь якому – “Fully Loaded Burger”  - бургер завантажений різними “начинками”
            if (ingredients.Count > MIN_FULL_LOADED_BURGER_INGREDIENTS_COUNT)
            {
                return "fully_loaded";
            }

            // із посиленням “Big Beefu”/“Beefalicious”/”Cowlossal” - бургер з двох найбільших призів (м’ясних) 
            if (ingredients.Count(i => BEEF.Contains(i)) > 1)
            {
                return GetRandomItem(new[] { "big_beefu", "beefalicious", "cowlossal" });
            }

            // із посиленням «Maxx Bacon» (6 беконів)
            if (_winBaconsCount == MAX_BACONS)
            {
                return "6_degrees";
            }

            // із посиленням «Чіз макс» ( не менше 3х будь-якого сиру ) – “CheesyDoes”/“TakeCheesy”
            if (ingredients.Count(i => CHEESES.Contains(i)) > 2)
            {
                return GetRandomItem(new[] { "cheesy_does", "take_cheesy" });
            }

            // курятина з м’ясних наповнювачів – “Chickenator” - // 1 prize
            if (ingredients.Contains(CHICKEN) && BEEF.All(b => !ingredients.Contains(b)))
            {
                return "chickenator";
            }

            // чилі з м’ясних наповнювачів – “El Diablo”/“Blazin’” // 1 prize
            if (ingredients.Contains(CHILI) && !ingredients.Contains(CHICKEN) && BEEF.All(b => !ingredients.Contains(b)))
            {
                return GetRandomItem(new[] { "el_diablo", "blazin" });
            }

            // >=2 овочі без м’яса, чилі та куряти - “Veggie”; “Very Veggie”; “Veggielicious”
            if (ingredients.Count(i => VEGETABLES.Contains(i)) > 1 &&
                !ingredients.Contains(CHICKEN) &&
                !ingredients.Contains(BACON) &&
                !ingredients.Contains(CHILI) &&
                BEEF.All(b => !ingredients.Contains(b)))
            {
                return GetRandomItem(new[] { "veggie", "very_veggie", "veggielicious" });
            }

            // > 3х призів – “Yommy Monster”
            if (ingredients.Count > 3)
            {
                return GetRandomItem(new[] { "yommy_monster", "big_bun", "big_boy" });
            }

            // Mini Bun (1 prize)
            return GetRandomItem(new[] { "mini_bun", "petite" });
        }

        /// <summary>
        /// Takes the prize types from the first bun on; with no bun the list is empty.
        /// </summary>
        private static List<int> GetBurgerIngredients(BonusLevelResponse response)
        {
            return response.additionalIcons.Cast<int>().SkipWhile(i => i != BUN).ToList();
        }

        /// <summary>
        /// Uniform pick from the array using the shared generator.
        /// </summary>
        private static string GetRandomItem(string[] array)
        {
            return array[_rnd.Next(array.Length)];
        }
    }
}
