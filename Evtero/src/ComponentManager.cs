/*
 * Keeps drawable components, each paired with a ComponentOption, in one list ordered from bottom
 * to top, and after every change sets each component's DrawOrder to its list index. InternalAdd
 * picks the insertion point from the option's Mode, so AlwaysBottom entries stay at the start and
 * AlwaysTop, Modal and AlwaysTopAbsolute entries gather at the end. Add and Remove also keep the
 * inherited components collection in step and raise Added or Removed. SendEvent walks the same
 * list from the top down, and RaiseToTop and RaiseToBottom move only Normal entries.
 */
using System;
using System.Collections.Generic;
using Evtero.Events;

namespace Evtero
{
    using CompoundScene = System.Tuple<DrawableGameComponent, ComponentOption>;

    public class ComponentManager : ComplexGameComponent, IComponentManager
    {
        public event Action<DrawableGameComponent> Added = delegate { };
        public event Action<DrawableGameComponent> Removed = delegate { };

        public ComponentManager(Game game) : base(game)
        {
        }

        public bool BlockEvents { get; set; }

        /// <summary>
        /// Hands the event to each entry from the top down until one stops it; entries that are not
        /// IEventListener are skipped without ending the walk.
        /// </summary>
        public void SendEvent(Event e)
        {
            if (!BlockEvents)
            for (int i = normalScenes.Count - 1; i >= 0; --i)
            {
                var tuple = normalScenes[i];
                var receiver = tuple.Item1 as IEventListener;
                if (receiver != null)
                {
                    receiver.SendEvent(e);
                    // An entry stops delivery when it is Modal, when its option is not
                    // Transparent, or when it accepted the event; with a transparent Normal
                    // listener above another, an event the top one leaves unaccepted goes on to
                    // the one below.
                    if (tuple.Item2.Mode == Mode.Modal || !tuple.Item2.Transparent || e.IsAccepted)
                    {
                        break;
                    }
                }
            }
        }

        public void DispatchEvent(Event e)
        {
        }

        public int Count 
        { 
            get { return normalScenes.Count; }
        }

        public DrawableGameComponent this[int index]
        {
            get
            {
                // Index 0 is the bottom entry; an index outside the list yields null instead of
                // throwing.
                if (index < 0 || index >= normalScenes.Count)
                {
                    return null;
                }
                return normalScenes[index].Item1;
            }
        }

        protected override void SetHidden(bool hidden)
        {
            base.SetHidden(hidden);
            // Hiding the manager also makes SendEvent pass nothing on.
            BlockEvents = hidden;
        }

        protected override bool GetHidden()
        {
            // Reports hidden only when events are blocked and the base reports hidden as well.
            return BlockEvents && base.GetHidden();
        }

        protected void InternalAdd(DrawableGameComponent s, ComponentOption option)
        {
            // Adding the same component twice throws rather than keeping two entries for it.
            if (Contains(s))
                throw new Exception("Scene object is already in scene manager");

            switch (option.Mode)
            {
                // Modal entries are appended above everything, including AlwaysTopAbsolute
                // entries.
                case Mode.Modal:
                    normalScenes.Add(new CompoundScene(s, option));
                    break;

                case Mode.AlwaysBottom:
                {
                    // Skips the leading run of AlwaysBottom entries so the new one lands above
                    // them: in [B, B, N] it is inserted at 2.
                    int i = 0;
                    while (i < normalScenes.Count && normalScenes[i].Item2.Mode == Mode.AlwaysBottom)
                    {
                        ++i;
                    }
                    normalScenes.Insert(i, new CompoundScene(s, option));
                }
                break;

                case Mode.AlwaysTop:
                {
                    // Steps back only over trailing Modal entries: in [N, T, M, M] the new entry
                    // goes in at 2, but in [N, A] with A AlwaysTopAbsolute it goes in at 2, above
                    // A.
                    int i = normalScenes.Count;
                    while (i > 0 && normalScenes[i - 1].Item2.Mode == Mode.Modal)
                    {
                        --i;
                    }
                    normalScenes.Insert(i, new CompoundScene(s, option));
                }
                break;

                case Mode.AlwaysTopAbsolute:
                    normalScenes.Add(new CompoundScene(s, option));
                    break;

                default:
                {
                    int i = normalScenes.Count;
                    // Normal scenes go below the trailing AlwaysTop, Modal and AlwaysTopAbsolute
                    // block: [B, N, T, M] inserts at 2.
                    while (i > 0 && 
                          (normalScenes[i - 1].Item2.Mode == Mode.AlwaysTop || 
                           normalScenes[i - 1].Item2.Mode == Mode.Modal ||
                           normalScenes[i - 1].Item2.Mode == Mode.AlwaysTopAbsolute))
                    {
                        --i;
                    }
                    normalScenes.Insert(i, new CompoundScene(s, option));
                }
                break;
            }
            // Every insertion shifts the entries above it, so DrawOrder is renumbered from the new
            // positions.
            Rearrange();
        }

        public void Add(DrawableGameComponent s)
        {
            Add(s, ComponentOption.Normal);
        }

        public void Add(DrawableGameComponent s, ComponentOption option)
        {
            // Placement runs first, so a duplicate throws before the components collection or the
            // Added event see it.
            InternalAdd(s, option);
            components.Add(s);
            if (Added != null)
            {
                Added(s);
            }
        }

        protected DrawableGameComponent InternalRemove(DrawableGameComponent s)
        {
            if (s == null)
                return null;

            // Remove checks Contains first, so only direct callers of this method can reach this
            // throw.
            if (!Contains(s))
                throw new Exception("Scene object isn't in scene manager");

            var compound = normalScenes.Find(a => a.Item1 == s);
            normalScenes.Remove(compound);
            Rearrange();
            return s;
        }

        public DrawableGameComponent Remove(DrawableGameComponent s, ComponentRemoveMode mode = ComponentRemoveMode.None)
        {
            if (Contains(s))
            {
                InternalRemove(s);
                // The remove mode is passed only to the components collection; the stack entry is
                // removed the same way in every mode.
                components.Remove(s, mode);
                if (Removed != null)
                {
                    Removed(s);
                }
                return s;
            }
            return null;
        }

        public DrawableGameComponent Top()
        {
            // The top is the last list entry, which may be a Modal or AlwaysTopAbsolute entry
            // rather than a Normal one.
            return normalScenes.Count > 0 ? normalScenes[normalScenes.Count - 1].Item1 : null;
        }

        public DrawableGameComponent RemoveTop(ComponentRemoveMode mode = ComponentRemoveMode.None)
        {
            var s = Top();
            if (s != null)
            {
                Remove(s, mode);
            }
            return s;
        }

        public void RaiseToTop(DrawableGameComponent s)
        {
            // Components that are not held, and entries whose Mode is not Normal, are left where
            // they are.
            if (!IsNormal(s))
                return;

            var compound = FindInNormal(s);
            if (compound.Item2.Mode == Mode.Normal)
            {
                normalScenes.Remove(compound);
                // Re-adding through InternalAdd puts the entry at the top of the Normal band,
                // below the trailing AlwaysTop, Modal and AlwaysTopAbsolute entries.
                InternalAdd(compound.Item1, compound.Item2);
                Rearrange();
            }
        }

        public void RaiseToBottom(DrawableGameComponent s)
        {
            if (!IsNormal(s))
                return;

            var compound = FindInNormal(s);
            if (compound.Item2.Mode == Mode.Normal)
            {
                normalScenes.Remove(compound);
                int i = 0;
                // Reinserts just above the leading AlwaysBottom entries, the same point
                // InternalAdd uses for AlwaysBottom.
                while (i < normalScenes.Count && normalScenes[i].Item2.Mode == Mode.AlwaysBottom)
                {
                    ++i;
                }
                normalScenes.Insert(i, compound);
                Rearrange();
            }
        }

        public bool Contains(DrawableGameComponent s)
        {
            return normalScenes.Exists(o => o.Item1 == s);
        }

        bool IsNormal(DrawableGameComponent s)
        {
            return normalScenes.Exists(o => o.Item1 == s && o.Item2.Mode == Mode.Normal);
        }

        CompoundScene FindInNormal(DrawableGameComponent s)
        {
            return normalScenes.Find(o => o.Item1 == s);
        }

        void Rearrange()
        {
            for (int i = 0; i < normalScenes.Count; ++i)
            {
                normalScenes[i].Item1.DrawOrder = i;
            }
        }

        List<CompoundScene> normalScenes = new List<CompoundScene>();
    }
}
