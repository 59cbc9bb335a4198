/*
 * Tests how an Engine orders and runs its systems and how entity filters track component changes.
 * LoggingSystem records its name on each Update, so _log shows the run order. Systems run by
 * UpdateOrder, with ties in registration order. Changes to order, Active and registration take
 * effect on the next Update. A filter's array lists only registered entities that hold every
 * filtered component.
 */
using System.Collections.Generic;
using Evtero;
using Evtero.Entities;
using Xunit;

namespace EngineTests.Foundation
{
    /// <summary>
    /// The order an Engine updates its systems in, and the entities a system's filter sees.
    /// </summary>
    public class EntitiesTests
    {
        private readonly Engine _engine = new Engine();
        private readonly List<string> _log = new List<string>();

        private class LoggingSystem : AbstractSystem
        {
            private readonly string _name;
            private readonly List<string> _log;

            public LoggingSystem(Engine engine, string name, List<string> log) : base(engine)
            {
                _name = name;
                _log = log;
            }

            public override void Update(GameTime time)
            {
                _log.Add(_name);
            }
        }

        private LoggingSystem Register(string name, int order)
        {
            // UpdateOrder is set before Register, so the system is placed by it from the start.
            var system = new LoggingSystem(_engine, name, _log) { UpdateOrder = order };
            system.Register();
            return system;
        }

        [Fact]
        public void SystemsRunByUpdateOrderAndEqualOrdersAsRegistered()
        {
            Register("b", 1);
            Register("c", 1);
            Register("a", 0);
            Register("d", 2);

            // The logging systems ignore the time, so GameTime.Zero is enough.
            _engine.Update(GameTime.Zero);

            Assert.Equal(new[] { "a", "b", "c", "d" }, _log);
        }

        [Fact]
        public void ChangedOrderInactiveAndUnregisteredSystemsTakeEffectOnTheNextUpdate()
        {
            var a = Register("a", 0);
            var b = Register("b", 1);
            var c = Register("c", 2);
            _engine.Update(GameTime.Zero);

            // a moves last but is the only system left: b is inactive and c unregistered.
            a.UpdateOrder = 3;
            b.Active = false;
            c.Unregister();
            _log.Clear();
            _engine.Update(GameTime.Zero);

            Assert.Equal(new[] { "a" }, _log);
        }

        [Fact]
        public void FilterFollowsTheComponentsOfRegisteredEntities()
        {
            // GetComponentIndex maps a component name to the index used by filters and by Get.
            var reel = _engine.GetComponentIndex("ReelIndex");
            var velocity = _engine.GetComponentIndex("Velocity");
            // moving stays attached to the engine; each read of Array reflects the current
            // entities.
            var moving = _engine.GetEntities(_engine.GetFilterByIndex(reel, velocity));

            var entity = new Entity(_engine);
            entity.AddComponent("ReelIndex", 2);
            entity.AddComponent("Velocity", new Vector2D(0, 5));
            // Components added before the entity is registered do not put it in the filter.
            Assert.Empty(moving.Array);

            entity.Register();
            var seen = moving.Array;
            Assert.Equal(new[] { entity }, seen);
            Assert.Equal(5, entity.Get<Vector2D>(velocity).Y);

            // Removing a filtered component from a registered entity drops it from the next array
            // at once.
            entity.RemoveComponent("Velocity");
            Assert.Empty(moving.Array);
            // An array already handed out is not changed under its reader.
            Assert.Single(seen);

            // The components match again, but unregistering removes the entity from the filter
            // anyway.
            entity.AddComponent("Velocity", Vector2D.Zero);
            entity.Unregister();
            Assert.Empty(moving.Array);
        }
    }
}
