/*
 * Builds a tree of drawable components. Initialize, Deinitialize, Update and Draw pass from this
 * node into its collection, and the search methods walk the same collection recursively. FindById
 * and Collect go depth first in collection order, while BFSearch goes level by level. Children are
 * disposed along with this node.
 */
using System.Collections.Generic;
using Evtero.Graphics;

namespace Evtero
{
    /// <summary>
    /// A drawable component that holds child components, updates and draws them in their orders,
    /// and finds them by id or type down its tree.
    /// </summary>
    public class ComplexGameComponent : DrawableGameComponent
    {
        /// <summary>
        /// Owned children. Dispose removes them with ComponentRemoveMode.Dispose, so anything still
        /// held here is disposed together with this component.
        /// </summary>
        protected readonly GameComponentCollection<DrawableGameComponent> components = new GameComponentCollection<DrawableGameComponent>();

        public ComplexGameComponent(Game game) : base(game)
        {
        }

        public GameComponentCollection<DrawableGameComponent> Components
        {
            get { return components; }
        }

        public override void Initialize()
        {
            // This node initializes before its children. The IsInitialized check skips children
            // that were already initialized, so none is initialized twice.
            base.Initialize();
            var all = components.All;
            for (int i = 0; i < all.Count; i++)
            {
                if (!all[i].IsInitialized)
                {
                    all[i].Initialize();
                }
            }
        }

        public override void Deinitialize()
        {
            var all = components.All;
            for (int i = 0; i < all.Count; i++)
            {
                if (all[i].IsInitialized)
                {
                    all[i].Deinitialize();
                }
            }
            // Children deinitialize first and this node last, the reverse of Initialize.
            base.Deinitialize();
        }

        public override void Update(GameTime time)
        {
            components.Update(time);
        }

        public override void Draw(GameTime time, SpriteBatchManager manager)
        {
            // A hidden node draws none of its subtree.
            if (!Hidden)
            {
                components.Draw(time, manager);
            }
        }

        /// <summary>
        /// Depth first, children before their own children; null when nothing matches.
        /// </summary>
        public T FindById<T>(FastString id) where T : class
        {
            var all = components.All;
            for (int i = 0; i < all.Count; i++)
            {
                var child = all[i];
                var found = child as T;
                // A match needs both the type and the id. A child that fails either test is still
                // searched below.
                if (found != null && child.Id == id)
                {
                    return found;
                }
                var complex = child as ComplexGameComponent;
                if (complex != null)
                {
                    found = complex.FindById<T>(id);
                    if (found != null)
                    {
                        return found;
                    }
                }
            }
            return null;
        }

        /// <summary>
        /// Breadth first: the nearest match by depth wins.
        /// </summary>
        public T BFSearch<T>(FastString id) where T : class
        {
            var queue = new Queue<ComplexGameComponent>();
            // This node itself is never tested, only its descendants. With children B (holding X
            // of id k) and C of id k, BFSearch returns C, while FindById returns X.
            queue.Enqueue(this);
            while (queue.Count > 0)
            {
                var all = queue.Dequeue().components.All;
                for (int i = 0; i < all.Count; i++)
                {
                    var child = all[i];
                    var found = child as T;
                    if (found != null && child.Id == id)
                    {
                        return found;
                    }
                    var complex = child as ComplexGameComponent;
                    if (complex != null)
                    {
                        queue.Enqueue(complex);
                    }
                }
            }
            return null;
        }

        public List<T> FindAllById<T>(FastString id) where T : class
        {
            var result = new List<T>();
            Collect(result, id, true);
            return result;
        }

        public List<T> FindByType<T>() where T : class
        {
            var result = new List<T>();
            // With matchId false the id argument is never compared, so its value does not matter.
            Collect(result, default(FastString), false);
            return result;
        }

        /// <summary>
        /// Adds the matches to result, in tree order.
        /// </summary>
        public void FindByType<T>(List<T> result) where T : class
        {
            Collect(result, default(FastString), false);
        }

        void Collect<T>(List<T> result, FastString id, bool matchId) where T : class
        {
            var all = components.All;
            for (int i = 0; i < all.Count; i++)
            {
                var child = all[i];
                var found = child as T;
                if (found != null && (!matchId || child.Id == id))
                {
                    // A match is added before its own descendants, so the list is in pre-order.
                    result.Add(found);
                }
                var complex = child as ComplexGameComponent;
                if (complex != null)
                {
                    complex.Collect(result, id, matchId);
                }
            }
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                // Children are removed and disposed only when disposing is true. Base disposal
                // runs after, in either case.
                components.RemoveAll(ComponentRemoveMode.Dispose);
            }
            base.Dispose(disposing);
        }
    }
}
