/*
 * Draws one shared scene object repeatedly, once at the place of each object in Positions, instead
 * of keeping separate copies. For each entry the shared object is moved, updated and drawn, and
 * the method reports whether any of those draws interrupted the sprite batch.
 */
using System.Collections.Generic;

using Evtero;
using Evtero.Graphics;
using Evtero.Scene;

namespace Plugin.Common.Slot.Slot.Slot94
{
    public class ReferenceSceneObject : SceneObject
    {
        private readonly SceneObject _drawObject;

        public readonly List<SceneObject> Positions;

        public ReferenceSceneObject(Game game, SceneObject drawObject) : base(game)
        {
            _drawObject = drawObject;
            Positions = new List<SceneObject>();
            BlendState = game.RenderSupport.BlendStatesManager.NonPremultAlphaBlend;
        }

        protected override bool DrawSelf(GameTime time, SpriteBatchManager manager)
        {
            bool result = false;
            var count = Positions.Count;
            for (var i = 0; i < count; i++)
            {
                SceneObject o = _drawObject;
                if (o != null)
                {
                    // The position is relative to this object's parent: a target at world
                    // (300,200) under a parent at (100,50) gives (200,150).
                    o.Model.Position = Positions[i].Model.WorldPosition - SceneParent.Model.WorldPosition;
                    o.Update(time, model, imageModel, null);
                    o.Draw(time, manager);
                    result |= o.IsInterruptBatch;
                }
            }
            return result;
        }
    }
}
