/*
 * PassesCollection runs the passes one after another with the same GameTime. AbstractPass raises
 * its events only when its order or active flag actually changes, and the collection listens to
 * them to mark its cached, sorted array of active passes stale. AbstractPass<T> adds a list of
 * items that DoPass works through.
 */
using System;
using System.Collections.Generic;

namespace Evtero
{
    // Each pass does one part of a frame. GameUpdatePass updates the game, GameRenderPass renders it,
    // PulserPass transfers the elapsed frame time to all registered manual pulsers.

    // ------ //

    public enum PassMode
    {
        OnlyOnce,
        EveryFrame,
    }

    // ------ //

    public abstract class AbstractPass
    {
        public event Action OrderChanged;
        public event Action ActiveChanged;

        public AbstractPass()
        {
            // The flag starts false, so this sets it true; no handler can be attached yet, so
            // ActiveChanged reaches nobody.
            Active = true;
        }

        public int PassOrder
        {
            get
            {
                return order;
            }
            set
            {
                if (order != value)
                {
                    order = value;
                    if (OrderChanged != null)
                    {
                        OrderChanged();
                    }
                }
            }
        }

        public bool Active 
        {
            get 
            {
                return active;
            }
            set
            {
                if (active != value)
                {
                    active = value;
                    if (ActiveChanged != null)
                    {
                        ActiveChanged();
                    }
                }
            }
        }

        public abstract void Do(GameTime time);

        bool active;
        int order;
        /// <summary>
        /// Left unset, Mode is OnlyOnce, the enum's first value, so AbstractPass&lt;T&gt; drops its
        /// items after one run unless it is set to EveryFrame.
        /// </summary>
        public PassMode Mode;
    }

    // ------ //

    public abstract class AbstractPass<T> : AbstractPass where T : class
    {
        protected List<T> items;

        public AbstractPass(int capacity) : base()
        {
            items = new List<T>(capacity);
        }

        public void Add(T item)
        {
            // Null items are ignored; an item added twice is kept twice and handled once per
            // entry.
            if (item != null)
            {
                items.Add(item);
            }
        }

        public void Remove(T item)
        {
            if (item != null)
            {
                // Only the first matching entry is removed.
                items.Remove(item);
            }
        }

        public override void Do(GameTime time)
        {
            DoPass(time);
            // Clearing after DoPass means an item added to an OnlyOnce pass is handled by the next
            // run only.
            if (this.Mode == PassMode.OnlyOnce && items.Count > 0)
            {
                items.Clear();
            }
        }

        protected IReadOnlyList<T> Items { get { return items; } } 

        protected abstract void DoPass(GameTime time);
    }

    // ------ //

    public class GameUpdatePass : AbstractPass
    {
        Game game;

        public GameUpdatePass(Game game) : base()
        {
            this.game = game;
        }

        /// <summary>
        /// Overrides Do directly, so Mode has no effect on this pass.
        /// </summary>
        public override void Do(GameTime time)
        {
            game.Update(time);
        }
    }

    // ------ //

    public class GameRenderPass : AbstractPass
    {
        Game game;

        public GameRenderPass(Game game) : base()
        {
            this.game = game;
        }

        public override void Do(GameTime time)
        {
            game.Render(time);
        }
    }

    // ------ //

    public class PulserPass : AbstractPass<IManualFramePulse>
    {
        /// <summary>
        /// The caller sets this before each run; ManualFramePulse drops repeats of the same id, so
        /// it must change every frame for those pulsers to fire.
        /// </summary>
        public uint FrameUID;

        public PulserPass(int capacity) : base(capacity)
        {
        }

        protected override void DoPass(GameTime time)
        {
            for (int i = 0; i < items.Count; i++)
            {
                // The elapsed time goes out in milliseconds.
                items[i].Pulsate(FrameUID, (float)time.ElapsedTime.TotalMilliseconds);
            }
        }
    }

    // ------ //

    public class PassesCollection
    {
        public PassesCollection() : base()
        {
            passes = new List<AbstractPass>();
            passesCollectionChanged = true;
        }

        public void Add(AbstractPass pass)
        {
            if (pass != null)
            {
                pass.ActiveChanged += OnPassChanged;
                pass.OrderChanged += OnPassChanged;
                passes.Add(pass);
                passesCollectionChanged = true;
            }
        }

        public void Remove(AbstractPass pass)
        {
            if (pass != null)
            {
                pass.ActiveChanged -= OnPassChanged;
                pass.OrderChanged -= OnPassChanged;
                passes.Remove(pass);
                passesCollectionChanged = true;
            }
        }

        public AbstractPass[] Passes 
        { 
            get 
            { 
                // The array is rebuilt only after an add, a remove, or a pass's order or active
                // change, so most frames reuse it; inactive passes stay registered and return when
                // reactivated.
                if (passesCollectionChanged) 
                {
                    var sortedList = new List<AbstractPass>(passes.Count);
                    for (int i = 0; i < passes.Count; i++)
                    {
                        var pass = passes[i];
                        if (pass.Active)
                        {
                            sortedList.Add(pass);
                        }
                    }
                    if (sortedList.Count > 1)
                    {
                        // List.Sort is not stable, so passes the comparer treats as equal may run
                        // in either order.
                        sortedList.Sort(comparer);
                    }
                    sortedPasses = sortedList.ToArray();
                    passesCollectionChanged = false; 
                }
                return sortedPasses; 
            }
        }

        public void Do(GameTime time)
        {
            // Passes is read once, so changes a pass makes during the loop apply from the next
            // call.
            foreach (var pass in Passes)
            {
                pass.Do(time);
            }
        }

        protected void OnPassChanged()
        {
            passesCollectionChanged = true;
        }

        AbstractPass[] sortedPasses;
        List<AbstractPass> passes;
        bool passesCollectionChanged;
        static readonly PassesComparer comparer = new PassesComparer();
    }
}
