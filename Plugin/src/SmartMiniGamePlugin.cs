/*
 * Base for pick-style minigame plugins. Create loads bonus/config.xml from the game's common zip
 * and keeps it until Disposing. Item selections are serialized so at most one request is in
 * flight, and picks made meanwhile are queued. Each response lowers the pending count and
 * reconciles a server selection that differs from the local one. It then records the win and
 * finished state, hands off to the subclass's ProcessResponse, and sends the next queued pick.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using Evtero;
using Evtero.Storage;
using Evtero.Content;

using Slots.Common;
using Slots.Common.Plugin;
using ValvoRix.Infrastructure.Helpers;

using Plugin.Common;
using Plugin.Common.Minigame.SmartMiniGameV2;
using System.IO;
using Slots.Common.Plugin.Model;
using System.Diagnostics.Contracts;


namespace Plugin
{
    namespace MiniGame
    {
        public abstract class SmartMiniGamePlugin : MiniGamePlugin
        {

            /// <summary>
            /// Picks waiting for the outstanding response. This becomes null once the minigame is
            /// finished.
            /// </summary>
            protected Queue<int> requests = new Queue<int>();
            /// <summary>
            /// Count of sent selections still awaiting a response.
            /// </summary>
            private int pendingResponse = 0;

            protected Xml m_configFile;

            protected Boolean m_isMinigameFinished = false;
            protected Boolean m_isMinigameRestored = false;
            protected Round m_currentRound;
            protected BonusLevelResponse m_response;

            protected SmartMiniGamePlugin(int gameId, int subGameId, GameService gameService, StartParams startParams) : base(gameId, subGameId, gameService, startParams)
            {
                Disposing += SmartMiniGamePlugin_Disposing;
            }

            void SmartMiniGamePlugin_Disposing()
            {
                // Detaches itself so the cleanup runs once. The null assignment below also makes a
                // second pass harmless.
                Disposing -= SmartMiniGamePlugin_Disposing;

                if(m_configFile != null)
                {
                    m_configFile.Dispose();
                    m_configFile = null;
                }
            }

            public override void Create(SlotsGame game, IContentManager commonContentManager)
            {
                base.Create(game, commonContentManager);
                InitializeConfig(game);
            }

            protected void InitializeConfig(SlotsGame game)
            {
                String zipFileName = GetGameCommonPacakgeName() + ".zip";

                using (ZipFileStorage storage = new ZipFileStorage(ZipFile.CreateZipFile(CompositeContentManager.GetStorage(game.Platform, zipFileName), zipFileName)))
                {
                    // If the entry is missing, m_configFile stays null.
                    Stream configStream = storage.OpenStream("bonus/config.xml");
                    if (configStream != null)
                    {
                        m_configFile = Xml.Load(configStream);
                    }
                }
            }

            protected override void HandleRestore(BonusLevelResponse bonusStartGameMessage)
            {
                base.HandleRestore(bonusStartGameMessage);
                if (bonusStartGameMessage.additionalValues != null)
                {
                    // Read only when additional values exist; otherwise the flag keeps its default
                    // of false.
                    m_isMinigameRestored = bonusStartGameMessage.GetAdditionalValue<bool>("IS_BONUS_GAME_RESTORED");
                }

            }

            protected override void OnItemSelected(int selection)
            {
                if (m_isMinigameFinished || IsDisposed || requests == null)
                    return;

                // Example: the first click with an empty queue is sent at once and pending becomes
                // 1. A second click before the reply is queued. When the reply arrives, pending
                // drops to 0 and the queued pick is sent.
                if (requests.Count <= 0 && pendingResponse <= 0)
                {
                    ++pendingResponse;
                    SendSelectionRequest(selection);
                }
                else
                {
                    requests.Enqueue(selection);
                }
            }

            protected override void OnSelectionResponse(BonusLevelResponse response, int localSelection)
            {
                // The guard keeps the counter from going below zero when a response arrives with
                // nothing pending.
                if (pendingResponse > 0)
                    --pendingResponse;

                // Runs when the server applied a different item than the one picked locally.
                if (response.userSelection != localSelection)
                {
                    RollbackSelectionChanges(response.userSelection, localSelection);
                }

                // The cast truncates, so 12.7 becomes 12. Only positive amounts overwrite the
                // total, which means a zero amount keeps the earlier win.
                int amount = (int)response.amount;
                if (amount > 0)
                    m_totalWin = amount;

                // Sticky: once finished, the flag stays true. The state text is compared
                // case-insensitively, so "closed" also ends the game.
                m_isMinigameFinished = m_isMinigameFinished || (response.bonusState != null && response.bonusState.ToUpperInvariant().Equals("CLOSED"));

                SetRestoreParam(false);

                m_response = response; //store reference for late usage. For example in case of miniround animation is playing.
                ProcessResponse(response, localSelection);

                if (m_isMinigameFinished)
                {
                    // Dropping the queue makes OnItemSelected return early and stops further
                    // sends.
                    requests = null;
                }
                else if (requests != null && requests.Any() && pendingResponse <= 0 && !IsDisposed)
                {
                    int selection = requests.Dequeue();
                    // A dequeued -1 is discarded without sending a request.
                    if (selection != -1)
                    {
                        ++pendingResponse;
                        SendSelectionRequest(selection);
                    }
                }
            }

            protected abstract void ProcessResponse(BonusLevelResponse response, int localSelection);

            protected virtual void SetRestoreParam(Boolean restore)
            {
                m_startParams.IsRestored = restore;
            }

            /// <summary>
            /// The default does nothing. Subclasses override it to undo local changes when the
            /// server picked a different item.
            /// </summary>
            protected virtual void RollbackSelectionChanges(int userSelection, int localSelection)
            {
                
            }
        }
    }
}
