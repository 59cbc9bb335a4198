/*
 * Base of the game's updatable parts: it keeps the owning Game, an Id, an optional Parent and a
 * by-name action table created on first use. Active, which starts true, and UpdateOrder raise
 * their events only when the value really changes. Initialize and Deinitialize only flip
 * IsInitialized, and Dispose runs the virtual Dispose(true) at most once. All GameComponents share
 * one property map, to which RegisterProperties adds nothing.
 */
using System;
using System.Collections.Generic;
using Evtero.Actions;

namespace Evtero
{
    /// <summary>
    /// A part of the game that is initialized, updated and disposed. As a ReflectComponent its
    /// properties can be set by name; a plain component has none.
    /// </summary>
    public class GameComponent : ReflectComponent, IGameComponent, IUpdateable
    {
        public event Action<IUpdateable> UpdateOrderChanged;
        public event Action<IUpdateable> ActiveChanged;

        public GameComponent(Game game)
        {
            _game = game;
            _active = true;
        }

        public Game Game
        {
            get { return _game; }
        }

        public FastString Id { get; set; }

        /// <summary>
        /// The component that holds this one, when it sits in a tree.
        /// </summary>
        public ComplexGameComponent Parent { get; set; }

        /// <summary>
        /// Actions of this component by name.
        /// </summary>
        public Dictionary<FastString, AbstractIntervalAction> Actions
        {
            // Created on first read, so components without actions hold no dictionary.
            get
            {
                if (_actions == null)
                {
                    _actions = new Dictionary<FastString, AbstractIntervalAction>();
                }
                return _actions;
            }
        }

        public bool IsInitialized { get; private set; }

        public bool IsDisposed { get; private set; }

        public bool Active
        {
            get { return _active; }
            set
            {
                if (_active != value)
                {
                    _active = value;
                    OnActiveChanged(this);
                }
            }
        }

        public int UpdateOrder
        {
            get { return _updateOrder; }
            set
            {
                if (_updateOrder != value)
                {
                    _updateOrder = value;
                    OnUpdateOrderChanged(this);
                }
            }
        }

        /// <summary>
        /// Overrides must call the base, since Game.Initialize calls Initialize only on components
        /// whose IsInitialized is still false.
        /// </summary>
        public virtual void Initialize()
        {
            IsInitialized = true;
        }

        public virtual void Deinitialize()
        {
            IsInitialized = false;
        }

        public virtual void Update(GameTime time)
        {
        }

        public void Dispose()
        {
            // IsDisposed is set only after Dispose(true) returns, so if it throws, a later Dispose
            // runs it again.
            if (!IsDisposed)
            {
                Dispose(true);
                IsDisposed = true;
                GC.SuppressFinalize(this);
            }
        }

        protected virtual void Dispose(bool disposing)
        {
        }

        protected override void RegisterProperties(PropertyMap propertyMap)
        {
        }

        /// <summary>
        /// Hands the map shared by every instance of this type to the ReflectComponent base; a
        /// subclass that overrides this can hand back a map of its own type.
        /// </summary>
        protected override PropertyMap GetPropertyMap()
        {
            return _propertyMap;
        }

        protected virtual void OnActiveChanged(IUpdateable component)
        {
            var handler = ActiveChanged;
            if (handler != null)
            {
                handler(component);
            }
        }

        protected virtual void OnUpdateOrderChanged(IUpdateable component)
        {
            var handler = UpdateOrderChanged;
            if (handler != null)
            {
                handler(component);
            }
        }

        /// <summary>
        /// Built once for the GameComponent type and shared by every instance.
        /// </summary>
        static readonly PropertyMap _propertyMap = new PropertyMap(typeof(GameComponent));

        readonly Game _game;
        Dictionary<FastString, AbstractIntervalAction> _actions;
        bool _active;
        int _updateOrder;
    }
}
