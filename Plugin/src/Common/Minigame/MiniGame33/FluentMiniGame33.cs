/*
 * Defines a five-stage pick game through a fluent engine: a hero choice, four jewel levels each
 * guarded by a beast and a gate, and a final totem pick. DefineBehaviour wires engine events to
 * handlers. Each server response for a coloured level goes to ProcessCurrentLevel with that
 * level's entry from Levels. That method reveals the pick and then the rest, and either opens the
 * gate and activates the next choice, or lets the beast attack and finishes the game. The Define*
 * methods bind the logical keys used here to sound files, scenes, scene objects, choice groups and
 * state names.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Plugin.Common.Minigame.Fluent.Core.Definition;
using Plugin.Common.Minigame.Fluent.Core.Engine;
using Slots.Common.Plugin.Model;
using Slots.Common.Utils;

namespace Plugin.Common.Minigame.MiniGame33
{
    public class FluentMiniGame33 : Fluent.Core.IFluentMiniGame
    {
        #region States

        /// <summary>
        /// Key of the chosen hero object, Boy or Girl. ProcessChooseAHero sets it, and every later
        /// state change for the hero reads it. GreenItems is only activated after this is set, so
        /// the level handlers always find it filled.
        /// </summary>
        private string Hero;
        /// <summary>
        /// Loop sound tied to the hero: Wheep for the boy and an empty key for the girl. It is
        /// stopped while the hero runs and restarted when the next choice opens.
        /// </summary>
        private string HeroSound;

        #endregion

        #region Messages

        private const string LevelMessageFirstLine = "Choose a jewel!";
        /// <summary>
        /// The {0} takes the name of the beast guarding the next gate. After the tiger level, for
        /// example, it reads "A fake will release the snake!".
        /// </summary>
        private const string LevelMessage = "A fake will release the {0}!";
        private const string LastLevelMessageFirstLine = "You made it!";
        private const string LastLevelMessage = "Choose a golden idol!";

        #endregion

        #region IDs

        // Sound keys:
        private const string SelectACharachter = "SelectACharachter";
        private const string Rainning = "Rainning";
        private const string Congratulations = "Congratulations";
        private const string Background = "Background";
        private const string TotemBackground = "TotemBackground";
        private const string CongratulationsOnLoose = "CongratulationsOnLoose";
        private const string ChooseAHeroBackground = "ChooseAHeroBackground";
        private const string GorillaAttack = "GorillaAttack";
        private const string Loose = "Loose";
        private const string Win = "Win";
        private const string JackPotWin = "JackPotWin";
        private const string Wheep = "Wheep";
        private const string MovingDoor = "MovingDoor";
        private const string SnakeAttack = "SnakeAttack";
        private const string SnakeGoBack = "SnakeGoBack";
        private const string TigerGoBack = "TigerGoBack";

        // Scene keys:
        private const string ChoseAHero = "ChoseAHero";
        private const string Underworld = "Underworld";
        private const string RainScene = "RainScene";
        /// <summary>
        /// HeroSkin and RainScene are areas from which the Boy, Girl and Rain objects are taken.
        /// Those objects are added to the current scene at run time with AddToCurrentScene.
        /// </summary>
        private const string HeroSkin = "HeroSkin";
        private const string TotalWin = "TotalWin";
        private const string LevelInfoFirstLine = "LevelInfoFirstLine";
        private const string LevelInfoSecondLine = "LevelInfoSecondLine";
        private const string Rain = "Rain";
        private const string Boy = "Boy";
        private const string Girl = "Girl";
        private const string Tiger = "Tiger";
        private const string Snake = "Snake";
        private const string Gorilla = "Gorilla";
        private const string Spider = "Spider";
        private const string TigerGate = "TigerGate";
        private const string SnakeGate = "SnakeGate";
        private const string SpiderGate = "SpiderGate";
        private const string GorillaGate = "GorillaGate";
        private const string ItemsAnimation = "ItemsAnimation";
        private const string HeroItems = "HeroItems";
        private const string GreenItemsPlace = "GreenItemsPlace";
        private const string BlueItemsPlace = "BlueItemsPlace";
        private const string PurpureItemsPlace = "PurpureItemsPlace";
        private const string RedItemsPlace = "RedItemsPlace";
        private const string ShadowOnBlueItems = "ShadowOnBlueItems";
        private const string ShadowOnPurpureItems = "ShadowOnPurpureItems";
        private const string ShadowOnRedItems = "ShadowOnRedItems";
        private const string ShadowOnTotemItems = "ShadowOnTotemItems";

        // Items keys:
        private const string GreenItems = "GreenItems";
        private const string BlueItems = "BlueItems";
        private const string PurpureItems = "PurpureItems";
        private const string RedItems = "RedItems";
        /// <summary>
        /// Each coloured group has a Levels entry keyed by its own name. TotemItems has none and is
        /// handled inline in DefineBehaviour.
        /// </summary>
        private const string TotemItems = "TotemItems";

        // State keys:
        private const string ItemsAnimationRun = "ItemsAnimationRun";
        /// <summary>
        /// ItemsAnimationRun and ItemsAnimationReset drive one shared reveal animation. Every
        /// reveal step resets it before running it again.
        /// </summary>
        private const string ItemsAnimationReset = "ItemsAnimationReset";
        private const string RunToBlueItems = "RunToBlueItems";
        private const string RunToPurpureItems = "RunToPurpureItems";
        private const string RunToRedItems = "RunToRedItems";
        private const string RunToTotemItems = "RunToTotemItems";
        private const string RunFromBlueItems = "RunFromBlueItems";
        private const string RunFromPurpureItems = "RunFromPurpureItems";
        private const string RunFromRedItems = "RunFromRedItems";
        private const string RunRain = "RunRain";
        private const string HideShadow = "HideShadow";
        private const string Attack = "Attack";
        private const string Hide = "Hide";

        #endregion

        #region Utils

        /// <summary>
        /// Identity function. It only makes the Define* chains read as The(key, As(value)) and
        /// leaves the value unchanged.
        /// </summary>
        private static readonly Func<string, string> As = x =>   x;

        #endregion

        #region Game behaviour 

        /// <inheritdoc />
        public void DefineBehaviour(IFluentEngine engine)
        {
            // Preloads the same scene path that DefineScenes binds to Underworld.
            engine.Preload("bonus/round1/scene.object");

            // On start, the hero selection scene is shown with its looping welcome music and the
            // HeroItems choice is enabled. Everything after this is driven by server responses.
            engine.OnStart += () =>
            {
                engine.ChangeScene(ChoseAHero);
                engine.PlaySound(ChooseAHeroBackground, true);
                engine.ActivateSingleChoice(HeroItems);
            };

            // A hero pick only plays the selection sound locally. The scene change waits for the
            // response handled next.
            engine.OnChoice(HeroItems, x => engine.PlaySound(SelectACharachter, false));

            engine.OnResponseFor(HeroItems, response =>
            {
                ProcessChooseAHero(response.ServerMessage, engine);
            });

            // The four coloured levels share ProcessCurrentLevel and differ only by their Levels
            // entry. Only RedItems passes true for the last flag.
            engine.OnResponseFor(GreenItems, response =>
            {
                ProcessCurrentLevel(response.ServerMessage, engine, Levels[GreenItems]);
            });

            engine.OnResponseFor(BlueItems, response =>
            {
                ProcessCurrentLevel(response.ServerMessage, engine, Levels[BlueItems]);
            });

            engine.OnResponseFor(PurpureItems, response =>
            {
                ProcessCurrentLevel(response.ServerMessage, engine, Levels[PurpureItems]);
            });

            engine.OnResponseFor(RedItems, response =>
            {
                ProcessCurrentLevel(response.ServerMessage, engine, Levels[RedItems], true);
            });

            engine.OnResponseFor(TotemItems, response =>
            {
                // The totem stage has no places, gate or beast. After the picked item is revealed,
                // the shared animation runs three times, then rain plays and the game finishes.
                var state = ParseJewelItems(TotemItems, TotemItems, response.ServerMessage, engine);

                // For states ["collect", "val_selected", "val"], selectedStates is ["",
                // "val_selected", ""] and notSelectedStates is ["collect", "", "val"]. The pick is
                // therefore shown first, and the others after one animation run.
                var notSelectedStates = state.Select(x => x.EndsWith("_selected") ? string.Empty : x).ToArray();
                var selectedStates = state.Select(x => x.EndsWith("_selected") ? x : string.Empty).ToArray();

                engine.ChangeState(TotemItems, selectedStates);
                engine
                    .ChangeState(ItemsAnimation, ItemsAnimationRun)
                    .Then(() =>
                    {
                        engine.ChangeState(ItemsAnimation, ItemsAnimationReset);
                        engine.ChangeState(TotemItems, notSelectedStates);
                        engine
                            .ChangeState(ItemsAnimation, ItemsAnimationRun)
                            .Then(() =>
                            {
                                // The second reset and run reveals nothing new. Only after it
                                // completes is the rain added.
                                engine.ChangeState(ItemsAnimation, ItemsAnimationReset);
                                engine
                                    .ChangeState(ItemsAnimation, ItemsAnimationRun)
                                    .Then(() =>
                                    {
                                        engine.AddToCurrentScene(Rain);
                                        engine.ChangeState(Rain, RunRain);
                                        engine.PlaySound(Rainning, false)
                                            .Then(() =>
                                            {
                                                // Finishing waits for the rain sound to complete.
                                                // Both flags are passed as true here, while the loss
                                                // path passes false first.
                                                engine.ChangeState(Rain, "default");
                                                engine.StopSounds();
                                                engine.Finish(new MiniGame.FinishResult(response.ServerMessage.totalWin,
                                                                                        response.ServerMessage.totalbet, true,
                                                                                        true));
                                            });
                                    });
                            });
                    });
            });
        }

        /// <summary>
        /// Reads the hero from userSelection: 1 selects Boy with the Wheep loop, and any other
        /// value selects Girl with an empty sound key.
        /// </summary>
        private void ProcessChooseAHero(BonusLevelResponse response, IFluentEngine engine)
        {
            var isBoy = response.userSelection == 1;
            Hero = isBoy ? Boy : Girl;
            HeroSound = isBoy ? Wheep : string.Empty;

            // Swaps the welcome music for the background loop, moves to the underworld, sets the
            // total win to 0 and names the tiger as the first beast.
            engine.StopSound(ChooseAHeroBackground);
            engine.PlaySound(Background, true);
            engine.PlaySound(HeroSound, true);
            
            engine.ChangeScene(Underworld);
            engine.ChangeText(TotalWin, "0");

            engine.ChangeText(LevelInfoFirstLine, LevelMessageFirstLine);
            engine.ChangeText(LevelInfoSecondLine, string.Format(LevelMessage, "tiger"));
            
            // The hero must be in the scene before any level runs, since every run state is posted
            // to Hero. The animation is reset so that the first reveal starts from default.
            engine.AddToCurrentScene(Hero);
            engine.ChangeState(ItemsAnimation, ItemsAnimationReset);
            engine.ActivateSingleChoice(GreenItems);
        }

        /// <summary>
        /// Handles one coloured level's response. The outcome is taken from the picked value. The
        /// pick and its place are revealed first, then the rest after one animation run, and only
        /// then does the gate open or the beast attack. Each step is chained with Then, so it
        /// starts after the previous state change or sound.
        /// </summary>
        private void ProcessCurrentLevel(BonusLevelResponse response, IFluentEngine engine, Level level, bool isLastButOneRound = false)
        {
            var isWin = IsWin(response);

            var state = ParseJewelItems(level.CurrentItems, level.CurrentItems, response, engine);

            var notSelectedStates = state.Select(x => x.EndsWith("_selected") ? string.Empty : x).ToArray();
            var selectedStates = state.Select(x => x.EndsWith("_selected") ? x : string.Empty).ToArray();

            // Places and items get the same state arrays, so every item and its place show the
            // same state.
            engine.ChangeState(level.CurrentItemsPlaces, selectedStates);
            engine.ChangeState(level.CurrentItems, selectedStates);

            engine
                .ChangeState(ItemsAnimation, ItemsAnimationRun)
                .Then(() =>
                {
                    engine.ChangeState(ItemsAnimation, ItemsAnimationReset);
                    engine.ChangeState(level.CurrentItemsPlaces, notSelectedStates);

                    engine.ChangeState(level.CurrentItems, notSelectedStates)
                        .Then(() =>
                        {
                            // On a win, the beast and gate hide and the hero runs into the next
                            // group. Once the next shadow opens, the info lines show this level's
                            // message and the next choice group is activated.
                            if (isWin)
                            {
                                engine.ChangeState(level.Beast, Hide);
                                engine.PlaySound(level.BeastHideSound, false);
                                engine.PlaySound(MovingDoor, false);

                                engine.ChangeState(level.Gate, Hide)
                                     .Then(() =>
                                     {
                                         engine.StopSound(HeroSound);
                                         engine.ChangeState(Hero, level.HeroRunTo);
                                         engine.ChangeState(level.Shadow, HideShadow).Then(() =>
                                         {
                                             engine.ChangeText(LevelInfoFirstLine, level.LevelMessageFirstLine);
                                             engine.ChangeText(LevelInfoSecondLine, level.LevelMessageSecondLine);

                                             // Only the red level sets this flag, so the
                                             // background music switches just before the totem
                                             // stage.
                                             if (isLastButOneRound)
                                             {
                                                 engine.StopSound(Background);
                                                 engine.PlaySound(TotemBackground, true);
                                             }

                                             engine.PlaySound(HeroSound, true);
                                             engine.ActivateSingleChoice(level.NextItems);
                                         });
                                     });
                            }
                            else
                            {
                                // On a loss, the gate attacks first. The beast then attacks while
                                // the hero plays this level's HeroRunFrom state. When that
                                // completes, all sounds stop and the game finishes with false as
                                // the first flag.
                                engine.PlaySound(MovingDoor, false);

                                engine.ChangeState(level.Gate, Attack)
                                     .Then(() =>
                                     {
                                         engine.StopSound(HeroSound);
                                         engine.PlaySound(level.BeastAttackSound, false);
                                         engine.ChangeState(level.Beast, Attack);
                                         engine.ChangeState(Hero, level.HeroRunFrom)
                                               .Then(() =>
                                               {
                                                   engine.StopSounds();
                                                   engine.Finish(new MiniGame.FinishResult(response.totalWin,
                                                                                           response.totalbet, false, true));
                                               });
                                     });

                            }
                        });
                });
        }

        private static bool IsWin(BonusLevelResponse response)
        {
            // A pick wins when the value at the picked index is non-zero. userSelection must be a
            // valid index into values.
            return response.values[response.userSelection] != 0;
        }

        /// <summary>
        /// Builds one state name per item from the response values, updates the total win and item
        /// texts, and plays the pick's sound. Zero becomes "collect", a jackpot value becomes
        /// "gold" outside the totem stage, and any other value becomes defaultState. The picked
        /// entry then gets "_selected" appended. Every caller passes the same key as items and
        /// itemsText.
        /// </summary>
        private static string[] ParseJewelItems(string items, string itemsText, BonusLevelResponse response, IFluentEngine engine)
        {
            engine.ChangeText(TotalWin, response.amount.ToCommaSeparatedString());

            var isWin = IsWin(response);
            var isTotemItems = items == TotemItems;
            var isJackpotWin = response.values[response.userSelection] == response.jackpot;
            // A jackpot pick outside the totem stage marks every plain value item as selected as
            // well. With values [0, 50, 200], jackpot 200 and pick 2, the result is ["collect",
            // "val_selected", "gold_selected"]. With pick 1 it is ["collect", "val_selected",
            // "gold"].
            var defaultState = isJackpotWin && !isTotemItems ? "val_selected" : "val";

            var state = response.values
                .Cast<int>()
                .Select(x =>
                    x == 0 ? "collect" :
                    x == response.jackpot && !isTotemItems ? "gold" :
                    defaultState)
                .ToArray();

            var texts = response.values
                .Select(x => x.ToCommaSeparatedString())
                .ToArray();
            state[response.userSelection] += "_selected";

            // | binds tighter than ?:. A win therefore plays JackPotWin for a jackpot pick or any
            // totem win, and Win otherwise. A zero pick plays Loose.
            engine.PlaySound(isWin
                                 ? isJackpotWin | isTotemItems ? JackPotWin : Win
                                 : Loose, false);
            engine.ChangeText(itemsText, texts);
            return state;
        }

        private struct Level
        {
            public string Beast;
            public string Gate { get; set; }
            public string Shadow;
           
            public string HeroRunTo;
            public string HeroRunFrom;

            public string CurrentItems;
            public string CurrentItemsPlaces;
            public string NextItems;

            public string LevelMessageFirstLine { get; set; }
            public string LevelMessageSecondLine { get; set; }

            public string BeastHideSound { get; set; }
            public string BeastAttackSound { get; set; }
        }

        /// <summary>
        /// Keyed by the current choice group, so each OnResponseFor handler finds its level by its
        /// own key. The messages describe the level that follows; for example, the green entry
        /// names the snake.
        /// </summary>
        private readonly Dictionary<string, Level> Levels = new Dictionary<string, Level>
        {
            {
                GreenItems, new Level
                {
                    HeroRunTo = RunToBlueItems,
                    Beast = Tiger,
                    BeastHideSound = TigerGoBack,
                    BeastAttackSound = TigerGoBack,
                    CurrentItems = GreenItems,
                    CurrentItemsPlaces = GreenItemsPlace,
                    NextItems = BlueItems,
                    Shadow = ShadowOnBlueItems,
                    Gate = TigerGate,

                    LevelMessageFirstLine = LevelMessageFirstLine,
                    LevelMessageSecondLine = string.Format(LevelMessage, "snake")
                }
            },
            {
                BlueItems, new Level
                {
                    HeroRunTo = RunToPurpureItems,
                    HeroRunFrom = RunFromBlueItems,
                    Beast = Snake,
                    BeastHideSound = SnakeGoBack,
                    BeastAttackSound = SnakeAttack,
                    CurrentItems = BlueItems,
                    CurrentItemsPlaces = BlueItemsPlace,
                    NextItems = PurpureItems,
                    Shadow = ShadowOnPurpureItems,
                    Gate = SnakeGate,

                    LevelMessageFirstLine = LevelMessageFirstLine,
                    LevelMessageSecondLine = string.Format(LevelMessage, "spider")
                }
            },
            {
                PurpureItems, new Level
                {
                    HeroRunTo = RunToRedItems,
                    HeroRunFrom = RunFromPurpureItems,
                    Beast = Spider,
                    BeastHideSound = string.Empty,
                    BeastAttackSound = string.Empty,
                    CurrentItems = PurpureItems,
                    CurrentItemsPlaces = PurpureItemsPlace,
                    NextItems = RedItems,
                    Shadow = ShadowOnRedItems,
                    Gate = SpiderGate,

                    LevelMessageFirstLine = LevelMessageFirstLine,
                    LevelMessageSecondLine = string.Format(LevelMessage, "gorilla")
                }
            },
            {
                RedItems, new Level
                {
                    HeroRunTo = RunToTotemItems,
                    HeroRunFrom = RunFromRedItems,
                    Beast = Gorilla,
                    BeastHideSound = string.Empty,
                    BeastAttackSound = GorillaAttack,
                    CurrentItems = RedItems,
                    CurrentItemsPlaces = RedItemsPlace,
                    NextItems = TotemItems,
                    Shadow = ShadowOnTotemItems,
                    Gate = GorillaGate,

                    LevelMessageFirstLine = LastLevelMessageFirstLine,
                    LevelMessageSecondLine = LastLevelMessage
                }
            },
        };

        #endregion

        /// <inheritdoc />
        public void DefineSounds(IDefiner define)
        {
            // Binds each sound key to an audio file path that PlaySound and StopSound resolve.
            define.The(SelectACharachter, As("bonus/select a charachter.ogg"))
                .The(Rainning, As("bonus/item_big_win_01.ogg"))
                .The(Congratulations, As("bonus/bonus_congrats_pop_up.ogg"))
                .The(Background, As("bonus/bonus_game_music_loop_1.ogg"))
                .The(TotemBackground, As("bonus/bonus_game_music_loop_final_stage.ogg"))
                .The(CongratulationsOnLoose, As("bonus/bonus_game_over_pop_up_loop_sound.ogg"))
                .The(ChooseAHeroBackground, As("bonus/bonus_game_welcome.ogg"))
                .The(GorillaAttack, As("bonus/bonus_gorilla_attacking.ogg"))
                .The(Loose, As("bonus/bonus_item_lose.ogg"))
                .The(Win, As("bonus/bonus_item_win_2.ogg"))
                .The(JackPotWin, As("bonus/special-item win.ogg"))
                .The(Wheep, As("bonus/bonus_man_with_wheep.ogg"))
                .The(MovingDoor, As("bonus/bonus_moving_door.ogg"))
                .The(SnakeAttack, As("bonus/bonus_snake_attack.ogg"))
                .The(SnakeGoBack, As("bonus/bonus_snakego_back.ogg"))
                .The(TigerGoBack, As("bonus/bonus_tiger_go_back.ogg"));
        }

        /// <inheritdoc />
        public void DefineScenes(IDefiner define)
        {
            // ChoseAHero and Underworld are full scenes used with ChangeScene. HeroSkin and
            // RainScene serve as areas for the hero and rain objects in DefineSceneObjects.
            define.The(ChoseAHero, As("bonus/round0/scene.object"))
                .The(Underworld, As("bonus/round1/scene.object"))
                .The(HeroSkin, As("bonus/round1/heros"))
                .The(RainScene, As("bonus/round1/rain"))
                ;
        }

        /// <inheritdoc />
        public void DefineSceneObjects(IOnSingleAreaDefiner define)
        {
            // Maps object keys to object names inside each area. Names with {0} are patterns for
            // indexed objects; the place keys among them receive per-item state arrays in
            // ProcessCurrentLevel.
            define
                .On(HeroSkin)
                    .The(Boy, As("man_main"))
                    .The(Girl, As("girl_main"));
            define
                .On(RainScene)
                    .The(Rain, As("rain"));
            define
                .On(Underworld)
                    .The(TotalWin, As("total_win"))
                    .The(LevelInfoFirstLine, As("level_info_1"))
                    .The(LevelInfoSecondLine, As("level_info_2"))
                    .The(ItemsAnimation,  As("item_anim"))
                    .The(Tiger, As("tiger"))
                    .The(Snake, As("snake"))
                    .The(Spider, As("spider"))
                    .The(Gorilla, As("gorilla"))
                    .The(GreenItemsPlace, As("Item_green_place_{0}"))
                    .The(BlueItemsPlace, As("Item_blue_place_{0}"))
                    .The(PurpureItemsPlace, As("Item_purple_place_{0}"))
                    .The(RedItemsPlace, As("Item_red_place_{0}"))
                    .The(TigerGate, As("gate_0"))
                    .The(SnakeGate, As("gate_1"))
                    .The(SpiderGate, As("gate_2"))
                    .The(GorillaGate, As("gate_3"))
                    .The(ShadowOnBlueItems, As("shadow_1"))
                    .The(ShadowOnPurpureItems, As("shadow_2"))
                    .The(ShadowOnRedItems, As("shadow_3"))
                    .The(ShadowOnTotemItems, As("shadow_4"))
                    ;
        }

        /// <inheritdoc />
        public void DefineChoices(IOnSingleAreaDefiner define)
        {
            // Choice groups are per-item patterns. HeroItems lives in the selection scene and the
            // jewel and totem groups in the underworld.
            define.On(ChoseAHero)
                    .The(HeroItems, As("item_{0}"));
            define.On(Underworld)
                    .The(GreenItems, As("Item_green_{0}"))
                    .The(BlueItems, As("Item_blue_{0}"))
                    .The(PurpureItems, As("Item_purple_{0}"))
                    .The(RedItems, As("Item_red_{0}"))
                    .The(TotemItems, As("totem_{0}"))
                    ;
        }

        /// <inheritdoc />
        public void DefineStates(IOnAreasDefiner define)
        {
            // Boy and Girl share one set of run states, so the same state keys work for whichever
            // key Hero holds.
            define
                .On(Boy, Girl)
                    .The(RunFromBlueItems, As("round2_run_out"))
                    .The(RunFromPurpureItems, As("round3_run_out"))
                    .The(RunFromRedItems, As("round4_run_out"))
                    .The(RunToBlueItems, As("round1_run_in"))
                    .The(RunToPurpureItems, As("round2_run_in"))
                    .The(RunToRedItems, As("round3_run_in"))
                    .The(RunToTotemItems, As("round4_run_in"))
                    ;

            define.
                On(Rain)
                    .The(RunRain, As("win"))
                ;

            define.On(ShadowOnBlueItems, ShadowOnPurpureItems, ShadowOnRedItems, ShadowOnTotemItems)
                    .The(HideShadow, As("open"))
                    ;

            define.On(ItemsAnimation)
                    .The(ItemsAnimationRun, As("run"))
                    .The(ItemsAnimationReset, As("default"))
                    ;

            // All beasts and gates share Attack and Hide. This lets ProcessCurrentLevel post them
            // through the Level fields for any level.
            define.On(Tiger, Snake, Gorilla, Spider, TigerGate, SnakeGate, GorillaGate, SpiderGate)
                    .The(Attack, As("attack"))
                    .The(Hide, As("hide"))
                    ;
        }

    }
}
