using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Evtero.Actions;
using Evtero.Content;
using Evtero.Events;
using Evtero.Graphics;
using Evtero.Input;
using Evtero.States;

namespace Evtero.Scene
{
    /// <summary>
    /// A node of the scene graph: a model (geometry relative to the parent), children, touch
    /// handling and a frame pulse that beats while the object is updated. Drawing only works out
    /// what to draw and hands it to the sprite batch manager.
    /// </summary>
    public class SceneObject : ComplexGameComponent, IEventListener
    {
        protected SceneObjectModel model = new SceneObjectModel();

        private readonly IContentManager _contentManager;
        private readonly List<IEventFilter> _eventFilters = new List<IEventFilter>();
        private readonly HashSet<TouchKey> _capturedTouches = new HashSet<TouchKey>();
        private ManualFramePulse _framePulse;
        private uint _frameNumber;

        /// <summary>
        /// Touch events of one gesture share the begin touch, though as new objects, so they are
        /// matched by its values.
        /// </summary>
        private struct TouchKey : IEquatable<TouchKey>
        {
            private readonly Point _location;
            private readonly long _time;

            public TouchKey(Touch touch)
            {
                _location = touch.Location;
                _time = touch.Time;
            }

            public bool Equals(TouchKey other)
            {
                return _location == other._location && _time == other._time;
            }

            public override bool Equals(object obj)
            {
                return obj is TouchKey && Equals((TouchKey)obj);
            }

            public override int GetHashCode()
            {
                return _location.GetHashCode() ^ _time.GetHashCode();
            }
        }

        public event Action<SceneObject, Touch> Touch;

        public event Action<SceneObject, Touch, Touch> TouchUp;

        /// <summary>
        /// Raised for every touch event this object handles.
        /// </summary>
        public event Action<SceneObject, AbstractTouchEvent> TouchEvent;

        public SceneObject()
            : this(null, null)
        {
        }

        public SceneObject(Game game)
            : this(game, null)
        {
        }

        public SceneObject(Game game, IContentManager contentManager)
            : base(game)
        {
            _contentManager = contentManager;
        }

        private static readonly PropertyMap _propertyMap = CreatePropertyMap<SceneObject>();

        protected override PropertyMap GetPropertyMap()
        {
            return _propertyMap;
        }

        /// <summary>
        /// The properties a scene object can have set by name.
        /// </summary>
        protected override void RegisterProperties(PropertyMap propertyMap)
        {
            base.RegisterProperties(propertyMap);
            propertyMap.Register<SceneObject, bool>("Visible", (o, v) => o.Visible = v, o => o.Visible, true);
            propertyMap.Register<SceneObject, bool>("Active", (o, v) => o.Active = v, o => o.Active, true);
            propertyMap.Register<SceneObject, bool>("IsTouchable", (o, v) => o.IsTouchable = v, o => o.IsTouchable);
            propertyMap.Register<SceneObject, int>("DrawOrder", (o, v) => o.DrawOrder = v, o => o.DrawOrder);
        }

        #region Properties

        public SceneObjectModel Model
        {
            get { return model; }
            set
            {
                model = value;
                if (model != null)
                {
                    var parent = SceneParent;
                    model.Parent = parent != null ? parent.model : null;
                }
                foreach (var child in Children())
                {
                    child.model.Parent = model;
                }
            }
        }

        public IContentManager ContentManager
        {
            get { return _contentManager; }
        }

        /// <summary>
        /// The size of the model.
        /// </summary>
        public Size Size
        {
            get { return model.Size; }
            set { model.Size = value; }
        }

        /// <summary>
        /// The model the object's image takes its colour from; in this engine the object's model.
        /// </summary>
        public SceneObjectModel ImageModel
        {
            get { return model; }
        }

        protected SceneObjectModel imageModel
        {
            get { return model; }
        }

        /// <summary>
        /// The parent when it is a scene object.
        /// </summary>
        public SceneObject SceneParent
        {
            get { return Parent as SceneObject; }
        }

        public StateMachine StateMachine { get; set; }

        /// <summary>
        /// Beats on every update of this object with the elapsed milliseconds; actions run on it
        /// stop while the object is inactive or out of the tree.
        /// </summary>
        public IFramePulse FramePulse
        {
            get
            {
                if (_framePulse == null)
                {
                    _framePulse = new ManualFramePulse();
                }
                return _framePulse;
            }
        }

        public RenderSupport RenderSupport
        {
            get { return Game != null ? Game.RenderSupport : null; }
        }

        public BlendState BlendState { get; set; }

        public Effect Effect { get; set; }

        public object Tag { get; set; }

        public bool IsTouchable { get; set; }

        /// <summary>
        /// While set, this object and its children take no events.
        /// </summary>
        public bool BlockEvents { get; set; }

        /// <summary>
        /// The area, in the object's own space, that takes touches; when empty the model's size is
        /// used.
        /// </summary>
        public Rectangle TouchableArea { get; set; }

        public List<IEventFilter> EventFilters
        {
            get { return _eventFilters; }
        }

        #endregion

        #region Children

        /// <summary>
        /// Adds a scene under this object, as AddChild does.
        /// </summary>
        public void AddSceneAsChild(SceneObject scene)
        {
            AddChild(scene);
        }

        public void AddChild(SceneObject child)
        {
            if (child.Parent != null)
            {
                throw new InvalidOperationException("Scene object already has a parent");
            }
            components.Add(child);
            child.Parent = this;
            child.model.Parent = model;
            // A child added to a live tree comes up with it.
            if (IsInitialized && !child.IsInitialized)
            {
                child.Initialize();
            }
        }

        public void RemoveChild(GameComponent child)
        {
            RemoveChild(child, ComponentRemoveMode.None);
        }

        /// <summary>
        /// Takes a child out; the mode says whether it is also deinitialized or disposed. Anything
        /// that is not a child is left alone.
        /// </summary>
        public void RemoveChild(GameComponent child, ComponentRemoveMode mode)
        {
            var drawable = child as DrawableGameComponent;
            if (drawable == null || child.Parent != this)
            {
                return;
            }
            child.Parent = null;
            var sceneChild = child as SceneObject;
            if (sceneChild != null)
            {
                sceneChild.model.Parent = null;
            }
            components.Remove(drawable, mode);
            OnComponentRemoved(child, mode);
        }

        /// <summary>
        /// Called after a child has been taken out.
        /// </summary>
        protected virtual void OnComponentRemoved(GameComponent component, ComponentRemoveMode mode)
        {
        }

        public void RemoveAllChildren()
        {
            RemoveAllChildren(ComponentRemoveMode.None);
        }

        public void RemoveAllChildren(ComponentRemoveMode mode)
        {
            foreach (var child in Children())
            {
                RemoveChild(child, mode);
            }
        }

        /// <summary>
        /// Makes the given object the only child; the others are removed with the given mode.
        /// </summary>
        public void SetSingleChild(SceneObject child)
        {
            SetSingleChild(child, ComponentRemoveMode.None);
        }

        public void SetSingleChild(SceneObject child, ComponentRemoveMode mode)
        {
            foreach (var other in Children())
            {
                if (other != child)
                {
                    RemoveChild(other, mode);
                }
            }
            if (child != null && child.Parent != this)
            {
                AddChild(child);
            }
        }

        /// <summary>
        /// As SetSingleChild, with the child placed at position.
        /// </summary>
        public void SetSingleChild(SceneObject child, ComponentRemoveMode mode, Vector2D position)
        {
            SetSingleChild(child, mode);
            if (child != null)
            {
                child.Model.Position = position;
            }
        }

        /// <summary>
        /// Takes the object out of its parent (nothing else happens to it).
        /// </summary>
        public void RemoveFromParent()
        {
            var parent = SceneParent;
            if (parent != null)
            {
                parent.RemoveChild(this);
            }
        }

        /// <summary>
        /// Takes a child out on the game's thread.
        /// </summary>
        public void RemoveSceneInUiThread(SceneObject child)
        {
            if (Game != null)
            {
                Game.Marshal(() => RemoveChild(child));
            }
            else
            {
                RemoveChild(child);
            }
        }

        /// <summary>
        /// The direct child of that id; null when there is none.
        /// </summary>
        public T FindChild<T>(FastString id) where T : class
        {
            foreach (var child in Children())
            {
                var found = child as T;
                if (found != null && child.Id == id)
                {
                    return found;
                }
            }
            return null;
        }

        /// <summary>
        /// The scene object of that id anywhere below this one; null when there is none.
        /// </summary>
        public SceneObject FindById(FastString id)
        {
            return FindById<SceneObject>(id);
        }

        /// <summary>
        /// The objects whose ids the pattern gives for 0, 1, 2 ... (or from 1 when there is no 0),
        /// up to the first number with no object.
        /// </summary>
        public IEnumerable<SceneObject> FindAllByPattern(string pattern)
        {
            int i = FindById<SceneObject>(string.Format(pattern, 0)) != null ? 0 : 1;
            for (; ; i++)
            {
                var found = FindById<SceneObject>(string.Format(pattern, i));
                if (found == null)
                {
                    yield break;
                }
                yield return found;
            }
        }

        /// <summary>
        /// The scene object children, in the order they were added (a copy).
        /// </summary>
        protected List<SceneObject> Children()
        {
            var result = new List<SceneObject>();
            foreach (var component in components.All)
            {
                var child = component as SceneObject;
                if (child != null)
                {
                    result.Add(child);
                }
            }
            return result;
        }

        #endregion

        /// <summary>
        /// Shows and runs the object, or hides and stops it.
        /// </summary>
        public void SetVisibility(bool visible)
        {
            Active = visible;
            Visible = visible;
        }

        /// <summary>
        /// Maps a world point into this object's own space (where its children are placed).
        /// </summary>
        public Vector2D TransformWorldToLocal(Vector2D world)
        {
            return model.TransformWorldToLocal(world);
        }

        public Vector2D TransformLocalToWorld(Vector2D local)
        {
            return model.TransformLocalToWorld(local);
        }

        #region Update and draw

        /// <summary>
        /// Initializes the children and starts the state machine.
        /// </summary>
        public override void Initialize()
        {
            base.Initialize();
            if (StateMachine != null)
            {
                StateMachine.Start();
            }
        }

        public override void Deinitialize()
        {
            if (StateMachine != null)
            {
                StateMachine.Stop();
            }
            // Gestures under way are dropped with the object.
            _capturedTouches.Clear();
            base.Deinitialize();
        }

        public override void Update(GameTime time)
        {
            if (_framePulse != null)
            {
                _framePulse.Pulsate(++_frameNumber, (float)time.ElapsedTime.TotalMilliseconds);
            }
            UpdateSelf(time);
            base.Update(time);
        }

        /// <summary>
        /// Updates an object drawn outside its parent's children as if it were one: its model takes
        /// parentModel as its parent (the image model's colour comes with it), then it updates.
        /// </summary>
        public void Update(GameTime time, SceneObjectModel parentModel, SceneObjectModel parentImageModel, SceneObjectModel parentTouchModel = null)
        {
            model.Parent = parentModel;
            Update(time);
        }

        protected virtual void UpdateSelf(GameTime time)
        {
        }

        public override void Draw(GameTime time, SpriteBatchManager manager)
        {
            if (Hidden)
            {
                return;
            }
            model.EnsureWorld();
            // An effect or blend state of its own holds for the object and everything below it.
            bool ownStates = Effect != null || BlendState != null;
            if (ownStates)
            {
                manager.PushStates(Effect ?? manager.PeekStates().Effect, BlendState);
            }
            IsInterruptBatch = DrawSelf(time, manager);
            base.Draw(time, manager);
            if (ownStates)
            {
                manager.PopStates();
            }
        }

        /// <summary>
        /// Whether the last draw of the object itself drew anything (and so broke the batch).
        /// </summary>
        public bool IsInterruptBatch { get; protected set; }

        /// <summary>
        /// Brings the world values of the models above up to date, and then this one's.
        /// </summary>
        public void UpdateModelsForAllParents()
        {
            model.EnsureWorld();
        }

        /// <summary>
        /// Loads the graphics of the object and of everything below it, now.
        /// </summary>
        public void LoadGfxContent()
        {
            LoadComponentGfxContent();
            foreach (var child in Children())
            {
                child.LoadGfxContent();
            }
        }

        /// <summary>
        /// Lets go of the graphics of the object and of everything below it.
        /// </summary>
        public void UnloadGfxContent()
        {
            UnloadComponentGfxContent();
            foreach (var child in Children())
            {
                child.UnloadGfxContent();
            }
        }

        /// <summary>
        /// Lets go of the graphics of the tree (before it is disposed or put away).
        /// </summary>
        public void Release()
        {
            UnloadGfxContent();
        }

        protected virtual void UnloadComponentGfxContent()
        {
        }

        /// <summary>
        /// Loads the graphics off the calling thread.
        /// </summary>
        public virtual Task LoadAsync()
        {
            return Task.Run(() => LoadGfxContent());
        }

        /// <summary>
        /// Draws the object itself, before its children; returns whether anything was drawn.
        /// </summary>
        protected virtual bool DrawSelf(GameTime time, SpriteBatchManager manager)
        {
            return false;
        }

        #endregion

        #region Touch

        /// <summary>
        /// Delivers an event. The event filters come first: one that returns true has handled the
        /// event. A touch-down or gesture goes to the children from the top of the drawing order
        /// down and then to this object, each taking it when touchable and hit, until one accepts
        /// it; moves, releases and cancels go to the objects that took the gesture's touch-down,
        /// wherever the point now is.
        /// </summary>
        public virtual void SendEvent(Event e)
        {
            if (BlockEvents)
            {
                return;
            }

            for (int i = 0; i < _eventFilters.Count; i++)
            {
                if (_eventFilters[i].FilterEvent(this, e))
                {
                    return;
                }
            }

            var touchEvent = e as AbstractTouchEvent;
            if (touchEvent != null)
            {
                if (e is MoveEvent || e is UpEvent || e is CancelTouchEvent)
                {
                    RouteToCaptured(touchEvent, new TouchKey(touchEvent.Touch));
                }
                else
                {
                    RouteByHit(touchEvent);
                }
                return;
            }

            foreach (var child in Children())
            {
                if (e.IsAccepted)
                {
                    break;
                }
                child.SendEvent(e);
            }
        }

        private bool TakesEvents
        {
            get { return Active && Visible && !Hidden; }
        }

        private void RouteByHit(AbstractTouchEvent e)
        {
            if (!TakesEvents)
            {
                return;
            }
            var drawable = components.Drawable;
            for (int i = drawable.Length - 1; i >= 0 && !e.IsAccepted; i--)
            {
                var child = drawable[i] as SceneObject;
                if (child != null)
                {
                    child.SendEvent(e);
                }
            }
            if (!e.IsAccepted && IsTouchable && IsInPoint(e.Touch.Location))
            {
                if (e is TouchEvent)
                {
                    _capturedTouches.Add(new TouchKey(e.Touch));
                }
                DoTouch(e);
            }
        }

        private void RouteToCaptured(AbstractTouchEvent e, TouchKey key)
        {
            var drawable = components.Drawable;
            for (int i = drawable.Length - 1; i >= 0 && !e.IsAccepted; i--)
            {
                var child = drawable[i] as SceneObject;
                if (child != null)
                {
                    child.SendEvent(e);
                }
            }
            if (!_capturedTouches.Contains(key))
            {
                return;
            }
            if (!(e is MoveEvent))
            {
                _capturedTouches.Remove(key);
            }
            if (!e.IsAccepted)
            {
                DoTouch(e);
            }
        }

        /// <summary>
        /// Handles a touch event that reached this object and raises Touch (on touch-down) or
        /// TouchUp (on a release over the object).
        /// </summary>
        protected void DoTouch(AbstractTouchEvent e)
        {
            OnTouch(e);
            var touchEventHandler = TouchEvent;
            if (touchEventHandler != null)
            {
                touchEventHandler(this, e);
            }
            if (e is TouchEvent)
            {
                DoTouch(e.Touch);
            }
            else
            {
                var up = e as UpEvent;
                if (up != null && IsInPoint(up.UpTouch.Location))
                {
                    var handler = TouchUp;
                    if (handler != null)
                    {
                        handler(this, up.Touch, up.UpTouch);
                    }
                }
            }
        }

        protected void DoTouch(Touch touch)
        {
            var handler = Touch;
            if (handler != null)
            {
                handler(this, touch);
            }
        }

        protected virtual void OnTouch(AbstractTouchEvent e)
        {
        }

        /// <summary>
        /// Whether a world point falls in the touchable area (or, without one, in the model's
        /// size).
        /// </summary>
        public bool IsInPoint(Point world)
        {
            var local = model.TransformWorldToLocal(new Vector2D(world.X, world.Y));
            var area = TouchableArea.IsEmpty ? new Rectangle(model.Size) : TouchableArea;
            return local.X >= area.X && local.Y >= area.Y && local.X < area.Right && local.Y < area.Bottom;
        }

        #endregion

        #region State machine and actions

        public void PostStateMachineEvent(FastString name)
        {
            if (StateMachine != null)
            {
                StateMachine.PostEvent(new ParamEvent<FastString>(name));
            }
        }

        /// <summary>
        /// Posts the event named after the value (its name as written in the enum).
        /// </summary>
        public void PostStateMachineEvent(System.Enum name)
        {
            PostStateMachineEvent(new FastString(name.ToString()));
        }

        /// <summary>
        /// Posts the event; the task ends when the enter action of the state of that name is done,
        /// or at once when there is no such state or it has no enter action.
        /// </summary>
        public Task PostStateMachineEventAsync(FastString name)
        {
            var state = StateMachine != null ? StateMachine.FindStateById(name) : null;
            if (state == null || state.EnterAction == null)
            {
                PostStateMachineEvent(name);
                return Task.CompletedTask;
            }
            var completion = new TaskCompletionSource<bool>();
            var action = state.EnterAction;
            System.Action onDone = null;
            onDone = () =>
            {
                action.Done -= onDone;
                completion.TrySetResult(true);
            };
            action.Done += onDone;
            PostStateMachineEvent(name);
            return completion.Task;
        }

        /// <summary>
        /// An action that posts the event when it begins and lasts as long as the state's enter
        /// action, plus the given extra milliseconds.
        /// </summary>
        public AbstractIntervalAction PostStateMachineEventAndWait(FastString name)
        {
            return PostStateMachineEventAndWait(name, 0);
        }

        public AbstractIntervalAction PostStateMachineEventAndWait(FastString name, float extraTime)
        {
            return new StateMachineEventAction(this, name, extraTime);
        }

        /// <summary>
        /// Duration in milliseconds of the enter action of the state of that name; 0 when there is
        /// none.
        /// </summary>
        public float FindStateDuration(FastString name)
        {
            var state = StateMachine != null ? StateMachine.FindStateById(name) : null;
            return state != null && state.EnterAction != null ? state.EnterAction.Duration : 0;
        }

        /// <summary>
        /// The action of that name of this object; null when there is none.
        /// </summary>
        /// <summary>
        /// The action of the default (empty) name.
        /// </summary>
        public AbstractIntervalAction GetAction()
        {
            return GetAction("");
        }

        public AbstractIntervalAction GetAction(FastString name)
        {
            AbstractIntervalAction action;
            return Actions.TryGetValue(name, out action) ? action : null;
        }

        /// <summary>
        /// The actions of that name of this object and of every object below it, run together.
        /// </summary>
        /// <summary>
        /// The actions of the default (empty) name.
        /// </summary>
        public ParallelAction CollectParallelAction()
        {
            return CollectParallelAction("");
        }

        public ParallelAction CollectParallelAction(FastString name)
        {
            var actions = new List<AbstractIntervalAction>();
            CollectActions(name, actions);
            return new ParallelAction(actions);
        }

        private void CollectActions(FastString name, List<AbstractIntervalAction> result)
        {
            AbstractIntervalAction action;
            if (Actions.TryGetValue(name, out action))
            {
                result.Add(action);
            }
            foreach (var child in Children())
            {
                child.CollectActions(name, result);
            }
        }

        private sealed class StateMachineEventAction : AbstractIntervalAction
        {
            private readonly SceneObject _target;
            private readonly FastString _name;
            private readonly float _extraTime;

            public StateMachineEventAction(SceneObject target, FastString name, float extraTime)
            {
                _target = target;
                _name = name;
                _extraTime = extraTime;
                Duration = target.FindStateDuration(name) + extraTime;
            }

            public override void Begin()
            {
                // The state machine may have changed since the action was made.
                Duration = _target.FindStateDuration(_name) + _extraTime;
                base.Begin();
                _target.PostStateMachineEvent(_name);
            }

            protected override void Update(float elapsedtime, float lastupdatetime)
            {
            }
        }

        #endregion
    }
}
