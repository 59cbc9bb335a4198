/*
 * Keeps game components in the order they were added and hands out their updateable and drawable
 * views, each sorted by its order value. Add and Detach subscribe and unsubscribe the order-change
 * events, and they and those events only raise dirty flags. The Updateable and Drawable getters
 * rebuild and sort a cached array only when their flag is set. Update and Draw walk those arrays,
 * and Remove and RemoveAll detach items and can also deinitialize or dispose them.
 */
namespace Evtero {
    using System.Collections;
    using System.Collections.Generic;

    internal class UpdateableComparer : IComparer<IUpdateable> {
        public int Compare(IUpdateable x, IUpdateable y) {
            // Subtraction can overflow when orders lie far apart, such as int.MinValue and 1, and
            // flip the sign; it is exact for moderate orders.
            return x.UpdateOrder - y.UpdateOrder;
        }
    }

    internal class DrawableComparer : IComparer<IDrawable> {
        public int Compare(IDrawable x, IDrawable y) {
            return x.DrawOrder - y.DrawOrder;
        }
    }

    /// <summary>
    /// Shared comparers, empty arrays and the sort switch used by every generic collection
    /// instance.
    /// </summary>
    public static class GameComponentCollectionOptions {
        internal static readonly UpdateableComparer UpdateableComparer = new UpdateableComparer();
        internal static readonly DrawableComparer DrawableComparer = new DrawableComparer();

        /// <summary>
        /// Start values for the caches, so a collection that is never changed returns an empty
        /// array and never null.
        /// </summary>
        internal static readonly IUpdateable[] EmptyUpdateable = new IUpdateable[0];
        internal static readonly IDrawable[] EmptyDrawable = new IDrawable[0];

        /// <summary>
        /// Public and mutable, so any code can change this global setting.
        /// </summary>
        public static bool StableSort = true;
    }

    /// <summary>
    /// Holds components in the order they were added, and gives the updateable and drawable ones
    /// sorted by their orders. The sorted arrays are rebuilt on the next read after a change, so
    /// changes made while updating or drawing take effect on the next pass.
    /// </summary>
    public class GameComponentCollection<T> where T : class {
        readonly List<T> all = new List<T>();
        IUpdateable[] updateable = GameComponentCollectionOptions.EmptyUpdateable;
        IDrawable[] drawable = GameComponentCollectionOptions.EmptyDrawable;
        /// <summary>
        /// Dirty flags that start false, because the caches already match an empty collection.
        /// </summary>
        bool updateableChanged;
        bool drawableChanged;

        public IList<T> All {
            get { return all; }
        }

        public int Count {
            get { return all.Count; }
        }

        public IUpdateable[] Updateable {
            get {
                // The array is rebuilt only after a change. Reads with no change between them
                // return the same cached array, and the caller receives that array itself.
                if (updateableChanged) {
                    var list = new List<IUpdateable>();
                    foreach (var item in all) {
                        var u = item as IUpdateable;
                        if (u != null) {
                            list.Add(u);
                        }
                    }
                    // Filtering walks the list in the order items were added, so the stable sort
                    // breaks ties by that order.
                    updateable = Sort(list, GameComponentCollectionOptions.UpdateableComparer);
                    updateableChanged = false;
                }
                return updateable;
            }
        }

        public IDrawable[] Drawable {
            get {
                if (drawableChanged) {
                    var list = new List<IDrawable>();
                    foreach (var item in all) {
                        var d = item as IDrawable;
                        if (d != null) {
                            list.Add(d);
                        }
                    }
                    drawable = Sort(list, GameComponentCollectionOptions.DrawableComparer);
                    drawableChanged = false;
                }
                return drawable;
            }
        }

        /// <summary>
        /// Adding the same item twice stores it twice and subscribes the handler twice, so it then
        /// appears twice in the sorted arrays.
        /// </summary>
        public void Add(T item) {
            all.Add(item);
            var u = item as IUpdateable;
            if (u != null) {
                // The handler only marks the cache dirty, so a new UpdateOrder is seen on the next
                // read of Updateable.
                u.UpdateOrderChanged += OnUpdateableChanged;
                updateableChanged = true;
            }
            var d = item as IDrawable;
            if (d != null) {
                d.DrawOrderChanged += OnDrawableChanged;
                drawableChanged = true;
            }
        }

        public bool Contains(T item) {
            return all.Contains(item);
        }

        /// <summary>
        /// Removes only the first occurrence of the item, and returns false without releasing
        /// anything if the item is absent.
        /// </summary>
        public bool Remove(T item, ComponentRemoveMode mode = ComponentRemoveMode.None) {
            if (!all.Remove(item)) {
                return false;
            }
            Detach(item);
            Release(item, mode);
            return true;
        }

        public void RemoveAll(ComponentRemoveMode mode = ComponentRemoveMode.None) {
            // The snapshot keeps each item after the list is cleared, so it can still be detached
            // and released.
            var items = all.ToArray();
            all.Clear();
            foreach (var item in items) {
                Detach(item);
                Release(item, mode);
            }
        }

        /// <summary>
        /// Updates the active updateable items by UpdateOrder.
        /// </summary>
        public void Update(GameTime time) {
            foreach (var u in Updateable) {
                if (u.Active) {
                    u.Update(time);
                }
            }
        }

        /// <summary>
        /// Draws the visible drawable items by DrawOrder; hidden components are skipped.
        /// </summary>
        public void Draw(GameTime time, Graphics.SpriteBatchManager manager) {
            foreach (var d in Drawable) {
                var component = d as DrawableGameComponent;
                // A DrawableGameComponent must be both Visible and not Hidden, while any other
                // IDrawable needs only Visible.
                if (d.Visible && (component == null || !component.Hidden)) {
                    d.Draw(time, manager);
                }
            }
        }

        /// <summary>
        /// Unsubscribes so a removed item no longer marks this collection dirty, and flags the
        /// caches so the item drops out on the next read.
        /// </summary>
        void Detach(T item) {
            var u = item as IUpdateable;
            if (u != null) {
                u.UpdateOrderChanged -= OnUpdateableChanged;
                updateableChanged = true;
            }
            var d = item as IDrawable;
            if (d != null) {
                d.DrawOrderChanged -= OnDrawableChanged;
                drawableChanged = true;
            }
        }

        /// <summary>
        /// Any mode other than None deinitializes an initialized GameComponent, and only Dispose
        /// goes on to dispose an IDisposable item.
        /// </summary>
        static void Release(T item, ComponentRemoveMode mode) {
            if (mode == ComponentRemoveMode.None) {
                return;
            }
            var component = item as GameComponent;
            if (component != null && component.IsInitialized) {
                component.Deinitialize();
            }
            if (mode == ComponentRemoveMode.Dispose) {
                var disposable = item as System.IDisposable;
                if (disposable != null) {
                    disposable.Dispose();
                }
            }
        }

        void OnUpdateableChanged(IUpdateable item) {
            updateableChanged = true;
        }

        void OnDrawableChanged(IDrawable item) {
            drawableChanged = true;
        }

        /// <summary>
        /// Sorts a copy of the list, so the list passed in is left unchanged, and an empty list
        /// gives an empty array.
        /// </summary>
        static U[] Sort<U>(List<U> list, IComparer<U> comparer) {
            var array = list.ToArray();
            if (GameComponentCollectionOptions.StableSort) {
                // Insertion sort keeps items of equal order in the order they were added.
                for (int i = 1; i < array.Length; i++) {
                    var key = array[i];
                    int j = i - 1;
                    // Only a strictly greater order moves an item back, which is why ties keep
                    // their place. For A(2), B(1), C(1) added in that order, B moves before A to
                    // give B, A, C, then C moves past A and stops at B, which gives B, C, A.
                    while (j >= 0 && comparer.Compare(array[j], key) > 0) {
                        array[j + 1] = array[j];
                        j--;
                    }
                    array[j + 1] = key;
                }
            } else {
                // Array.Sort does not keep items of equal order in any fixed order.
                System.Array.Sort(array, comparer);
            }
            return array;
        }
    }
}
