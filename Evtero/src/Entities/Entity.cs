namespace Evtero.Entities
{
    /// <summary>
    /// A bag of named components. Only a registered entity is seen by the engine's filters; a
    /// registered entity's filters follow its components as they are added and removed.
    /// </summary>
    public class Entity
    {
        public Entity(Engine engine)
        {
            _engine = engine;
            _components = new object[8];
            _has = new bool[8];
        }

        public bool IsRegistered { get; private set; }

        /// <summary>
        /// Adds the component, or replaces its value when the entity already holds it.
        /// </summary>
        public void AddComponent<T>(FastString name, T value)
        {
            var index = _engine.GetComponentIndex(name).Value;
            Grow(index);
            bool added = !_has[index];
            _components[index] = value;
            _has[index] = true;
            if (added && IsRegistered)
            {
                _engine.OnComponentsChanged(this);
            }
        }

        public void RemoveComponent(FastString name)
        {
            var index = _engine.GetComponentIndex(name).Value;
            if (Has(index))
            {
                _components[index] = null;
                _has[index] = false;
                if (IsRegistered)
                {
                    _engine.OnComponentsChanged(this);
                }
            }
        }

        public T Get<T>(Index index)
        {
            return (T)Get(index);
        }

        /// <summary>
        /// Null when the entity does not hold the component.
        /// </summary>
        public object Get(Index index)
        {
            return Has(index.Value) ? _components[index.Value] : null;
        }

        /// <summary>
        /// Changes the value of a component the entity holds; holding it is not checked.
        /// </summary>
        public void Set<T>(Index index, T value)
        {
            Grow(index.Value);
            _components[index.Value] = value;
        }

        public void Register()
        {
            if (!IsRegistered)
            {
                IsRegistered = true;
                _engine.OnRegistered(this);
            }
        }

        public void Unregister()
        {
            if (IsRegistered)
            {
                IsRegistered = false;
                _engine.OnUnregistered(this);
            }
        }

        internal bool Has(int index)
        {
            return index < _has.Length && _has[index];
        }

        void Grow(int index)
        {
            if (index >= _components.Length)
            {
                int size = System.Math.Max(index + 1, _components.Length * 2);
                System.Array.Resize(ref _components, size);
                System.Array.Resize(ref _has, size);
            }
        }

        readonly Engine _engine;
        object[] _components;
        bool[] _has;
    }
}
