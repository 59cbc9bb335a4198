/*
 * Runs a sequence of configured rounds on one root scene, switching between them and passing their
 * events upward. Rounds are created up front from the configuration, but a round's scene is loaded
 * or reused only when LoadRound or GoToRound reaches it, and GoToRound does the switch on the game
 * thread through ContextMarshaller. Round events drive the flow: OnFihished either feeds the next
 * queued restore message or reports the round ready or the game ended, and OnEnded tears down the
 * round's scene unless another round still uses it. Popup rounds dim the root scene and keep the
 * round beneath them alive in a delay list until a later round end releases it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Evtero;
using Evtero.Scene;
using MinigameEngine.Core;
using MinigameEngine.Core.Messaging;
using MinigameEngine.Infrastructure.Configuration;
using MinigameEngine.Infrastructure.Enums;
using MinigameEngine.Infrastructure.Interface;
using MinigameEngine.Infrastructure.Messaging;

namespace Plugin.MiniGame
{
    [Obsolete("Old Engine Do not use. Only for BunnyBarn support.")]
    public class MiniGameOld : EventBaseEntity, IMiniGame
    {
        /// <summary>
        /// Draw order value given to popup scenes; the dim element gets the value one below it.
        /// </summary>
        private const int PopupDrawOrder = 9999;
        private readonly SceneObject _rootScene;
        private IFadeElement _dimmedScene;
        /// <summary>
        /// Rounds whose scene must outlive their end, either because the next round reuses the same
        /// scene or because a popup was loaded over them; all are released together at the next
        /// round end that is not itself delayed.
        /// </summary>
        private readonly List<IRound> _delayRemoveRounds;
        private readonly List<IRound> _roundCollection;
        /// <summary>
        /// Pending messages of a restore replay, sent to the current round one at a time as each
        /// execution finishes.
        /// </summary>
        private readonly Queue<IRoundMessage> _restoreMessages;
        private readonly IResourceManager _resourceManager;
        /// <summary>
        /// True while a replay is running, so a second batch only extends the queue instead of
        /// sending another message at once; reset when the queue is empty on a round that is not
        /// the last.
        /// </summary>
        private bool _isProcessing;
        /// <summary>
        /// Cancelled only in Dispose, which makes any switch already posted by GoToRoundAsync
        /// return without touching the disposed rounds.
        /// </summary>
        private readonly CancellationTokenSource _token;

        public MiniGameOld(SceneObject rootScene,
            MiniGameConfiguration configuration,
            IFadeElement fadeElement,
            ICommonService service,
            IResourceManager resourceManager)
        {
            _dimmedScene = fadeElement;
            _resourceManager = resourceManager;
            _token = new CancellationTokenSource();
            _restoreMessages = new Queue<IRoundMessage>();
            _rootScene = rootScene;
			_roundCollection = new List<IRound>();
			_delayRemoveRounds = new List<IRound>();
            // Collection order defines the round indexes used everywhere else; no scene is loaded
            // here.
            foreach (var roundConfig in configuration.Rounds)
            {
                _roundCollection.Add(new RoundOld(roundConfig, service, resourceManager));
            }
        }

        #region Property Members

        public IRound CurrentRound { get; private set; }

        public int CurrentRoundIndex { get; private set; }

        public int LastRoundIndex
        {
            // Yields -1 when the configuration has no rounds.
            get { return _roundCollection.Count - 1; }
        }

        #endregion

        #region Public Members

        public void Start(IRoundMessage initMessage)
        {
            if (CurrentRound == null)
            {
                return;
            }

            // The start animation always plays; for a restore the components stay disabled while
            // the replay runs, and OnRoundFihished may start the round once the queue is empty.
            CurrentRound.PlayStartAnimation(initMessage);
            SubscribeRound(CurrentRound);
            if (initMessage == null || !initMessage.IsRestore)
            {
                CurrentRound.Start();
            }
        }

        public void Start(INextRoundMessage initMessage,
                          IEnumerable<IMessageCore> messages = null)
        {
            throw new NotSupportedException();
        }

        public void Stop()
        {
        }

        public void Pause(bool pause)
        {
        }

        public void ProceedMessage(IMessageCore message, bool forse = false)
        {
            // A message that is not an IRoundMessage reaches the round as null, which RoundOld
            // ignores.
            ProceedMessage(message as IRoundMessage);
        }

        public void ProceedMessage(IEnumerable<IMessageCore> messages)
        {
            // Items that are not IRoundMessage are dropped before queuing.
            ProceedMessage(messages.OfType<IRoundMessage>());
        }

        public void LoadRound(INextRoundMessage initMessage)
        {
            throw new NotSupportedException();
        }

        public void ProceedMessage(IRoundMessage message)
        {
            if (CurrentRound != null)
            {
                CurrentRound.ProceedMessage(message);
            }
        }

        /// <summary>
        /// An empty sequence with no replay running starts nothing, since the queue is empty.
        /// </summary>
        public void ProceedMessage(IEnumerable<IRoundMessage> messages)
        {
            // Without a current round the messages are discarded rather than queued.
            if (CurrentRound != null)
            {
                foreach (var message in messages)
                {
                    _restoreMessages.Enqueue(message);
                }

                // Only the first message is sent here; OnRoundFihished sends each following one
                // when the previous execution ends. Example: three messages are queued, one is
                // sent now and two remain.
                if (!_isProcessing && _restoreMessages.Count > 0)
                {
                    _isProcessing = true;
                    CurrentRound.ProceedMessage(_restoreMessages.Dequeue());
                }
            }
        }

        /// <summary>
        /// Only the upper bound is checked; a negative index fails later inside LoadRoundCore. The
        /// switch is posted to the game thread and is not awaited, so CurrentRound changes after this
        /// call returns.
        /// </summary>
        public void GoToRound(int i, 
            IRoundMessage initMessage = null)
        {
            if (_roundCollection.Count <= i)
            {
                throw new ArgumentException("There are not avaiable round.");
            }
            GoToRoundAsync(i, initMessage);
        }

        public void LoadRound(int roundIndex, IRoundMessage initMesssage = null)
        {
            // Runs on the calling thread and only replaces CurrentRound; subscribing to round
            // events and the start animation come from a later Start(IRoundMessage) call.
            CurrentRound = LoadRoundCore(roundIndex, initMesssage);
        }


        public SelectionInfo GetSelectionInfo(int i)
        {
            // A negative index is not caught here and fails in the list indexer.
            if (i >= _roundCollection.Count)
            {
                throw new ArgumentException("There are not avaiable round.");
            }
            return _roundCollection[i].GetSelectionInfo();
        }

        #endregion

        #region Round Events

        public new event EventHandler<IGameMessage> OnGameEnded;
        public new event EventHandler<RoundReadyEventArgs> OnRoundReady;
        public new event EventHandler<SelectionEventArgs> OnUserSelection;
        public new event EventHandler OnRoundLoaded;

        private void OnRoundSendMessage(object sender, IGameMessage e)
        {
            // Background rounds raise OnSendMessage on each touch; its selection arguments are
            // forwarded as OnUserSelection without ending the round.
            RaiseEvent(OnUserSelection, e.SelectionArgs);
        }

        private void OnRoundFihished(object sender, IGameMessage gameMessage)
        {
            // Index of the following round; the current one is index - 1. Example: with three
            // rounds and the second current, index is 2, which is below the count, so the game
            // continues.
            var index = _roundCollection.IndexOf(CurrentRound) + 1;
            if (index < _roundCollection.Count)
            {
                if (_restoreMessages.Count > 0)
                {
                    // While a replay is pending, each finished execution only sends the next
                    // queued message and nothing is reported.
                    CurrentRound.ProceedMessage(_restoreMessages.Dequeue());
                    return;
                }

                _isProcessing = false;

                RaiseEvent(OnRoundReady, new RoundReadyEventArgs(index - 1, gameMessage.RoundMessage));

                // A round left unstarted by a restore is enabled only when the message still has
                // picks; RoundMessageOld defaults Picks to 1.
                if (!CurrentRound.IsStarted && gameMessage.RoundMessage.Picks > 0)
                {
                    CurrentRound.Start();
                }
            }
            else
            {
                // On the last round the end is reported first, then the finish animation plays,
                // whose end leads to OnRoundEnded cleanup.
                RaiseEvent(OnGameEnded, new GameMessage { IsShare = gameMessage.IsShare });
                CurrentRound.PlayFinishAnimation(gameMessage.RoundMessage);
            }
        }

        private void OnRoundEnded(object sender, EventArgs e)
        {
            var round = sender as IRound;

            if (round != null)
            {
                // Unsubscribing first means each subscription leads to at most one cleanup of this
                // round.
                round.OnEnded -= OnRoundEnded;
                round.Stop(true);
                // A delayed round, or one whose scene is still held by a delayed round, keeps its
                // scene; the scene check covers a scene reused by the next round.
                if (_delayRemoveRounds.Contains(round) ||
                    _delayRemoveRounds.Select(x => x.Scene).Contains(round.Scene))
                {
                    return;
                }

                // Otherwise this round and every delayed round are released together, which also
                // removes the dim for popups.
                ClearRoundResources(round);

                foreach (var item in _delayRemoveRounds)
                {
                    ClearRoundResources(item);
                }
                _delayRemoveRounds.Clear();
            }
        }

        #endregion

        #region Private Members

        private Task GoToRoundAsync(int i, 
            IRoundMessage initMessage = null)
        {
            // Posted to the game thread; GoToRound discards the returned task.
            return ContextMarshaller.MarshalAsync(_rootScene.Game, () =>
            {
                if (_token.IsCancellationRequested)
                {
                    return;
                }
                // The outgoing round is unsubscribed before its finish animation so that
                // animation's OnFihished never reaches OnRoundFihished.
                UnSubscribeRound(CurrentRound);
                // LoadRoundCore runs while CurrentRound still points at the outgoing round, which
                // it needs to detect a shared scene and to put that round on the delay list.
                var round = LoadRoundCore(i, initMessage);

                if (CurrentRound != null)
                {
                    // The end of this animation raises OnEnded, which releases the outgoing round
                    // through OnRoundEnded.
                    CurrentRound.PlayFinishAnimation(initMessage);
                }

				CurrentRound = round;
                Start(initMessage);
                return;
            });
        }

        private IRound LoadRoundCore(int index, 
            IRoundMessage initMessage)
        {
            var round = _roundCollection[index];

            // A round whose scene is already a child of the root scene is restarted as it is,
            // without reloading or re-centering.
            var isInTheRootScene = round.Scene != null
                                   && _rootScene.Components.All.Contains(round.Scene);

            if (isInTheRootScene)
            {
                round.OnEnded += OnRoundEnded;
                round.Start();
                return round;
            }
            
            var isShareRound = IsShareRound(CurrentRound, round);

            // Rounds with the same scene file reuse the current scene instead of loading a new
            // copy.
            var scene = isShareRound
                ? CurrentRound.Scene
                : _resourceManager.LoadScene(round.SceneFile, "root"); 

            if (isShareRound)
            {
                // Queued so the outgoing round's end does not delete the scene the new round now
                // uses.
                _delayRemoveRounds.Add(CurrentRound);
            }

            // Background draw order falls as the index rises; example: of 4 rounds, index 0 gets 4
            // and index 3 gets 1. Popups get PopupDrawOrder.
            scene.DrawOrder = round.Type == RoundType.Background
                ? _roundCollection.Count - index
                : PopupDrawOrder;

            round.Load(scene, initMessage);
            round.OnEnded += OnRoundEnded;

            if (round.Type == RoundType.Popup)
            {
                // A popup with nothing beneath it loads the next round as the current one first;
                // the recursion repeats if that round is also a popup.
                if (CurrentRound == null)
                {
                    CurrentRound = LoadRoundCore(index + 1, initMessage);
                }
                else
                {
                    // The round beneath the popup stays alive until a later round end releases it.
                    _delayRemoveRounds.Add(CurrentRound);
                }

                DimScene(_rootScene, true);
            }

            // A shared scene is already a child, so it is added only once.
            if (!_rootScene.Components.All.Contains(scene))
            {
                _rootScene.AddChild(scene);
            }
            
            return round;
        }

        private bool IsShareRound(IRound currentRound, IRound round)
        {
            if (currentRound == null)
            {
                return false;
            } 
            
            // Case-insensitive ordinal comparison; two null scene files also compare equal.
            return
                String.Compare(currentRound.SceneFile,
                    round.SceneFile, StringComparison.OrdinalIgnoreCase) == 0;
        }

        private void ClearRoundResources(IRound round)
        {
            if (round != null)
            {

                if (round.Type == RoundType.Popup)
                {
                    // Removes the dim that was added when the popup was loaded.
                    DimScene(_rootScene, false);
                }

                if (round.Scene != null)
                {
                    // Removed from the root before Unload disposes the scene.
                    _rootScene.RemoveChild(round.Scene, ComponentRemoveMode.Delete);
                }

                round.Unload();
            }
        }

        private void SubscribeRound(IRound round)
        {
            if (round != null)
            {
                round.OnFihished += OnRoundFihished;
                round.OnSendMessage += OnRoundSendMessage;
            }
        }

        private void UnSubscribeRound(IRound round)
        {
            if (round != null)
            {
                round.OnFihished -= OnRoundFihished;
                round.OnSendMessage -= OnRoundSendMessage;
            }
        }

        #endregion

        #region IDisposable Implementation

        public void Dispose()
        {
            // Cancelling first stops any posted round switch from running against the rounds
            // cleared below.
            _token.Cancel();
            _restoreMessages.Clear();
            // Disposes the shared SharedExecutes instance, the same one RoundOld.Load clears per
            // round name.
            MinigameEngine.Infrastructure.Executor.SharedExecutes.Instance.Dispose();
            foreach (var round in _roundCollection)
            {
                UnSubscribeRound(round);
                round.OnEnded -= OnRoundEnded;
                // Every round is stopped and disposed whether or not it was loaded; only scenes
                // still under the root are removed.
                round.Stop(true);

                var isInRootSceneScene = _rootScene.Components.All.Contains(round.Scene);

                if (isInRootSceneScene)
                {
                    _rootScene.RemoveChild(round.Scene, ComponentRemoveMode.Delete);
                }

                round.Dispose();
            }
            _roundCollection.Clear();
            _delayRemoveRounds.Clear();

            if (_dimmedScene != null)
            {
                _dimmedScene.Dispose();
                _dimmedScene = null;
            }
        }

        private void DimScene(SceneObject scene, bool isDim)
        {
            if (isDim)
            {
                // This value falls between the background rounds' draw orders and the popup's.
                _dimmedScene.DrawOrder = PopupDrawOrder - 1;
                scene.AddChild(_dimmedScene.SceneElement);
            }
            else
            {
                // Guarded so undimming twice, or after Dispose, does nothing.
                if (_dimmedScene != null &&
                    scene.Components.All.Contains(_dimmedScene.SceneElement))
                {
                    scene.RemoveChild(_dimmedScene.SceneElement, ComponentRemoveMode.Delete);
                }
            }
        }

        #endregion

        public bool IsBusy
        {
            get { throw new NotSupportedException(); }
        }
    }
}
