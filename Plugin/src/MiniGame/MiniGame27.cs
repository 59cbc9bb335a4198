/*
 * Runs a multi-round bonus minigame: an intro lobby round first, then FishRound rounds, and a
 * LastFishRound when the round number is 3. The plugin creates the current round, wires its
 * selection and finish events, switches background music per round, and forwards each server
 * response to the round's selection animation. When a round's finish animation completes, it
 * either finishes the game or calls GoToRoundAsync. That method waits on a worker task and
 * marshals GoToRound back to the game context; a newer request cancels an older pending one. On
 * restore, Create derives the round from the saved bonus level and calls the round's Restore.
 */
namespace Plugin.MiniGame
{
    using ValvoRix.Infrastructure.Helpers;
    using Evtero;
    using Evtero.Content;
    using Plugin.Common.Minigame;
    using Plugin.Common.Minigame.SmartMiniGameV2;
    using Plugin.Loading;
    using Slots.Common;
    using Slots.Common.Plugin;
    using Slots.Common.Plugin.Model;
    using System;
    using System.Linq;
    using System.Threading;
    using System.Threading.Tasks;
    using global::MiniGame.Windows.MiniGame.MiniGame27;

    /// <summary>
    /// Minigame 27
    /// </summary>
    public class MiniGame27 : SmartMiniGamePluginV2
    {
        /// <summary>
        /// Formatted with the round number, for example 2 gives "round2_bg_music".
        /// </summary>
        private const string BgMusicPrefix = "round{0}_bg_music";

        /// <summary>
        /// Holds the name of the playing loop so it can be stopped before the next one starts.
        /// </summary>
        private string m_currBgMusic = "";

        private CancellationTokenSource m_tokenGoToRoundSource;
        private Task m_goToRoundTask;

        /// <summary>
        /// Set by RollbackSelectionChanges when the server's selection differs from the local one;
        /// ProcessResponse then uses the server's selection.
        /// </summary>
        private bool m_ischeat;

        /// <summary>
        /// Source for the most recent pending round change; it is replaced on each GoToRoundAsync
        /// and cancelled in Dispose.
        /// </summary>
        private CancellationTokenSource m_goToRoundCancellationSource;

        public MiniGame27(GameService gameService, StartParams startParams) : 
            base(MinigameType.BonusGame, 27, gameService, startParams) { }

        public override void CreateLoadingScreen(SlotsGame game, IContentManager commonContentManager)
        {
            m_loadingScreen = new LoadingScreen(game, commonContentManager, "game27", true);
        }

        /// <summary>
        /// The round number is incremented first, even when the method returns early. CreateRound
        /// then uses it for the config node, round type and music. A cancelled request only tears
        /// down the old round. Otherwise the new round is built before the old one is removed,
        /// unsubscribed and disposed.
        /// </summary>
        private void GoToRound()
        {
            CancellationToken cancellation;

            m_currRound++;
            Round oldRound = m_currentRound;

            
            if (m_goToRoundCancellationSource != null)
            {
                cancellation = m_goToRoundCancellationSource.Token;
                if (m_goToRoundCancellationSource.Token.IsCancellationRequested==true)

                {
                    if(oldRound!=null)
                    {
                        RemoveFromMainScene(oldRound.Scene, true);
                        oldRound.RoundItemSelected -= RoundItemSelected;
                        oldRound.Dispose();
                    }
                    return;
                }
            }
            CreateRound();
            if (oldRound != null)
            {
                RemoveFromMainScene(oldRound.Scene, true);
                oldRound.RoundItemSelected -= RoundItemSelected;
                oldRound.Dispose();
            }
            if (m_goToRoundCancellationSource!= null)
            {
                cancellation = m_goToRoundCancellationSource.Token;
                if (m_goToRoundCancellationSource.Token.IsCancellationRequested == true)
                {
                    return;
                }
            }

            
            // The scene is attached only once, and touch is enabled here because CreateRound
            // leaves it disabled.
            if (!m_rootScene.Components.All.Contains(m_currentRound.Scene))
                m_rootScene.AddChild(m_currentRound.Scene);

            m_currentRound.SetRoundTouchable(true);

            // Replays saved state only for a restored game whose response has values.
            if (m_isMinigameRestored && m_response.values != null)
                m_currentRound.Restore(m_response);

            
        }

        protected override void ProcessResponse(BonusLevelResponse response, int localSelection)
        {
            // Removing before adding keeps exactly one LobbyRoundFinished subscription however
            // many responses arrive.
            if (m_currentRound is LobbyRound27)
            {
                m_currentRound.FinishAnimationCompleted -= LobbyRoundFinished;
                m_currentRound.FinishAnimationCompleted += LobbyRoundFinished;
            }

            if (m_currentRound is FishRound)
            {
                if (m_ischeat)
                {
                    localSelection = m_response.userSelection;
                }

                // Once there are as many icons as items, touch is disabled and the pending
                // requests are cleared.
                if (response.icons.Count >= m_currentRound.Items.Count())
                {
                    m_currentRound.SetRoundTouchable(false);
                    requests.Clear();
                }
            }

            m_currentRound.StartSelectedAnimation(localSelection, response, m_isMinigameFinished);
        }

        /// <summary>
        /// One-shot handler, then the first game round is scheduled.
        /// </summary>
        private void LobbyRoundFinished(object sender, EventArgs eventArgs)
        {
            m_currentRound.FinishAnimationCompleted -= LobbyRoundFinished;

            GoToRoundAsync();
        }

        /// <summary>
        /// Cancels any pending round change and schedules a new one after 250 ms on a worker
        /// thread, which hands it to the game thread, so only the most recent request changes rounds.
        /// </summary>
        private void GoToRoundAsync()
        {
            // отменяем предыдущий task
            if (m_goToRoundCancellationSource != null)
            {
                // Cancel, dispose and replace the source, so any earlier task or marshalled call
                // sees its own token as cancelled.
                m_goToRoundCancellationSource.Cancel();
                m_goToRoundCancellationSource.Dispose();
                m_goToRoundCancellationSource = null;
            }
            m_goToRoundCancellationSource = new CancellationTokenSource();

            CancellationToken cancellation = m_goToRoundCancellationSource.Token;

            m_goToRoundTask = Task.Run(() =>
            {
                try
                {
                    // Fixed 250 ms wait on the worker thread before the round changes.
                    Task.Delay(250).Wait();

                    // A cancel during the wait throws here, and the empty catch ends the task
                    // silently.
                    cancellation.ThrowIfCancellationRequested();

                    ContextMarshaller.MarshalAsync(m_game, () =>
                    {
                        // Cancellation is checked again on the game context, because a newer
                        // request can cancel this one after it was marshalled.
                        if (!cancellation.IsCancellationRequested)
                            GoToRound();
                    });

                    cancellation.ThrowIfCancellationRequested();
                }

                catch (Exception)
                {
                }

            }, m_goToRoundCancellationSource.Token);

        }

        /// <summary>
        /// Stops any pending round change before the base teardown runs.
        /// </summary>
        public override void Destroy()
        {
            Dispose();
            base.Destroy();

        }

        /// <summary>
        /// Cancels, then waits for the task. Wait can throw AggregateException when the task was
        /// cancelled before starting, so both exception types are caught. The source is disposed
        /// only after the wait.
        /// </summary>
        private void Dispose()
        {
            if (m_goToRoundCancellationSource != null)
            {
                m_goToRoundCancellationSource.Cancel();
            }

            if (m_goToRoundTask != null)
            {
                try
                {
                    m_goToRoundTask.Wait();
                    m_goToRoundTask = null;
                }
                catch (OperationCanceledException)
                {
                }
                catch (AggregateException)
                {
                }
            }

            if (m_goToRoundCancellationSource != null)
            {
                m_goToRoundCancellationSource.Dispose();
                m_goToRoundCancellationSource = null;
            }
        }

        /// <summary>
        /// The restored level is decremented when USER_CHOISE_IN_NEW_LEWEL is false. For example,
        /// bonusLevel 2 gives round 1 with the flag false and round 2 with it true. Level 0
        /// rebuilds the lobby; levels 1 to 3 build a game round that is touchable only when the
        /// flag is true. A new game starts at the lobby, round 0.
        /// </summary>
        public override void Create(SlotsGame game, IContentManager commonContentManager)
        {
            base.Create(game, commonContentManager);

            if (m_isMinigameRestored)
            {
                var hasUserChoice = !m_response.GetAdditionalValue("USER_CHOISE_IN_NEW_LEWEL", false);
                var currLevel = m_response.bonusLevel;
                if (hasUserChoice)
                {
                    currLevel--;
                }

                m_currRound = currLevel;

                switch (currLevel)
                {
                    case 0:
                        CreateLobbyRound();
                        m_currentRound.FinishAnimationCompleted += LobbyRoundFinished;
                        break;

                    case 1:
                    case 2:
                    case 3:
                        CreateRound();
                        if (!m_rootScene.Components.All.Contains(m_currentRound.Scene))
                            m_rootScene.AddChild(m_currentRound.Scene);

                        m_currentRound.SetRoundTouchable(!hasUserChoice);
                        break;
                }

                m_currentRound.Restore(m_response);
            }

            else
            {
                CreateLobbyRound();
                m_currRound = 0;
            }
        }

        /// <summary>
        /// Uses the "round{n}" config node when a config file exists. Round 3 gets LastFishRound
        /// with failsCount as its n argument. The finish handler is attached before Create, and
        /// touch stays off until the caller enables it.
        /// </summary>
        private void CreateRound()
        {
            XmlNode node = null;

            if (m_configFile != null)
            {
                node = m_configFile.Root.Element(string.Format("round{0}", m_currRound));
            }

            if (m_currRound == 3)
            {
                m_currentRound = new LastFishRound(m_game, GetRoundPath() + "scene.object", node, m_response.failsCount, m_currRound)
                {
                    ShareResult = _socialService.IsSharingEnabled(),
                    IsSharingActive = _socialService.IsSharingActive
                };
            }
            else
            {
                m_currentRound = new FishRound(m_game, GetRoundPath() + "scene.object", node, m_currRound)
                {
                    ShareResult = _socialService.IsSharingEnabled(), IsSharingActive = _socialService.IsSharingActive
                };
            }

            m_currentRound.SetPicksCounter(m_response.failsCount);
            m_currentRound.FinishAnimationCompleted += CurrentRoundOnFinishAnimationCompleted;
            m_currentRound.Create(m_roundContentManager, m_response, m_soundManager, m_startParams);
            m_currentRound.SetRoundTouchable(false);
            m_currentRound.RoundItemSelected += RoundItemSelected;

            // Stops the previous round's loop before starting this round's loop.
            m_soundManager.Stop(m_currBgMusic);
            m_currBgMusic = string.Format(BgMusicPrefix, m_currRound);
            m_soundManager.Play(m_currBgMusic, true);
        }

        /// <summary>
        /// One-shot handler. A finished game ends with the response's totals and 2000; otherwise
        /// the next round is scheduled.
        /// </summary>
        protected override void CurrentRoundOnFinishAnimationCompleted(object sender, EventArgs e)
        {
            m_currentRound.FinishAnimationCompleted -= CurrentRoundOnFinishAnimationCompleted;

            if (m_isMinigameFinished)
            {
                Finish(new FinishResult(m_response.totalWin, m_response.totalbet, true, true), 2000);
            }
            else
            {
                GoToRoundAsync();
            }
        }

        protected override string PathForFinishSoundManager(bool isWin)
        {
           return base.PathForFinishSoundManager(isWin);
        }

        /// <summary>
        /// Applies only to FishRound. On a mismatch the local item becomes touchable again and the
        /// server-chosen item is locked.
        /// </summary>
        protected override void RollbackSelectionChanges(int userSelection, int localSelection)
        {
            if (m_currentRound is FishRound)
            {
                if (userSelection != localSelection && m_currentRound != null)
                {
                    m_ischeat = true;
                    m_currentRound.GetItemByIndex(localSelection).IsTouchable = true;
                    m_currentRound.GetItemByIndex(userSelection).IsTouchable = false;
                }
                else
                {
                    m_ischeat = false;
                }
            }
        }

        protected override void PlayFinishSound(FinishResult result)
        {
            m_soundManager.Stop(m_currBgMusic);
            // The win flag of the result picks the outro loop.
            m_currBgMusic = result.isWinning ? "outro_bg_music_win" : "outro_bg_music_lose";
            m_soundManager.Play(m_currBgMusic, true);
        }

        /// <summary>
        /// Builds the intro round from the "intro" node at a fixed scene path and plays the intro
        /// loop. Its finish handler is attached by Create or ProcessResponse.
        /// </summary>
        private void CreateLobbyRound()
        {
            XmlNode node = null;

            if (m_configFile != null)
            {
                node = m_configFile.Root.Element("intro");
            }

            m_currentRound = new LobbyRound27(m_game, "bonus/round0/scene.object", node, 1);
            m_currentRound.Create(m_roundContentManager, m_response, m_soundManager, m_startParams);
            m_currentRound.RoundItemSelected += RoundItemSelected;

            if (!m_rootScene.Components.All.Contains(m_currentRound.Scene))
                m_rootScene.AddChild(m_currentRound.Scene);

            m_currBgMusic = "intro_bg_music";
            m_soundManager.Play(m_currBgMusic, true);
        }
    }
}
