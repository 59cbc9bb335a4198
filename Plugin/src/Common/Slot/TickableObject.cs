/*
 * Updates a set of scene objects on every frame pulse of the game, outside the normal scene
 * update, using each object's parent model and image model. It starts inactive, so nothing is
 * updated until Active is set to true.
 */
using System;
using Evtero;
using Evtero.Scene;

namespace Plugin.Common.Slot {
    public class TickableObject : GameComponent {
        protected GameComponentCollection<SceneObject> _components;

        public TickableObject(Game game) : base(game) {
            _components = new GameComponentCollection<SceneObject>();
            Game.FramePulsate += OnPulsate;
            Active = false;
        }

        public void AddChild(SceneObject child) {
            _components.Add(child);
        }

        public void RemoveChild(SceneObject child)
        {
          _components.Remove(child);
        }

        public void RemoveChildren()
        {
          _components.RemoveAll();
        }

        private void OnPulsate(float dt) {
            // The pulse value is taken as milliseconds for the GameTime.
            Update(new GameTime(Game.TotalTime, TimeSpan.FromMilliseconds(dt)));
        }

        public override void Update(GameTime time) {
            if (Active) {
                foreach (var wrap in _components.All) {
                    var parent = wrap.Parent as SceneObject;
                    // Objects not attached under a SceneObject parent are skipped.
                    if (parent == null) {
                        continue;
                    }

                    wrap.Update(time, parent.Model, parent.ImageModel);
                }
            }
        }

        protected override void Dispose(bool disposing) {
            if (disposing) {
                // Unsubscribing stops the game's pulse from calling into a disposed object.
                Game.FramePulsate -= OnPulsate;
                _components.RemoveAll();
                
            }

            base.Dispose(disposing);
        }
    }
}
