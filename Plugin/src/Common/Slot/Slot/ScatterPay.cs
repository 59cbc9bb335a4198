/*
 * Scatter presentation that loads a per-scatter animation object and records every cell holding
 * the scatter symbol. It starts the animation in a state chosen by the row of the first cell
 * found. When the scatter object enters its "init" state, it is moved into the footer's win holder
 * and flown there. When its "flash" state ends, it is removed and the end of the message is
 * raised. Until then, OnWinShow writes the win into the scatter's text node.
 */
using System;
using System.Collections.Generic;
using BrivaRix.Common.Utils;
using Evtero;
using Evtero.Actions;
using Evtero.Content;
using Evtero.Events;
using Evtero.Scene;
using Evtero.SceneV2;
using Evtero.SceneV2.Resource;
using Evtero.States;
using Plugin.Common.Slot.Footer;
using Plugin.VideoSlot;
using ReelsEngine.BaseGame;
using Slots.Common.Utils;
using XLog;

namespace Plugin.Common.Slot.Slot
{
    internal class ScatterPay : NotTouchableScatterGame
    {
        protected GameEnvironment _environment;

        protected TextSceneObject _scatterPayText;
        /// <summary>
        /// Duration given to the move action in OnFlyObjectReady.
        /// </summary>
        protected int _flyingTextTime = 300;
        protected FooterComponent _footer;
        protected ActionActivator _flyingObjActivator;
        protected Game _game;
        protected string _animObjectPath;
        protected const string OBJECT_TEXT_NODE = "scatter_txt";
        protected const string WILD_STATE = "wild";

        public ScatterPay(GameEnvironment env, FooterComponent footerComponent, Game game, ScatterType scatterType)
        {
            SetAnimObjectPath(scatterType);
            _game = game;
            _footer = footerComponent;
            _environment = env;
        }

        protected virtual void SetAnimObjectPath(ScatterType type)
        {
            // Paths are one-based: a scatter type with IconId 0 loads "slot/wild1.object".
            _animObjectPath = string.Format("slot/wild{0}.object", type.IconId + 1);
        }

        public override void Create(IReadOnlyList<List<int>> viewReels, int scatterId, SceneBuilder sceneBuilder, IContentManager contentManager, string nameScene)
        {
            SceneResource sceneResource = contentManager.Load<SceneResource>(_animObjectPath);
            Scene = sceneBuilder.BuildSceneObject<SceneObject>(FastString.Get("root"), sceneResource);
            Scene.StateMachine.Start();
            Positions = new List<Tuple<int, int>>();
            // The scan goes reel by reel, then line by line, so Positions[0] is the first match in
            // that order.
            for (int reel = 0; reel < viewReels.Count; ++reel)
            {
                for (int line = 0; line < viewReels[reel].Count; ++line)
                {
                    if (viewReels[reel][line] == scatterId)
                    {
                        _columns.Add(reel);
                        _rows.Add(line);
                        Positions.Add(new Tuple<int, int>(reel, line));
                    }
                }
            }
            var state = Scene.FindById<SceneObject>(FastString.Get("scatter_obj")).StateMachine.FindStateById<State>(FastString.Get("init"));
            state.Entering += OnFlyObjectReady;
            Scene.StateMachine.PostEvent(new ParamEvent<FastString>(FastString.Get(WILD_STATE + Positions[0].Item2)));
            _scatterPayText = Scene.FindById<TextSceneObject>(FastString.Get(OBJECT_TEXT_NODE));
            if (_scatterPayText != null)
                _scatterPayText.Text = "";
            // Places the scene two symbol widths to the right of the icon render object; with
            // SymbolSize.X 150 the X offset is 300.
            Scene.Model.Position = ((SceneObject) _environment.IconRenderObject).Model.Position + new Vector2D(_environment.ReelConfig.SymbolSize.X * 2f, 0.0f);
        }

        protected virtual void OnFlyObjectReady()
        {
            SceneObject youWin = _footer.Footer.Scene.FindById<SceneObject>(FastString.Get("win_holder"));
            SceneObject scatterObject = Scene.FindById<SceneObject>(FastString.Get("scatter_obj"));
            // The world position is captured before re-parenting and converted into win_holder's
            // local space, so the object keeps its on-screen place when it changes parent.
            Vector2D d = scatterObject.Model.WorldPosition;
            scatterObject.DrawOrder = 10;
            scatterObject.SceneParent.RemoveChild(scatterObject);
            youWin.AddChild(scatterObject);
            scatterObject.Model.Position = youWin.TransformWorldToLocal(d);
            var flash = scatterObject.StateMachine.FindStateById(FastString.Get("flash"));
            Action end = null;
            // The handler detaches itself on its first run, so the ending steps run once even if
            // "flash" is exited again.
            end = () =>
            {
                flash.Exited -= end;
                youWin.RemoveChild(scatterObject, ComponentRemoveMode.KeepParentingRemoveFromScene);
                OnScatterEnded();
            };
            flash.Exited += end;
            // Linear interpolation: at progress 0.5 the object is halfway between its start and
            // win_holder. The "fly" state event is posted when the move begins.
            var interpolateAction = new MoveToObject(scatterObject, youWin).WithInterpolateFunction((a, b, c) => a + (b - a) * c).WithDuration(_flyingTextTime);
            interpolateAction.Beginning += () => scatterObject.PostStateMachineEventAsync("fly");
            _flyingObjActivator = new ActionActivator(_game, interpolateAction);
            _flyingObjActivator.Start();
        }

        public void OnScatterEnded()
        {
            // Clearing the text reference makes any later OnWinShow call do nothing.
            _scatterPayText = null;
            OnOnMessageEnded(this, EventArgs.Empty);
            _flyingObjActivator = null;
        }

        public override void Start()
        {
            // Always selects option index 0.
            RaiseScatterSelected(0);
        }

        public virtual void OnWinShow(long winAmount)
        {
            if (_scatterPayText == null) return;
            _scatterPayText.Text = winAmount.ToCommaSeparatedString();
        }

        public override void Dispose()
        {
            _environment = null;
            _footer = null;
            _flyingObjActivator = null;
            _game = null;
            base.Dispose();
        }
    }
}
