/*
 * On the object's graphics load, reads a particle resource by name and builds a particle system
 * driven by the object's frame pulse, so particles advance only while this object is updated. Each
 * draw renders the system at the object's world origin, tinted by its world colour. Reset restarts
 * emission of a system that has already been built.
 */
using System;
using Evtero.Content;
using Evtero.Graphics;
using Evtero.Particles;

namespace Evtero.Scene
{
    /// <summary>
    /// A particle effect (a particle file, with its texture beside it) emitting at the object's
    /// position; the particles move on the object's frame pulse.
    /// </summary>
    public class ParticleSceneObject : SceneObject
    {
        /// <summary>
        /// A single generator shared by all instances and handed to every built system.
        /// </summary>
        private static readonly Random _random = new Random();

        private readonly ParticleRenderer _renderer = new ParticleRenderer();
        private SpriteFrameSheet _frameSheet;

        public ParticleSceneObject(Game game, IContentManager contentManager, string particleName)
            : base(game, contentManager)
        {
            ParticleName = particleName;
        }

        public string ParticleName { get; private set; }

        public AbstractParticleSystem ParticleSystem { get; private set; }

        protected override void LoadComponentGfxContent()
        {
            base.LoadComponentGfxContent();
            // Building happens once: later loads skip it, and with no name or content manager
            // nothing is built.
            if (ParticleSystem != null || string.IsNullOrEmpty(ParticleName) || ContentManager == null)
            {
                return;
            }
            var resource = ContentManager.Load<ParticleResource>(ParticleName);
            if (resource == null)
            {
                return;
            }
            ParticleSystem = ParticleBuilder.BuildParticle(resource, FramePulse, _random);
            if (!string.IsNullOrEmpty(resource.Texture))
            {
                // The texture name is taken relative to the particle's folder; "fx/smoke" with
                // texture "puff" loads "fx/puff".
                int slash = ParticleName.LastIndexOf('/');
                var folder = slash >= 0 ? ParticleName.Substring(0, slash + 1) : string.Empty;
                _frameSheet = ContentManager.Load<SpriteFrameSheet>(folder + resource.Texture);
            }
            ParticleSystem.Begin();
        }

        /// <summary>
        /// Starts the emission over.
        /// </summary>
        public void Reset()
        {
            if (ParticleSystem != null)
            {
                ParticleSystem.Begin();
            }
        }

        protected override bool DrawSelf(GameTime time, SpriteBatchManager manager)
        {
            // Until the system has been built, nothing is drawn and false is returned.
            if (ParticleSystem == null)
            {
                return false;
            }
            var color = Model.WorldColor;
            // The byte colour channels are scaled to 0–1 for the renderer; for example, alpha 128
            // becomes about 0.5.
            return _renderer.Render(Model.TransformLocalToWorld(Vector2D.Zero),
                new ColorF(color.R / 255f, color.G / 255f, color.B / 255f, color.A / 255f), ParticleSystem, _frameSheet, manager);
        }
    }
}
