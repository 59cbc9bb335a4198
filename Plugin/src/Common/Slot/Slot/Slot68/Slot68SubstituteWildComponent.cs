/*
 * Runs the santa wild feature after a winning spin. Every visible cell with an id above 17 is
 * collected, and if the santa symbol is also present a santa animation is shown two symbol widths
 * right of the icon renderer. When it finishes, a gift attached to the santa's Gift_pos child
 * flies to each collected cell, replacing it with the gift wild id and hiding its entity. The
 * santa cell is then replaced too, the holder is hidden, and the awaiter reference taken in
 * ProcessRandomWild is released. Hidden entities become visible again when the reels next enter
 * the stopping state.
 */
using System;
using System.Collections.Generic;
using Evtero;
using Evtero.Content;
using Evtero.Events;
using Evtero.Scene;
using Evtero.SceneV2;
using Evtero.SceneV2.Resource;
using Evtero.States;
using ReelsEngine;
using ReelsEngine.BaseGame;

using Evtero.Actions;
using BrivaRix.Common.Utils;
using MinigameEngine.Infrastructure.Executor.CustomAction;
using System.Linq;

namespace Plugin.Common.Slot.Slot.Slot68
{
    internal class Slot68SubstituteWildComponent : Plugin.Common.Slot.Components.SubstituteWildComponent, Plugin.Common.Slot.Components.IRunnerComponent
    {
        /// <summary>
        /// Position holds the outer and inner viewReels indices; Item2 serves as the horizontal
        /// offset and first engine coordinate, and Item1 as the vertical one.
        /// </summary>
        class IconInfo
        {
            public System.Tuple<int, int> Position { get; set; }
            public int Id;
        }
        SceneObject _iconRendererObject;
        /// <summary>
        /// Filled by Run; the gift visits the cells in this list's order.
        /// </summary>
        List<IconInfo> _wildIcons = new List<IconInfo>();
        IconInfo _santaIcon = new IconInfo();
        ReelsEngine.IReelsConfig _reelConfig;
        SceneObject _flyingScene;
        SceneObject _giftContainer;
        SceneObject _scene;
        ActionActivator _actionActivator;

        IContentManager _contentManager;
        SceneBuilder _sceneBuilder;

        SlotFeatureHolder _featureHolder;

        GraphicsSlotGame<ReelsEngine.BaseGame.BaseReelsGame> _gameScene;

        /// <summary>
        /// Index into _wildIcons for the flight whose Done fires next. The Done handlers read it
        /// instead of capturing the loop index, which relies on the sequence completing the flights
        /// in list order.
        /// </summary>
        int _currentIconInfoId = 0;

        ReelsEngine.Awaiter<bool> _awaiter;

        const string SANTA_OBJECT_NAME = "slot/santa.object";
        const string GIFT_OBJECT_NAME = "slot/item.object";

        const string WILD_STATE = "wild";
        const string GIFT_GET_STATE = "get";
        const string DEFAULT_STATE = "default";
        const string GIFT_STATE = "gift";
        const string SANTA_SOUND_STATE = "wild_snd";

        const string GIFT_ITEM = "item_gift_star";
        const string GIFT_HOLDER = "Gift_pos";

        /// <summary>
        /// Santa symbol id as it appears in viewReels; any id above 17 is treated as a wild target.
        /// </summary>
        const int SANTA_ID = 16;

        /// <summary>
        /// Id that every collected wild and the santa cell are substituted with.
        /// </summary>
        const int WILD_GIFT_ICON_ID = 29;
        const int WILD_SANTA_ICON_ID = 30;

        const int FLY_DURATION = 500;     

        public override void ProcessEnvironment(MachineEnvironment environment)
        {
            base.ProcessEnvironment(environment);

            _iconRendererObject = (SceneObject)environment.AnimIconRenderObject;
            _reelConfig = environment.ReelConfig;
        }

        public override void Load(Plugin.Common.Slot.Slot.LoadContext context)
        {
            base.Load(context);

            _contentManager = context.ContentManager;
            _scene = context.Scene;
            _sceneBuilder = context.SceneBuilder;
            _gameScene = context.GameScene as GraphicsSlotGame<ReelsEngine.BaseGame.BaseReelsGame>;
        }

        public override void Unload(Plugin.Common.Slot.Slot.LoadContext context)
        {
            _contentManager = null;
            _scene = null;
            _sceneBuilder = null;
            _gameScene = null;
           
            base.Unload(context);
        }

        public override void Initialize()
        {
            // Entities hidden by the feature are made visible again each time the reels enter the
            // stopping state.
            _reelsGame.GameLogic.Stopping.Entering += () =>
                {
                    foreach (var entity in _reelsGame.ReelEngine.EntitiesEngine.GetAllEntities().Array)
                        _reelsGame.ReelEngine.SetVisible(entity, true);
                };
        }

        /// <summary>
        /// Shows or hides the stopped entity of each cell that holds the santa id or an id above
        /// 17. GetStopedEntity takes the inner index first.
        /// </summary>
        void SetVisible(bool visible)
        {
            var viewReel = _responseWrapper.SpinResult ?? _responseWrapper.GameResponse.lastSpinResult;
            for (int i = 0; i < viewReel.viewReels.Count; i++)
            {
                for (int j = 0; j < viewReel.viewReels[i].Count; j++)
                {
                    var id = viewReel.viewReels[i][j];
                    var entity = _reelsGame.ReelEngine.GetStopedEntity(j, i);
                    if (id == SANTA_ID || id > 17)
                        if (entity != null)
                            _reelsGame.ReelEngine.SetVisible(entity, visible);
                }
            }
        }

        public void Run(Awaiter<bool> awaiter)
        {
            // Falls back to the game response's last spin result when no current spin result is
            // set.
            var result = _responseWrapper.SpinResult ?? _responseWrapper.GameResponse.lastSpinResult;

            // Without win lines the awaiter is left untouched, so the caller does not wait.
            if (result.winLines.Count == 0)
                return;
            
            _awaiter = awaiter;

            var viewReels = result.viewReels;

            _wildIcons = GetWildList(viewReels);
            if (_wildIcons.Any())
                ProcessRandomWild(viewReels);
        }

        void ProcessRandomWild(List<List<int>> viewReels)
        {
            // найти иконку санты              
            var id = SlotFeatureHolder.FindSpecialSymbol(viewReels, SANTA_ID);
            // No santa on the reels means no feature. The reference is added only after this
            // check, so this early return does not leave the awaiter held.
            if (id.Item1 < 0)
                return;
            _awaiter.AddRef();

            if (id != null)
                _santaIcon = new IconInfo() { Position = id, Id = SANTA_ID };             

            // появление иконки 
            _featureHolder = new SlotFeatureHolder(SANTA_OBJECT_NAME, _scene, _contentManager, _sceneBuilder);
            _featureHolder.OnAnimStart += this.OnSantaAppear;            
            _featureHolder.OnAnimDone += this.OnSantaShowed;

            Vector2D santaPos = _iconRendererObject.Model.Position + new Vector2D(_reelConfig.SymbolSize.X * 2f, 0f);
            // The start state comes from the santa's first position index; for example, index 2
            // gives "wild2".
            _featureHolder.Start(santaPos, WILD_STATE + id.Item1);           
        }

        /// <summary>
        /// Builds a scene object from the named resource under the id root, starts its state
        /// machine and makes it visible.
        /// </summary>
        SceneObject LoadGift(string name)
        {
            SceneResource gift = _contentManager.Load<SceneResource>(name);
            SceneObject giftObject = _sceneBuilder.BuildSceneObject<SceneObject>("root", gift);
            giftObject.StateMachine.Start();
            giftObject.Visible = true;

            return giftObject;
        }

        void LaunchActions()
        {
            _currentIconInfoId = 0;

            var actionList = new List<AbstractIntervalAction>();

            State giveGift = _flyingScene.StateMachine.FindStateById<State>(new FastString(GIFT_GET_STATE));         
            // The icon renderer's world position, moved into the gift container's space and
            // shifted by half a symbol, is the centre of the cell at indices (0, 0).
            Vector2D containerGiftPos = _giftContainer.TransformWorldToLocal(_iconRendererObject.Model.WorldPosition) + new Vector2D( _reelConfig.SymbolSize.X * 0.5f, _reelConfig.SymbolSize.Y * 0.5f);                     

            // Each run starts the gift at the container origin, with its star item switched to the
            // gift state.
            _flyingScene.Model.Position = default(Vector2D);
            _flyingScene.FindById<SceneObject>(new FastString("item_gift_star")).StateMachine.PostEvent(new ParamEvent<FastString>(new FastString(GIFT_STATE)));

            for(int i = 0; i < _wildIcons.Count; i++)
            {
                // Each wild gets two steps: a wait lasting the get state's enter action while the
                // get event plays, then the flight.
                actionList.Add(new TimedAction(new FuncAction(() =>
                    {                        
                        _flyingScene.StateMachine.PostEvent(new ParamEvent<FastString>(new FastString(GIFT_GET_STATE)));                       
                    }), giveGift.EnterAction.Duration));

                // For a SymbolSize of 200x180 and a wild at Position (1, 3), the target is the
                // first cell's centre plus (600, 180).
                Vector2D iconPos = containerGiftPos + new Vector2D(_reelConfig.SymbolSize.X * _wildIcons[i].Position.Item2, _reelConfig.SymbolSize.Y * _wildIcons[i].Position.Item1);

                AbstractIntervalAction act = new MoveToPosition(_flyingScene, iconPos).WithInterpolateFunction((a, b, d) => (a + (b - a) * d)).WithDuration(FLY_DURATION);                
                act.Done += () =>
                    {                        
                        // After landing, the gift goes back to its default state and the container
                        // origin, so the next flight starts from the santa.
                        _flyingScene.StateMachine.PostEvent(new ParamEvent<FastString>(new FastString(DEFAULT_STATE)));
                        _flyingScene.Model.Position = default(Vector2D);

                        // The landed cell gets the gift wild id, and its stopped entity stays
                        // hidden until the next stopping state.
                        Plugin.Common.Slot.ReelEngineExtentions.ReelEngineExtension.SubstituteEntity(_reelsGame.ReelEngine, 
                            _wildIcons[_currentIconInfoId].Position.Item2, _wildIcons[_currentIconInfoId].Position.Item1, 
                            _wildIcons[_currentIconInfoId].Id, WILD_GIFT_ICON_ID);

                        var entity = _reelsGame.ReelEngine.GetStopedEntity(_wildIcons[_currentIconInfoId].Position.Item2, _wildIcons[_currentIconInfoId].Position.Item1);
                        _reelsGame.ReelEngine.SetVisible(entity, false);

                        _currentIconInfoId++;                    
                };                

                actionList.Add(act);
            }     

            // When the santa has a collaps state, its enter animation runs after the last flight
            // as part of the same sequence.
            if(_featureHolder != null && _featureHolder.Holder != null && _featureHolder.Holder.StateMachine != null)
            {
                var collapseState = _featureHolder.Holder.StateMachine.FindStateById(new FastString("collaps"));
                if (collapseState != null)
                    actionList.Add(collapseState.EnterAction);
            }

            var seq = new SequenceAction(actionList);
            // Runs once after all steps. The santa cell is substituted and hidden like the wilds,
            // the holder is hidden, and the awaiter is released so the caller can continue.
            seq.Done += () =>
                {                    
                    Plugin.Common.Slot.ReelEngineExtentions.ReelEngineExtension.SubstituteEntity(_reelsGame.ReelEngine,
                            _santaIcon.Position.Item2, _santaIcon.Position.Item1,
                            _santaIcon.Id, WILD_GIFT_ICON_ID);

                    var entity = _reelsGame.ReelEngine.GetStopedEntity(_santaIcon.Position.Item2, _santaIcon.Position.Item1);
                    _reelsGame.ReelEngine.SetVisible(entity, false);

                    _featureHolder.Hide();

                    _awaiter.Release();
                    _awaiter = null;

                    _currentIconInfoId = 0;
                };            
            // The activator drives the sequence on the scene's game, and Dispose stops it if the
            // component is torn down mid-sequence.
            _actionActivator = new ActionActivator(_scene.Game, seq);
            _actionActivator.Start();
        }

        /// <summary>
        /// Once the santa animation starts, it plays the santa sound from the holder's santa_snd
        /// child, if that child is present.
        /// </summary>
        void OnSantaAppear(SceneObject holder)
        {
            if (_featureHolder != null)
                _featureHolder.OnAnimStart -= this.OnSantaAppear;          

            if (holder != null)
            {
                var santaSnd = holder.FindById<SceneObject>(new FastString("santa_snd"));
                if(santaSnd != null)
                    santaSnd.PostStateMachineEventAsync(SANTA_SOUND_STATE);
            }
        }

        /// <summary>
        /// The container is used without a null check, so the holder must contain Gift_pos. The
        /// flights start only after the santa has finished showing.
        /// </summary>
        void OnSantaShowed(SceneObject holder)
        {
            _featureHolder.OnAnimDone -= this.OnSantaShowed;

            _giftContainer = holder.FindById<SceneObject>(new FastString(GIFT_HOLDER));
            _flyingScene = LoadGift(GIFT_OBJECT_NAME);
                       
            _giftContainer.AddChild(_flyingScene);

            LaunchActions();

        }

        /// <summary>
        /// Scans every cell and records those with ids above 17, outer index first, in scan order.
        /// </summary>
        List<IconInfo> GetWildList(List<List<int>> viewReels)
        {
            var wilds = new List<IconInfo>();
            for (int i = 0; i < viewReels.Count; i++)            
                for (int j = 0; j < viewReels[i].Count; j++)
                {
                    var id = viewReels[i][j];
                    if (id > 17)
                        wilds.Add(new IconInfo() { Position = new Tuple<int, int>(i, j), Id = id });
                }

            return wilds;
        }
        public override void Dispose()
        {
            if (_wildIcons != null)
            {
                _wildIcons.Clear();
                _wildIcons = null;
            }

            _santaIcon = null;
            _iconRendererObject = null;
            _reelConfig = null;
            if (_giftContainer != null)
            {
                // The flying gift is detached before the container is disposed.
                _giftContainer.RemoveChild(_flyingScene, ComponentRemoveMode.None);
                _flyingScene = null;
                _giftContainer.Dispose();
            }

            if (_actionActivator != null)
                _actionActivator.Stop();
            _actionActivator = null;

            if (_featureHolder != null)
            {
                _featureHolder.Dispose();
                _featureHolder = null;
            }
            
            base.Dispose();
        }
    }

}
