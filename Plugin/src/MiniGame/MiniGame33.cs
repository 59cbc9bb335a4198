/*
 * Hosts a minigame driven by a MonosyneEngine. The engine sends picks through SendRequest. Each
 * pick's callback is queued and answered, in order, by the next server response in
 * ProcessResponse. Create must run before Start because it builds the engine. Start either begins
 * fresh or replays messages rebuilt from the stored response. When the engine finishes, a round
 * for the result popup is built on the engine's current scene and the game finishes.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.Concurrent;
using System.Linq;
using ValvoRix.Infrastructure.Helpers;
using ValvoRix.Infrastructure.Sound;
using Evtero;
using Evtero.Actions;
using Evtero.Content;
using Evtero.Events;
using Evtero.Input;
using Evtero.Scene;
using Evtero.States;
using Plugin.Common.Minigame.Fluent;
using Plugin.Common.Minigame.Fluent.Core.Data;
using Plugin.Common.Minigame.MiniGame33;
using Plugin.Common.Minigame.SmartMiniGameV2;
using Slots.Common;
using Slots.Common.Plugin;
using Slots.Common.Plugin.Model;

namespace Plugin.MiniGame
{
    public class MiniGame33 : SmartMiniGamePluginV2
    {
        private BonusLevelResponse storedResponse;
        private MonosyneEngine engine;

        public MiniGame33(GameService gameService, StartParams startParams)
            : base(1, 33, gameService, startParams)
        {
        }

        /// <summary>
        /// First in, first out: each request enqueues one callback and each response dequeues the
        /// oldest. A response with no waiting callback only updates storedResponse.
        /// </summary>
        private readonly ConcurrentQueue<Action<ServerResponse>> callbacks = new ConcurrentQueue<Action<ServerResponse>>(); 

        public override void Start()
        {
            if (m_isMinigameRestored)
            {
                var messages = BuildRestoreMessages(storedResponse);
                engine.Restore(messages);
            }
            else
            {
                engine.Start();
            }
        }

        /// <summary>
        /// The first message carries the chosen colour, with LocalSelection one below ITEM_COLOR.
        /// Each board in RESTORE_ICONS is then paired by position with the first entry of the
        /// matching RESTORE_CHOISES list. The amount is cumulative: boards [5, 10, 3] and [7, 2, 9]
        /// with choices 1 and 2 give amounts 10 and 19 and jackpots 10 and 9.
        /// </summary>
        private static IEnumerable<ServerResponse> BuildRestoreMessages(BonusLevelResponse response)
        {
            var localSelection = response.GetAdditionalValue("ITEM_COLOR", 0);
            var boardend = response.GetAdditionalValueList<IEnumerable>("RESTORE_ICONS");
            var userselection = response.GetAdditionalValueList<IEnumerable>("RESTORE_CHOISES");

            var c = new List<ServerResponse>()
            {
                new ServerResponse()
                {
                    LocalSelection = localSelection - 1, // send selection increment localSelection on server so we decrement it
                    ServerMessage = new BonusLevelResponse
                    {
                        userSelection = localSelection
                    }
                }
            };

            // Without both lists, only the colour message is replayed.
            if (boardend == null || userselection == null) return c;

            var currentSelectionIndex = 0;
            foreach (var values in boardend)
            {
                var boardvalues = values.Cast<int>().ToList();
                // Needs at least as many choice entries as boards.
                var localSelectionnext = userselection[currentSelectionIndex++].Cast<int>().First();
                c.Add(new ServerResponse()
                {
                    LocalSelection = localSelectionnext,
                    ServerMessage = new BonusLevelResponse
                    {
                        values = boardvalues,
                        jackpot = boardvalues.Max(),
                        userSelection = localSelectionnext,
                        amount = c.Last().ServerMessage.amount + boardvalues[localSelectionnext]
                    }
                });
            }
            return c;
        }

        public override void Create(SlotsGame game, IContentManager commonContentManager)
        {
            base.Create(game, commonContentManager);

            var data = m_bonusStartGameMessage;
            m_roundContentManager = CreateManagedContentManager(m_game.Platform, m_globalContentManager, this.GetPackageName());

            engine = new MonosyneEngine(new FluentMiniGame33(), m_game, m_rootScene, m_roundContentManager, m_soundManager);
            engine.OnFinish += finishResult =>
            {
                m_currRound = 1;
                // The sharing flags are applied through the configure callback before the round's
                // popup is created.
                m_currentRound = new ChooseThePlayerRound(m_game, m_configFile.Root.Element("round1"), engine.CurrentScene, m_roundContentManager, round =>
                {
                    round.ShareResult = _socialService.IsSharingEnabled();
                    round.IsSharingActive = _socialService.IsSharingActive;
                });
                Finish(finishResult, 2000d);
            };
            // The callback is queued before the request is sent, so it is already waiting when the
            // response is processed.
            engine.SendRequest = (selection, callback) =>
            {
                callbacks.Enqueue(callback);
                SendSelectionRequest(selection);
            };
            storedResponse = data;
        }

        protected override void ProcessResponse(BonusLevelResponse response, int localSelection)
        {
            // Keeps the latest response, which becomes the source for restore messages.
            storedResponse = response;

            Action<ServerResponse> action;
            if (callbacks.TryDequeue(out action))
            {
                action(new ServerResponse { LocalSelection = localSelection, ServerMessage = response });
            }
        }

        public override void CreateLoadingScreen(SlotsGame game, IContentManager commonContentManager)
        {
            m_loadingScreen = new Loading.LoadingScreen(game, commonContentManager, "game33", true);
        }

        /// <summary>
        /// Whatever delay the caller asks for, the base finish receives 1.
        /// </summary>
        protected override void Finish(FinishResult result, int? finishStateIndex, double delay = 2000)
        {
            base.Finish(result, finishStateIndex, 1);
        }

        protected override string GetFinishPath(int forRound, bool isWinning)
        {
            // Same path for every round and outcome.
            return "bonus/win/";
        }

        protected override string PathForFinishSoundManager(bool isWin)
        {
            return string.Format("bonus/{0}", isWin ? "win" : "lose");
        }

        /// <summary>
        /// The engine, sound manager and round content are released before the base unload.
        /// </summary>
        public override void Unload()
        {
            engine.Dispose();
            m_soundManager.Dispose();
            m_roundContentManager.Dispose();
            base.Unload();
        }

        /// <summary>
        /// Reuses the engine's scene and content manager instead of loading its own. configure runs
        /// before PopupsRound.Create, so the popup receives the sharing flags it set.
        /// </summary>
        private class ChooseThePlayerRound : DynamicRound
        {
            public ChooseThePlayerRound(SlotsGame game, XmlNode config, SceneObject scene, IContentManager contentManager, Action<ChooseThePlayerRound> configure)
                : base(game, "bonus/round1/", config)
            {
                m_scene = scene;
                m_contentManager = contentManager;
                configure(this);

                PopupRound = new PopupsRound();
                PopupRound.Create(this, Game, m_contentManager, m_configReader, ShareResult, IsSharingActive);
            }
        }
    }
}
