/*
 * Runs a scatter round inside the reel scene and pays its win. Load stores the context and hooks
 * the reels' StartScatter; Initialize, which needs the scene and slot params from Load, finds the
 * icon holder. On start the cheat area is detached, a dark overlay shown, the game built into
 * scatter_holder and the reel icons under it hidden. A pick requests the result and adds its
 * possible wins to _coinsScatterWin; the game's end event pays that total, waits for
 * EndScatterGame handling, restores the reels and moves the state machine to NextProcess, while
 * Unload pays any win still held.
 */
namespace Plugin.Common.Slot.Scatter
{
    using System;
    using System.Collections.Generic;


    using Evtero;
    using Evtero.Scene;
    using Evtero.Events;
    using Evtero.SceneV2;

    using Plugin.Common.Slot.Components;
    using Plugin.VideoSlot;


    using ReelsEngine.BaseGame;
    using ReelsEngine.BaseGame.ReelNetAPI;
    using Slots.Common;

    using Slot = Plugin.Common.Slot.Slot;
    using SlotEvents = Plugin.Common.Slot.Events.SlotEvents;

    internal class BaseScatterGameComponent : SlotComponent
    {
        protected ScatterType _scatterType;

        protected AbstractScatterGame _scatterGame;

        private SceneObject _scatterContainer;

        private SceneObject _scene;

        protected IGraphicsSlotParams _slotParams;

        protected Evtero.Content.IContentManager _contentManager;

        protected SceneBuilder _sceneBuilder;

        private SceneObject _scatterDark;

        protected BaseReelsGame _reelsGame;

        private SceneObject _iconHolder;

        private AbstractCheatArea _cheatArea;

        /// <summary>
        /// Request delegate taken from the load context; cleared in Unload.
        /// </summary>
        protected Slot.LoadContext.ScatterGameRequestAsync DoScatterGameRequestAsync;

        /// <summary>
        /// Sum of the round's PossibleWins; reset to 0 once sent as Win, at game end or in Unload.
        /// </summary>
        protected long _coinsScatterWin;

        protected SceneObject _gameScene;

        protected ResponseWrapper _responseWrapper;

        /// <summary>
        /// Set by Unload so OnScatterGameEnded, which may resume after its await, stops before
        /// using the cleared fields.
        /// </summary>
        private bool _isUnloaded;

        public BaseScatterGameComponent(ScatterType scatterType)
        {
            _scatterType = scatterType;
        }

        public override void Initialize()
        {
            this._cheatArea = MachineEnvironment.CheatArea;
            this._iconHolder = _scene.BFSearch<SceneObject>(_slotParams.ResourceConvention.IconsHolderName);
        }

        public override void Load(Slot.LoadContext context)
        {
            context.ReelsGame.StartScatter += OnStartScatter;

            _slotParams = context.SlotParams;
            _scene = context.Scene;
            _contentManager = context.ContentManager;
            _sceneBuilder = context.SceneBuilder;
            _reelsGame = context.ReelsGame;
            _gameScene = context.GameScene;
            _responseWrapper = context.ResponseWrapper;
            DoScatterGameRequestAsync = context.DoScatterRequestAsync;
        }

        public override void Unload(Slot.LoadContext context)
        {
            _isUnloaded = true;
            this._scatterContainer = null;
            this._scatterDark = null;
            this._cheatArea = null;
            this._iconHolder = null;

            this._scene = null;
            this._contentManager = null;
            this._sceneBuilder = null;
            this._reelsGame = null;
            this.DoScatterGameRequestAsync = null;

            if (context != null && context.ReelsGame != null)
            {
                context.ReelsGame.StartScatter -= OnStartScatter;
            }

            if (this._coinsScatterWin > 0)
            {
                this.MachineEnvironment.EventAggregator.SendMessageAsync(new SlotEvents.Win(this._coinsScatterWin));
                this._coinsScatterWin = 0;
            }
        }

        protected virtual void OnStartScatter(List<List<int>> viewReels)
        {
            // Removed with DontDispose so the end of the round can add the same cheat area back.
            this._iconHolder.RemoveChild(this._cheatArea, ComponentRemoveMode.DontDispose);
            this._cheatArea.Active = false;

            // Looked up once and cached until Unload, as is scatter_holder below.
            if (this._scatterDark == null)
            {
                _scatterDark = _scene.FindById<SceneObject>("scatter_dark");
            }

            _scatterDark.StateMachine.PostEvent(new ParamEvent<FastString>("show"));

            MachineEnvironment.EventAggregator.SendMessageAsync(new SlotEvents.ScatterIsStarted(_scatterType));

            _scatterGame = CreateScatterGame(_scatterType);
            this._scatterGame.ScatterGameEnded += OnScatterGameEnded;
            this._scatterGame.OnSelectionScatter += OnSelectionScatter;

            this._scatterGame.Create(viewReels, _scatterType.IconId, _sceneBuilder, _contentManager, _slotParams.ResourceConvention.ScatterSceneName);            

            if (this._scatterContainer == null)
            {
                this._scatterContainer = this._scene.FindById<SceneObject>("scatter_holder");
            }

            this._scatterContainer.AddChild(this._scatterGame.Scene);
            this._scatterGame.Start();

            // Hides the reel symbols at the game's positions; OnScatterGameEnded shows them again.
            this.SetVisibleIcons(this._scatterGame.Positions, false);
        }

        protected virtual AbstractScatterGame CreateScatterGame(ScatterType scatterType)
        {
            // Touchable types get the touchable game; any other type gets the non-touchable one.
            return scatterType.IsTouchable ? new TouchableScatterGame() : new NotTouchableScatterGame();
        }

        protected virtual async void OnSelectionScatter(int selection)
        {
            // Unhooked before the request so only the first pick is sent; a null response ends
            // here with nothing shown or added.
            this._scatterGame.OnSelectionScatter -= OnSelectionScatter;
            var response = await this.DoScatterGameRequestAsync(selection);

            if (response == null)
            {
                return;
            }                

            // Example: PossibleWins [100, 50, 0] adds 150.
            foreach (var value in response.PossibleWins)
            {
                this._coinsScatterWin += value;
            }

            OnShowResults(response, selection);
        }

        protected virtual void OnShowResults(ScatterResponse responseScatter, int selection)
        {
            this._scatterGame.ShowResults(responseScatter, selection);
        }

        private async void OnScatterGameEnded()
        {
            this._scatterGame.ScatterGameEnded -= OnScatterGameEnded;

            MachineEnvironment.EventAggregator.SendMessageAsync(
                new SlotEvents.Win(this._coinsScatterWin));

            // Copied and reset before the await, so an Unload during the wait does not send the
            // same win again.
            var win = this._coinsScatterWin;
            this._coinsScatterWin = 0;

            // The AddRef/Release pair keeps the awaiter held while OnEndScatterNotification runs;
            // the await continues once the remaining references, such as the one that method sends
            // with EndScatterGame, are released.
            ReelsEngine.Awaiter awaiter = new ReelsEngine.Awaiter();
            try
            {
                awaiter.AddRef();
                this.OnEndScatterNotification(win, awaiter);
            }
            finally
            {
                awaiter.Release();
            }
            await awaiter;

            // Runs even after Unload; SetVisibleIcons returns by itself once the reels game is
            // cleared.
            this.SetVisibleIcons(this._scatterGame.Positions, true);

            if (this._isUnloaded)
            {
                return;
            }

            // Detached without disposing, then disposed explicitly on the next line.
            this._scatterContainer.RemoveChild(this._scatterGame.Scene, ComponentRemoveMode.DontDispose);
            this._scatterGame.Dispose();
            this._iconHolder.AddChild(this._cheatArea);
            this._cheatArea.Active = true;

            this._scatterDark.StateMachine.PostEvent(new ParamEvent<FastString>("default"));

            MachineEnvironment.EventAggregator.SendMessageAsync<SlotEvents.ScatterIsFinished>();

            ReelsStates.GoTo(_reelsGame.GameLogic, ReelsStates.NextProcess);
        }

        protected virtual void OnEndScatterNotification(long totalWin, ReelsEngine.Awaiter awaiter)
        {
            // This reference travels with EndScatterGame, so the end of the round waits until it
            // is released.
            awaiter.AddRef();
            MachineEnvironment.EventAggregator.SendMessage(
                new SlotEvents.EndScatterGame(totalWin, _scatterType.IconId, awaiter));
        }

        protected void SetVisibleIcons(IEnumerable<Tuple<int, int>> positions, bool isVisible)
        {
            // With no game or no positions nothing changes.
            if ((this._scatterGame == null) || (this._scatterGame.Positions == null))
            {
                return;
            }

            foreach (var tuple in positions)
            {
                // Checked per position because Unload clears _reelsGame; a missing engine stops
                // the loop.
                if (this._reelsGame == null || this._reelsGame.ReelEngine == null)
                {
                    return;
                }

                this._reelsGame.ReelEngine.SetVisible(this._reelsGame.ReelEngine.GetStopedEntity(tuple.Item1, tuple.Item2), isVisible);
            }
        }
    }
}
