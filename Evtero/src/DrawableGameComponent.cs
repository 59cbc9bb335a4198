/*
 * Adds drawing to a game component: a Visible flag that starts true and a DrawOrder, each raising
 * its event only when the value really changes. There is also a separate Hidden flag whose storage
 * subclasses can replace. Initialize runs the base first, so the component already counts as
 * initialized when LoadComponentGfxContent runs.
 */
using System;
using Evtero.Graphics;

namespace Evtero
{
    public class DrawableGameComponent : GameComponent, IDrawable
    {
        public event Action<IDrawable> DrawOrderChanged;
        public event Action<IDrawable> VisibleChanged;

        public DrawableGameComponent(Game game) : base(game)
        {
            _visible = true;
        }

        public bool Visible
        {
            get { return _visible; }
            set
            {
                if (_visible != value)
                {
                    _visible = value;
                    OnVisibleChanged(this);
                }
            }
        }

        public int DrawOrder
        {
            get { return _drawOrder; }
            set
            {
                if (_drawOrder != value)
                {
                    _drawOrder = value;
                    OnDrawOrderChanged(this);
                }
            }
        }

        /// <summary>
        /// A hidden component is not drawn; subclasses may make it do more (see ComponentManager).
        /// </summary>
        public bool Hidden
        {
            get { return GetHidden(); }
            set { SetHidden(value); }
        }

        public override void Initialize()
        {
            base.Initialize();
            LoadComponentGfxContent();
        }

        /// <summary>
        /// Does nothing by default; subclasses draw through the shared batch manager.
        /// </summary>
        public virtual void Draw(GameTime time, SpriteBatchManager manager)
        {
        }

        protected virtual void LoadComponentGfxContent()
        {
        }

        /// <summary>
        /// Overriding these two replaces where Hidden is kept; the base just stores it in a field.
        /// </summary>
        protected virtual void SetHidden(bool hidden)
        {
            _hidden = hidden;
        }

        protected virtual bool GetHidden()
        {
            return _hidden;
        }

        protected virtual void OnVisibleChanged(IDrawable component)
        {
            // Reading the event into a local first makes the null check and the call use the same
            // handler list.
            var handler = VisibleChanged;
            if (handler != null)
            {
                handler(component);
            }
        }

        protected virtual void OnDrawOrderChanged(IDrawable component)
        {
            var handler = DrawOrderChanged;
            if (handler != null)
            {
                handler(component);
            }
        }

        /// <summary>
        /// Visible is set true in the constructor; the other two start false and 0.
        /// </summary>
        bool _visible;
        bool _hidden;
        int _drawOrder;
    }
}
