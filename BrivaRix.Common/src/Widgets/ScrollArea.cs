/*
 * Shows a scrollable region. The content lives in an inner container whose position is the scroll
 * offset, and a touch-hook object on top catches touches. Touch and mouse-wheel input set a
 * velocity in _acceleration and mark the area dirty. On each frame pulse, UpdateInternal refreshes
 * the content bounds, and Update either drags the container with the finger or, after release,
 * lets the velocity decay and springs the container back inside its limits. Container positions
 * run from viewport size minus content size up to zero on each enabled axis.
 */
using System;
using BrivaRix.Common.Utils;
using Evtero;
using Evtero.Content;
using Evtero.Events;
using Evtero.Input;
using Evtero.Scene;

namespace BrivaRix.Common.Widgets
{
    public class ScrollArea : SceneObject
    {
        private readonly SceneObject _container;
        private readonly TouchSceneObject _touchHook;

        /// <summary>
        /// Drives only the animated ScrollTo.
        /// </summary>
        private Animator _scrollAnimator = new Animator();

        // Acceleration parameters (in dip/s)
        private Vector2D _acceleration;

        /// <summary>
        /// True while release-phase motion still has work. It is set by dragging, wheel input and
        /// size changes, and cleared once Calculate reports rest on every enabled axis.
        /// </summary>
        private bool _dirty;

        /// <summary>
        /// Finger position at the last processed frame; Update takes the difference to _touch as
        /// the per-frame drag.
        /// </summary>
        private Vector2D _prevTouch;

        /// <summary>
        /// Set once a drag passes ScrollThreshold; while it is set, touch events are accepted by
        /// the area.
        /// </summary>
        private bool _scrolling;

        private Vector2D _touch;

        // Touch parameters
        private bool _touched;

        // Animation parameters
        private const float AccelEps = 0.1f;
        private const float TimeQuant = 1.0f/60.0f;
        /// <summary>
        /// Frames whose duration in seconds is at or below this are skipped, which also keeps 1 /
        /// dt in CalculateAcceleration finite.
        /// </summary>
        private const float DtEps = 0.000001f;

        /// <summary>
        /// Layer over the content that forwards every touch it receives to the ScrollArea through
        /// the Touch event.
        /// </summary>
        private class TouchSceneObject : SceneObject
        {
            public TouchSceneObject(Game game, IContentManager manager) : base(game, manager){}

            public event Action<AbstractTouchEvent> Touch;

            protected override void OnTouch(AbstractTouchEvent e)
            {
                Touch(e);
            }
            
        }

        [Flags]
        public enum ScrollFlags
        {
            Horizontal = 1,
            Vertical = 2,
        }
        

        public ScrollArea(Game game, IContentManager manager) : base (game, manager)
        {
            _container = new SceneObject(game, manager);
            
            AddChild(_container);

            _touchHook = new TouchSceneObject(game, manager);
            // Added after the container and given the maximum draw order, so it is ordered above
            // all scrolled content.
            _touchHook.DrawOrder = Int32.MaxValue;
            _touchHook.IsTouchable = true;
            AddChild(_touchHook);
            _touchHook.Touch += OnTouchHook;

            // Scroll default properties
            ScrollDirection = ScrollFlags.Horizontal | ScrollFlags.Vertical;
            // With stiffness 6 at 60 frames per second, each frame closes about a tenth of the gap
            // to the nearest limit.
            SpringStiffness = 6;
            Damping = 2;
            Resistance = 200;
            ScrollThreshold = 0.01f; // Percentage of the width of the whole scrollable region

            // The physics runs on every frame pulse from here on, independent of touch events.
            FramePulse.FramePulsate += UpdateInternal;

            // The wheel handler is removed again in Deinitialize.
            Plugin.Utils.AddMouseWheelHandler(OnMouseWheelScroll);
        }

        /// <summary>
        /// An area of the given size whose content brings its own content manager.
        /// </summary>
        public ScrollArea(Game game, Size size) : this(game, null)
        {
            Model.Size = size;
        }

        private void OnMouseWheelScroll(int delta)
        {
            float KMouseScrollAmount = 0.3f;

            // A wheel delta of 120, for example, becomes 36 after truncation.
            delta = (int) (delta*KMouseScrollAmount);

            var sTouchDelta = new Vector2D(0, 0);
            
            // Vertical wins when both flags are set; the wheel moves horizontally only in a
            // horizontal-only area.
            if ((ScrollDirection & ScrollFlags.Vertical) == ScrollFlags.Vertical) sTouchDelta.Y += delta;
            else if ((ScrollDirection & ScrollFlags.Horizontal) == ScrollFlags.Horizontal) sTouchDelta.X += delta;

            // The wheel step is treated as a drag lasting 25 ms, so 36 units give 1440 units per
            // second before averaging with the current velocity. _dirty then lets Update animate
            // the fling.
            _acceleration = CalculateAcceleration(_container.Model.Position,CalculateSizeDelta(), sTouchDelta, 25f / 1000f);
            _dirty = true;
        }

        public override void Deinitialize()
        {
            base.Deinitialize();
            Plugin.Utils.RemoveMouseWheelHandler(OnMouseWheelScroll);
        }

        /// <summary>
        /// Gets or sets spring stiffness modifier
        /// </summary>
        public float SpringStiffness { get; set; }

        /// <summary>
        /// Gets or sets acceleration damping coefficient
        /// </summary>
        public float Damping { get; set; }

        /// <summary>
        /// Gets or sets spring resistance for border breakthrough
        /// </summary>
        public float Resistance { get; set; }

        /// <summary>
        /// Gets or sets scroll direction
        /// </summary>
        public ScrollFlags ScrollDirection { get; set; }

        /// <summary>
        /// Minimum distance to perform a scroll
        /// </summary>
        public float ScrollThreshold { get; set; }

        /// <summary>
        /// Scrollable container
        /// </summary>
        public SceneObject Container
        {
            get { return _container; }
        }

        /// <summary>
        /// The size of the scrolled content; each frame it follows the bounds of the content's
        /// children again.
        /// </summary>
        public Size ContentSize
        {
            get { return _container.Model.Size; }
            set { _container.Model.Size = value; }
        }

        public void AddContent(SceneObject content)
        {
            _container.AddChild(content);
        }

        public void RemoveContent(SceneObject content, ComponentRemoveMode mode)
        {
            _container.RemoveChild(content, mode);
        }

        /// <summary>
        /// Scrolls horizontally to the offset's X, as ScrollTo(float) does.
        /// </summary>
        public void ScrollTo(Vector2D offset, bool withAnimation)
        {
            ScrollTo(offset.X, withAnimation);
        }

        /// <summary>
		/// Gets the current offset of the scroll region.
		/// </summary>
		/// <value>The offset.</value>
		public float GetOffset()
		{
		    // Offsets are positive as content moves left, because the container's X goes negative
		    // while scrolling.
		    return -_container.Model.Position.X;
		}

        /// <summary>
        /// Forces the scroll region to be scrolled to a certain position.
        /// </summary>
        /// <param name="offset">The offset to scroll towards</param>
        /// <param name="withAnimation">Indicates whether scrolling is instant or uses animation</param>
        /// <param name="speed">The speed at which the scrolling animation happens</param>
        public void ScrollTo(float offset, bool withAnimation = false, float speed = 1f)
		{		    
			// Bounds are refreshed first so the clamp below uses the current content width.
			UpdateContainerSize ();

			// Clamps to [0, container width - viewport width]; if the content is narrower than the
			// viewport, the offset stays at 0.
			if (offset < 0)
			{
				offset = 0f;
			}
			else if (offset + Model.Size.Width > Container.Model.Size.Width)
			{
				offset = Math.Max(0f, Container.Model.Size.Width - Model.Size.Width);
			}

            if (withAnimation)
			{
				float currentOffset = GetOffset ();
				// Duration in milliseconds is the share of the content width travelled, times
				// 1000, divided by speed. Moving 500 across 1000-wide content takes 500 ms at
				// speed 1 and 250 ms at speed 2.
				float timeCalc = Math.Abs (currentOffset - offset) / Container.Model.Size.Width * 1000;
				timeCalc /= speed;

				_scrollAnimator.LinearInterpolation (
				    timeCalc,
				    currentOffset,
				    offset,
				    v =>
				    {
				        // Each animated step goes through the instant path, so it is clamped again
				        // and resets the velocity.
				        ScrollTo(v);
				    });
			}
			else
			{
			    _container.Model.Position = new Vector2D(-offset, _container.Model.Position.Y);
			}

		    // Zeroing the velocity stops any fling, so release-phase motion does not carry the
		    // container away from the chosen offset.
		    _acceleration = Vector2D.Zero;
        }

		private void OnTouchHook(AbstractTouchEvent e)
		{
            // Exact type checks, so only these three event classes are handled, and a move counts
            // only after a down event has set _touched.
            if (e.GetType() == typeof(TouchEvent))
			{
                _touched = true;
                _scrolling = false;


                _touch = new Vector2D(e.Touch.Location.X, e.Touch.Location.Y);
                _prevTouch = _touch;
            }
            else if (e.GetType() == typeof(MoveEvent) && _touched)
			{
                var mEvent = e as MoveEvent;

                _touch = new Vector2D(mEvent.MoveTouch.Location.X, mEvent.MoveTouch.Location.Y);

                if (!_scrolling)
                {
					// Distance is measured from the start of the gesture; a 400-wide area with
					// threshold 0.01 starts scrolling after 4 units.
					int deltaX = mEvent.MoveTouch.Location.X - mEvent.Touch.Location.X;
					int deltaY = mEvent.MoveTouch.Location.Y - mEvent.Touch.Location.Y;
					var distance = (float) Math.Sqrt(deltaX*deltaX + deltaY*deltaY);
					_scrolling = distance >= Model.Size.Width*ScrollThreshold;

                    if (_scrolling)
                    {
                        // disable touch hook, dispatch missing UpEvent to children
                        // and enable touchhook again
                        _touchHook.IsTouchable = false;
                        // With the hook off, a synthetic move and up at a far-off point reach the
                        // children, so a control pressed under the finger receives its up event
                        // outside its bounds. The hook is then turned back on for the rest of the
                        // gesture.
                        SendEvent(new MoveEvent(mEvent.Touch, new Touch(new Point(int.MinValue, int.MinValue), mEvent.MoveTouch.Time)));
                        SendEvent(new UpEvent(mEvent.Touch, new Touch(new Point(int.MinValue, int.MinValue), mEvent.MoveTouch.Time)));
                        _touchHook.IsTouchable = true;
                    }
                }
            }
            else if (e.GetType() == typeof(UpEvent))
			{
			    _touched = false;
				_scrolling = false;
			}

			if (_scrolling)
			{
				// Accept is called only while scrolling, so touches that stay under the threshold
				// are left unaccepted.
				e.Accept();
			}
		}

        #region Animations

        /// <summary>
        /// Moves v toward t by the fraction dt * stiffness; v 50, t 0, stiffness 6 and dt 1/60 give
        /// 45.
        /// </summary>
        private float Spring(float v, float t, float stiffness, float dt)
		{
			var delta = t - v;
			return v + delta * dt * stiffness;
		}

        /// <summary>
        /// Returns 1 inside the range or when moving back toward it. Otherwise it falls linearly
        /// with the overflow: with Resistance 200, being 50 past the limit gives 0.75, and 200 or
        /// more gives 0, which blocks further outward movement.
        /// </summary>
        private float CalculateResistance(float v, float direction, float min, float max)
		{
            float amount;

		    if (v > max && direction > 0)
            {
                amount = v - max; // overflow amount
            }
            else if (v < min && direction < 0)
            {
                amount = min - v; // overflow amount
            }
            else
		    {
		        return (float) 1.0; // no overflow
		    }

            if (Resistance <= amount)
            {
                return 0; // overflow
            }

            return (Resistance - amount)/Resistance;
        }

        /// <summary>
        /// Pulls v toward whichever limit it has crossed and leaves values inside [min, max]
        /// unchanged.
        /// </summary>
        private float CalculateSpring(float v, float min, float max, float stiffness, float dt)
        {
            if (v > max)
            {
                return Spring(v, max, stiffness, dt);
            }
            if (v < min)
            {
                return Spring(v, min, stiffness, dt);
            }
            return v;
        }

        /// <summary>
        /// One release-phase step on one axis; returns true while motion remains.
        /// </summary>
        private bool Calculate(ref float pos, ref float accel, float min, float max, float dt)
        {
            float resistanceCoeff = CalculateResistance(pos, accel, min, max);
		    // Springing toward the range [0, 0] decays the velocity by Damping * dt per step,
		    // about 3% per frame at 60 frames per second with Damping 2. The result is then scaled
		    // by the overflow resistance.
		    accel = CalculateSpring(accel, 0, 0, Damping, dt) * resistanceCoeff; // var damping
		    pos = pos + accel * dt;
		    // After moving, pos is replaced by its spring-corrected value, and delta keeps the
		    // size of that correction for the stop test.
		    float delta = pos - CalculateSpring(pos, min, max, SpringStiffness, dt); // var spring stiffness
		    pos -= delta;

		    // Once the velocity is below AccelEps, the axis snaps to 0 or to min when within
		    // AccelEps of it, or stops if the spring correction is negligible; otherwise it keeps
		    // animating.
		    if (Math.Abs(accel) < AccelEps)
		    {
		        if (Math.Abs(pos) < AccelEps)
		        {
		            pos = 0;
		            accel = 0;
		            return false;
		        }
		        else if (Math.Abs(min - pos) < AccelEps)
		        {
		            pos = min;
		            accel = 0;
		            return false;
		        }
		        else if (Math.Abs(delta) < AccelEps)
		        {
		            return false;
		        }
		    }

            return true;
        }

        #endregion

        private void UpdateInternal(float dt)
        {
			// Frame time arrives in milliseconds and is converted to seconds.
			float dtSeconds = dt/1000.0f;
            UpdateContainerSize();
            // The hook takes this area's touchable area every frame, so touches anywhere in the
            // area reach it.
            _touchHook.TouchableArea = TouchableArea;

            if (dtSeconds > DtEps)
                Update(dtSeconds);
        }

        private void Update(float dt)
        {
            Vector2D position = _container.Model.Position;

            // size delta
            Vector2D sizeDelta = CalculateSizeDelta();

		    // While touched, the container follows the finger, scaled per axis by resistance, so a
		    // disabled axis with coefficient 0 stays put and an overflowing axis moves less.
		    if (_touched)
		    {
		        Vector2D td = _touch - _prevTouch;

                _prevTouch = _touch;

                // The drag velocity is tracked every frame so that release continues it as a
                // fling.
                _acceleration = CalculateAcceleration(position, sizeDelta, td, dt);

                _container.Model.Position = _container.Model.Position + td * GetResistanceCoeff(position, sizeDelta, td, dt);

                _dirty = true;
		    }
			else if (_dirty)
			{
			    // set new params
			    _dirty = false;

                // The step works on a copy, and the position is written back only if an axis
                // actually moved.
                Vector2D pos = position;

                // Limits are sizeDelta as min and 0 as max; a 300-wide viewport over 1000-wide
                // content allows X from -700 to 0.
                if ((ScrollDirection & ScrollFlags.Horizontal) == ScrollFlags.Horizontal)
			    {
                    // x axis
                    if (Calculate(ref pos.X, ref _acceleration.X, sizeDelta.X, 0, dt))
                        _dirty = true;
			    }

                if ((ScrollDirection & ScrollFlags.Vertical) == ScrollFlags.Vertical)
                {
                    // y axis
                    if (Calculate(ref pos.Y, ref _acceleration.Y, sizeDelta.Y, 0, dt))
                        _dirty = true;
                }

                if (Math.Abs(position.X - pos.X) > float.Epsilon || Math.Abs(position.Y - pos.Y) > float.Epsilon)
                    _container.Model.Position = pos;
			}
        }

        /// <summary>
        /// Viewport minus content on each axis, never positive; content smaller than the viewport
        /// gives 0, so the only allowed position is 0.
        /// </summary>
        private Vector2D CalculateSizeDelta()
        {
            var width = _container.Model.Size.Width;
            if (width < Model.Size.Width) width = Model.Size.Width;

            var height = _container.Model.Size.Height;
            if (height < Model.Size.Height) height = Model.Size.Height;
            
            return new Vector2D(Model.Size.Width, Model.Size.Height) - new Vector2D(width, height);
        }

        /// <summary>
        /// Dividing the per-frame drag by dt gives a velocity, e.g. 10 units in 1/60 s is 600 per
        /// second. Averaging with the previous value halves sudden jumps, so starting from 0 the
        /// result is 300.
        /// </summary>
        private Vector2D CalculateAcceleration(Vector2D containerPosition, Vector2D sizeDelta, Vector2D touchDelta, float dt)
        {
		    Vector2D resistanceCoeff = GetResistanceCoeff (containerPosition, sizeDelta, touchDelta, dt);

            float dtScale = 1 / dt;

		    Vector2D delta = touchDelta * resistanceCoeff * dtScale;

            return (_acceleration + delta) * (float)0.5; // var acceleration smooth 
        }

        /// <summary>
        /// Axes not in ScrollDirection keep coefficient 0, which blocks movement on them.
        /// </summary>
        private Vector2D GetResistanceCoeff(Vector2D containerPosition, Vector2D sizeDelta, Vector2D touchDelta, float dt)
        {
            Vector2D resistanceCoeff = Vector2D.Zero;

            if ((ScrollDirection & ScrollFlags.Horizontal) == ScrollFlags.Horizontal)
            {
                resistanceCoeff.X = CalculateResistance(containerPosition.X, touchDelta.X, sizeDelta.X, 0);
            }

            if ((ScrollDirection & ScrollFlags.Vertical) == ScrollFlags.Vertical)
            {
                resistanceCoeff.Y = CalculateResistance(containerPosition.Y, touchDelta.Y, sizeDelta.Y, 0);
            }

            return resistanceCoeff;
        }

        /// <summary>
        /// Measures the bounding box of the container's children, each offset by its origin, and
        /// stores the box's width and height as the content size. Every component must be a
        /// SceneObject for the cast. A changed size sets _dirty, so release-phase motion re-clamps
        /// the content.
        /// </summary>
        private void UpdateContainerSize()
		{
			var min = new Vector2D(float.MaxValue, float.MaxValue);
			var max = Vector2D.Zero;

			for (int i = 0; i < _container.Components.All.Count; ++i)
			{
				var child = (SceneObject)_container.Components.All[i];
				Vector2D position = child.Model.Position - child.Model.Origin;
			    min.X = Math.Min(min.X, position.X);
			    min.Y = Math.Min(min.Y, position.Y);
			    max.X = Math.Max(max.X, position.X + child.Model.Size.Width);
			    max.Y = Math.Max(max.Y, position.Y + child.Model.Size.Height);
			}

			// Only the extent is stored; the box's minimum corner does not shift the container.
			var width = (int)(max.X - min.X);
			var height = (int)(max.Y - min.Y);

            var size = new Size(width, height);
            if (_container.Model.Size.Width != size.Width || _container.Model.Size.Height != size.Height)
            {
				_container.Model.Size = size;
				_dirty = true;
            }
		}
    }
}
