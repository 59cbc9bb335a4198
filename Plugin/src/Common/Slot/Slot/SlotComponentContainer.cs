/*
 * Keeps slot components in insertion order and sorts each one into up to three side lists: runner
 * components, environment components and resource components. Add fills the main list and then the
 * side lists; Remove and Clear update all four lists, while enumeration and Count cover the main
 * list alone. A component whose Type says environment or resource but whose class does not match
 * makes Add throw InvalidCastException.
 */
using System.Collections;
using System.Collections.Generic;
using Plugin.Common.Slot.Components;
using Plugin.Common.Slot.EnvironmentComponents;

namespace Plugin.Common.Slot.Slot
{
    public class SlotComponentContainer : IEnumerable<SlotComponent>
    {
        List<SlotComponent> _components = new List<SlotComponent>();

        public IEnumerator<SlotComponent> GetEnumerator()
        {
            return _components.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }

        /// <summary>
        /// The item is already in the main list, and possibly in the runner list, when
        /// RegisterInMap throws, so a failed Add leaves it there. Adding one item twice lists it
        /// twice.
        /// </summary>
        public void Add(SlotComponent item)
        {
            _components.Add(item);
            RegisterInMap(item);
        }

        readonly List<EnvironmentComponent> _enviromentComponents = new List<EnvironmentComponent>();

        readonly List<IRunnerComponent> _featureComponents = new List<IRunnerComponent>();

        readonly List<ResourceSlotComponent> _resourceComponents = new List<ResourceSlotComponent>();

        public IEnumerable<IRunnerComponent> Features
        {
            get { return _featureComponents; }
        }

        public IEnumerable<EnvironmentComponent> EnvironmentComponents
        {
            get { return _enviromentComponents; }
        }

        public void Clear()
        {
            _components.Clear();
            _enviromentComponents.Clear();
            _featureComponents.Clear();
            _resourceComponents.Clear();
        }

        public bool Contains(SlotComponent item)
        {
            return _components.Contains(item);
        }

        /// <summary>
        /// Removes from the main list and also from Features, EnvironmentComponents and
        /// ResourceComponents.
        /// </summary>
        public bool Remove(SlotComponent item)
        {
            var removed = _components.Remove(item);
            if (removed)
            {
                // A failed cast gives null, which Remove does not find because the side lists only
                // receive non-null items; each list drops one occurrence.
                _featureComponents.Remove(item as IRunnerComponent);
                _enviromentComponents.Remove(item as EnvironmentComponent);
                _resourceComponents.Remove(item as ResourceSlotComponent);
            }
            return removed;
        }

        public int Count
        {
            get { return _components.Count; }
        }

        public IEnumerable<ResourceSlotComponent> ResourceComponents
        {
            get { return _resourceComponents; }
        }

        void RegisterInMap(SlotComponent item)
        {
            // Runner membership follows the interface alone, whatever the Type.
            var feature = item as IRunnerComponent;
            if (feature != null)
            {
                _featureComponents.Add(feature);
            }

            // Type holds a single value, so an item lands in at most one of the environment and
            // resource lists.
            if (item.Type == ComponentResponsibilityType.GameEnviroment)
            {
                var environment = item as EnvironmentComponent;
                if (environment == null)
                {
                    throw new System.InvalidCastException();
                }
                _enviromentComponents.Add(environment);
            }

            if (item.Type == ComponentResponsibilityType.Resource)
            {
                var resource = item as ResourceSlotComponent;
                if (resource == null)
                {
                    throw new System.InvalidCastException();
                }

                _resourceComponents.Add(resource);
            }
        }
    }
}
