/*
 * Tests how ComponentManager.SendEvent walks its scene stack from the top down. Each Listener logs
 * its name when it gets an event and accepts the event when its Accepts flag is set. The tests
 * show that delivery stops at an accepting, opaque or modal scene, that Mode sets the stack
 * position regardless of insertion order, and that a hidden manager delivers nothing.
 */
using System.Collections.Generic;
using Evtero;
using Evtero.Events;
using Xunit;

namespace EngineTests.Foundation
{
    /// <summary>
    /// How ComponentManager.SendEvent hands an event down its stack of scenes.
    /// </summary>
    public class ComponentManagerTests
    {
        private readonly List<string> _log = new List<string>();
        /// <summary>
        /// A fresh manager per test, so the stack starts empty.
        /// </summary>
        private readonly ComponentManager _manager = new ComponentManager(null);

        private class Listener : DrawableGameComponent, IEventListener
        {
            private readonly string _name;
            private readonly List<string> _log;

            public bool Accepts;

            public Listener(string name, List<string> log) : base(null)
            {
                _name = name;
                _log = log;
            }

            public void SendEvent(Event e)
            {
                _log.Add(_name);
                if (Accepts)
                {
                    e.Accept();
                }
            }
        }

        /// <summary>
        /// The defaults make a scene normal and transparent, so only the scene a test configures
        /// can stop delivery.
        /// </summary>
        private Listener Add(string name, Mode mode = Mode.Normal, bool transparent = true)
        {
            var listener = new Listener(name, _log);
            _manager.Add(listener, new ComponentOption { Mode = mode, Transparent = transparent });
            return listener;
        }

        [Fact]
        public void EventGoesFromTheTopDownUntilASceneAcceptsIt()
        {
            Add("bottom");
            // middle accepts, so bottom never sees the event.
            Add("middle").Accepts = true;
            // Not a listener: skipped without stopping delivery.
            _manager.Add(new DrawableGameComponent(null));
            Add("top");

            _manager.SendEvent(new Event());

            Assert.Equal(new[] { "top", "middle" }, _log);
        }

        [Fact]
        public void ModesPlaceScenesInTheStackWhateverTheOrderTheyCameIn()
        {
            // The resulting stack from the top is absolute, modal, always top, normal 2, normal 1,
            // always bottom.
            Add("modal", Mode.Modal);
            Add("always top", Mode.AlwaysTop);
            Add("always bottom", Mode.AlwaysBottom);
            Add("normal 1");
            Add("normal 2");
            Add("absolute", Mode.AlwaysTopAbsolute);

            // The modal scene stops delivery once it has the event, so only the absolute top
            // scene comes before it.
            _manager.SendEvent(new Event());
            Assert.Equal(new[] { "absolute", "modal" }, _log);

            _log.Clear();
            // Counting from the bottom, index Count - 2 is the modal scene. With it gone, all
            // six-minus-one transparent listeners get the event in stack order.
            _manager.Remove(_manager[_manager.Count - 2], ComponentRemoveMode.None);
            _manager.SendEvent(new Event());
            Assert.Equal(new[] { "absolute", "always top", "normal 2", "normal 1", "always bottom" }, _log);
        }

        [Fact]
        public void AnOpaqueSceneGetsTheEventAndStopsIt()
        {
            Add("bottom");
            // transparent false makes the scene opaque: it still receives the event, but nothing
            // below it does.
            Add("opaque", Mode.Normal, false);
            Add("top");

            _manager.SendEvent(new Event());

            Assert.Equal(new[] { "top", "opaque" }, _log);
        }

        [Fact]
        public void RaisedSceneIsServedFirstAndHiddenManagerServesNone()
        {
            var first = Add("first");
            Add("second");
            // first was added earlier, yet raising it puts it above second.
            _manager.RaiseToTop(first);

            _manager.SendEvent(new Event());
            Assert.Equal(new[] { "first", "second" }, _log);

            _log.Clear();
            // A hidden manager delivers to no scene at all.
            _manager.Hidden = true;
            _manager.SendEvent(new Event());
            Assert.Empty(_log);
        }
    }
}
