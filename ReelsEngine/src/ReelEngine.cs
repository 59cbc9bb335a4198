/*
 * Drives a set of reels built on an entity engine. The constructor builds the internal config, the
 * systems and one entity per reel line, then gives every reel entity a zero velocity. Outside
 * calls become commands on the command system, with speeds and times converted from per second and
 * milliseconds to per frame; Stop first hands the win tapes to the icon enumerator that the
 * braking and placement systems share. Each Update runs the systems in UpdateOrder, but only while
 * Active is true. System callbacks are forwarded as events, and two sets of reel indices turn them
 * into the all-reels events.
 */
using System;
using System.Collections.Generic;
using Evtero;
using Evtero.Actions;
using Evtero.Entities;
using ReelsEngine.BaseGame;
using ReelsEngine.Components;
using ReelsEngine.ReelsSceneObjects;
using ReelsEngine.Systems;
using Index = Evtero.Entities.Index;

namespace ReelsEngine
{
    /// <summary>
    /// The reels: one entity per reel line, moved by the engine's systems. Start spins a reel up,
    /// Stop brakes it so that it ends on the given icons (the win tapes, top line first); the
    /// events report reels accelerated and stopped.
    /// </summary>
    public class ReelEngine : IDisposable
    {
        #region Events

        public event Action<int> ReelAccelerated;
        public event Action SlotsAccelerated;
        public event Action<int> ReelStoped;
        public event Action SlotsStoped;
        public event Action<int> ReelDirectionChange;
        public event Action<Entity> EntityAccelerated;
        public event Action<Entity> AnimationStarted;
        public event Action<Entity> AnimationStopped;
        public event Action<bool> ActiveChanged;

        #endregion

        #region Fields

        /// <summary>
        /// The empty name matches Constants.DEFAULT_ANIMATION_ID and selects an icon's own
        /// animation in the overloads that take no name.
        /// </summary>
        public static readonly FastString DefaultAnimation = "";

        protected readonly Game game;
        protected readonly Engine engine;
        protected readonly IReelsConfig config;
        protected readonly IIconEnumerator iconEnumerator;
        protected IEntityCache entityCache;

        protected CommandSystem commandSystem;
        protected AcceleratingSystem accelerationSystem;
        protected BrakingSystem brakingSystem;
        protected BrakingCalculationSystem brakingCalculationSystem;
        protected AfterBrakingSystem afterBrakingSystem;
        protected MovementSystem movementSystemSystem;
        protected SymbolPlacementSystem placmentSystem;
        protected AnimationSystem animationSystem;
        protected UpdateRenderSystem renderSystem;

        /// <summary>
        /// Reels that have started but not yet been reported accelerated or stopped;
        /// SlotsAccelerated fires when the last one leaves through OnReelAccelerated.
        /// </summary>
        private readonly HashSet<int> _acceleratingReels = new HashSet<int>();
        /// <summary>
        /// Reels that have started and not yet stopped; SlotsStoped fires when the last one is
        /// removed.
        /// </summary>
        private readonly HashSet<int> _spinningReels = new HashSet<int>();
        private bool _active = true;

        #endregion

        public ReelEngine(Game game, IReelsIconsObject iconRenderObject, IReelsIconsObject animIconRenderObject, IIconModel iconModel, IReelsConfig config, IIconEnumerator iconEnumerator)
        {
            this.game = game;
            this.config = config;
            this.iconEnumerator = iconEnumerator;
            IconRenderObject = iconRenderObject;
            AnimationIconRenderObject = animIconRenderObject;
            IconModel = iconModel;

            // Order matters here: the systems take InternalConfig and the entity cache, and
            // CreateEntities reads InternalConfig and fills the cache, so the config and cache
            // come first and the entities last.
            CreateInternalConfig(config);
            engine = new Engine();
            entityCache = new DefaultEntityCache(InternalConfig.ReelCount);
            CreateSystems();
            CreateEntities();

            // Every reel entity carries a velocity, zero at rest, for the systems that read it.
            var velocityIndex = engine.GetComponentIndex(ComponentNames.Velocity);
            var reelIndex = engine.GetComponentIndex(ComponentNames.ReelIndex);
            // The filter on the reel index component leaves out the animation entity, which has
            // none.
            foreach (var entity in engine.GetEntities(engine.GetFilterByIndex(reelIndex)).Array)
            {
                // A velocity that a subclass's CreateEntities already added is kept; only a
                // missing one is set to zero.
                if (entity.Get(velocityIndex) == null)
                {
                    entity.AddComponent(ComponentNames.Velocity, Vector2D.Zero);
                }
            }
        }

        #region Properties

        public Engine EntitiesEngine
        {
            get { return engine; }
        }

        public InternalReelsConfig InternalConfig { get; protected set; }

        public IReelsConfig ReelConfig
        {
            get { return config; }
        }

        public IIconModel IconModel { get; private set; }

        public IIconEnumerator IconEnumerator
        {
            get { return iconEnumerator; }
        }

        public IReelsIconsObject IconRenderObject { get; private set; }

        public IReelsIconsObject AnimationIconRenderObject { get; private set; }

        public IEntityCache EntityCache
        {
            get { return entityCache; }
        }

        /// <summary>
        /// An inactive engine does not update.
        /// </summary>
        public bool Active
        {
            get { return _active; }
            set
            {
                // Assigning the current value again raises nothing; ActiveChanged fires only on a
                // real change.
                if (_active != value)
                {
                    _active = value;
                    if (ActiveChanged != null)
                    {
                        ActiveChanged(value);
                    }
                }
            }
        }

        #endregion

        #region Creation

        protected virtual void CreateInternalConfig(IReelsConfig config)
        {
            // Virtual so a subclass can supply its own config. It runs inside the base
            // constructor, before the subclass constructor body has set any fields.
            InternalConfig = new InternalReelsConfig(config);
        }

        protected virtual UpdateRenderSystem CreateRenderSystem()
        {
            return new UpdateRenderSystem(engine, InternalConfig, IconModel, IconRenderObject, AnimationIconRenderObject);
        }

        /// <summary>
        /// Commands run first, then acceleration, braking, movement, wrapping, animation and
        /// drawing.
        /// </summary>
        protected virtual void CreateSystems()
        {
            // Within one frame braking (400) runs before its calculation (450), and placement
            // (650) after movement (600); the numbers must stay in this order to keep that
            // sequence.
            accelerationSystem = new AcceleratingSystem(engine, InternalConfig) { UpdateOrder = 200 };
            accelerationSystem.ReelAccelerated += OnReelAccelerated;
            accelerationSystem.EntityAccelerated += OnEntityAccelerated;

            brakingSystem = new BrakingSystem(engine) { UpdateOrder = 400 };
            brakingSystem.DirectionChange += OnReelDirectionChange;

            brakingCalculationSystem = new BrakingCalculationSystem(engine, InternalConfig, iconEnumerator) { UpdateOrder = 450 };

            afterBrakingSystem = new AfterBrakingSystem(engine, InternalConfig, iconEnumerator, entityCache) { UpdateOrder = 500 };
            afterBrakingSystem.ReelStoped += OnReelStoped;

            movementSystemSystem = new MovementSystem(engine, InternalConfig) { UpdateOrder = 600 };
            placmentSystem = new SymbolPlacementSystem(engine, InternalConfig, iconEnumerator) { UpdateOrder = 650 };

            animationSystem = new AnimationSystem(engine, IconModel) { UpdateOrder = 700 };
            animationSystem.OnAnimationStarted += OnAnimationStarted;
            animationSystem.OnAnimationStopped += OnAnimationStopped;

            renderSystem = CreateRenderSystem();
            renderSystem.UpdateOrder = 800;

            // Created last because it takes the animation, braking, acceleration and render
            // systems; its UpdateOrder of 100 still puts it first in each frame.
            commandSystem = new CommandSystem(engine, animationSystem, brakingSystem, accelerationSystem, renderSystem) { UpdateOrder = 100 };

            commandSystem.Register();
            accelerationSystem.Register();
            brakingSystem.Register();
            brakingCalculationSystem.Register();
            afterBrakingSystem.Register();
            movementSystemSystem.Register();
            placmentSystem.Register();
            animationSystem.Register();
            renderSystem.Register();
        }

        /// <summary>
        /// One entity per reel line, lines stacked from the top (line 0, above the hidden lines of
        /// the offset) down; the configured lines show the initial icons, the extra ones the next
        /// icons. A last entity holds the playing icon animations.
        /// </summary>
        protected virtual void CreateEntities()
        {
            for (int reel = 0; reel < InternalConfig.ReelCount; reel++)
            {
                // Counted down from the line count by the hidden lines of the offset plus one.
                // With 6 lines, Offset.Y -100 and SymbolSize.Y 100 it is 6 - (1 + 1) = 4, so the
                // bottom line sits at y 400. The cast truncates, so an offset of -150 also gives
                // 4.
                int slot = InternalConfig.LineCount - (int)(Math.Abs(InternalConfig.Offset.Y) / InternalConfig.SymbolSize.Y + 1);
                for (int line = InternalConfig.LineCount - 1; line >= 0; line--)
                {
                    var entity = new Entity(engine);
                    // X is rounded up to a whole pixel: reel 2 with SymbolSize.X 120.4 and
                    // Offset.X 10 gives ceil(250.8) = 251.
                    entity.AddComponent(ComponentNames.Position, new Vector2D(
                        (float)Math.Ceiling(reel * InternalConfig.SymbolSize.X + InternalConfig.Offset.X),
                        slot * InternalConfig.SymbolSize.Y));

                    var enumerationIndex = (uint)(InternalConfig.LineCount - line - 1);
                    // This compares with config.LineCount, not InternalConfig.LineCount. With 3
                    // configured lines and 5 internal ones, indices 0 to 2 call GetInitial and
                    // indices 3 and 4 call GetNext.
                    var drawIndex = enumerationIndex < config.LineCount
                        ? iconEnumerator.GetInitial(reel, enumerationIndex)
                        : iconEnumerator.GetNext(reel, enumerationIndex);

                    entity.AddComponent(ComponentNames.DrawableIndex, drawIndex);
                    entity.AddComponent(ComponentNames.ReelIndex, reel);
                    entity.AddComponent(ComponentNames.LineIndex, line);
                    entity.AddComponent(ComponentNames.EnumerationIndex, enumerationIndex);
                    entity.AddComponent(ComponentNames.Visible, true);
                    entity.Register();

                    entityCache[reel, line] = entity;
                    // Each line further up sits one symbol height higher.
                    slot--;
                }
            }

            var processEntity = new Entity(engine);
            processEntity.AddComponent(ComponentNames.ProcessAnimation, new SetArray<AbstractIntervalAction>());
            processEntity.Register();
        }

        #endregion

        #region Spin

        /// <summary>
        /// Spins the reel up to the velocity (per second) within the time (milliseconds).
        /// </summary>
        public virtual void Start(int reelIndex, Vector2D velocity, float time)
        {
            // The reel is marked before the command is issued, so the all-reels events wait for
            // it.
            OnReelStarted(reelIndex);
            // Both values are converted to frames: at 60 FPS, 600 per second becomes 10 per frame
            // and 500 ms becomes 30 frames.
            commandSystem.StartReel(reelIndex, CalculateVelocityInFrames(velocity), CalculateFrames(time));
        }

        /// <summary>
        /// Counts the reel as spinning until OnReelStoped.
        /// </summary>
        protected void OnReelStarted(int reelIndex)
        {
            _acceleratingReels.Add(reelIndex);
            _spinningReels.Add(reelIndex);
        }

        /// <summary>
        /// Changes the speed of a spinning reel.
        /// </summary>
        public void ChangeVelocity(int reelIndex, Vector2D velocity, float time)
        {
            // Unlike Start, this does not add the reel to the tracking sets, so its acceleration
            // alone raises SlotsAccelerated only if the reel is still counted from a Start.
            commandSystem.AccelerateReel(reelIndex, CalculateVelocityInFrames(velocity), CalculateFrames(time));
        }

        /// <summary>
        /// Brakes the reel so that its lines end on the win tapes.
        /// </summary>
        public virtual void Stop(int reelIndex, IEnumerable<int> winTapes)
        {
            // The tapes go to the enumerator before the stop command, so systems holding the same
            // enumerator find them already set when they act on the stop.
            iconEnumerator.SetWinTapes(reelIndex, winTapes);
            commandSystem.StopReel(reelIndex);
        }

        protected Vector2D CalculateVelocityInFrames(Vector2D velocity)
        {
            // With FPS of 0 or less, the velocity passes through unchanged rather than being
            // divided.
            return InternalConfig.FPS > 0 ? velocity / InternalConfig.FPS : velocity;
        }

        private float CalculateFrames(float milliseconds)
        {
            // With FPS 0 this gives 0 frames.
            return milliseconds * InternalConfig.FPS / 1000;
        }

        public void Update(GameTime time)
        {
            if (_active)
            {
                engine.Update(time);
            }
        }

        #endregion

        #region Entities

        public Entity GetStopedEntity(int reelIndex, int lineIndex)
        {
            // Both this method and GetForceStopedEntity read the after-braking system's cache, so
            // they return the same entity.
            return afterBrakingSystem.EntityCache[reelIndex, lineIndex];
        }

        public Entity GetForceStopedEntity(int reelIndex, int lineIndex)
        {
            return afterBrakingSystem.EntityCache[reelIndex, lineIndex];
        }

        public int GetStopedIconIndex(int reelIndex, int lineIndex)
        {
            return GetStopedEntity(reelIndex, lineIndex).Get<int>(engine.GetComponentIndex(ComponentNames.DrawableIndex));
        }

        /// <summary>
        /// The middle of the stopped icon, in slot coordinates.
        /// </summary>
        public Vector2D GetIconMiddlePosition(IconIndex icon)
        {
            var position = GetStopedEntity(icon.Reel, icon.Line).Get<Vector2D>(engine.GetComponentIndex(ComponentNames.Position));
            // Adds the slot's position and half a symbol to the entity's position: slot (50, 20),
            // entity (240, 200) and symbol 120 by 100 give (350, 270).
            return InternalConfig.SlotPosition + position + InternalConfig.SymbolSize / 2;
        }

        public void SetVisible(Entity entity, bool visible)
        {
            commandSystem.SetVisible(entity, visible);
        }

        #endregion

        #region Animations

        public void StartAnimation(Entity entity)
        {
            // Uses the empty default name, which selects the icon's own animation.
            StartAnimation(entity, DefaultAnimation);
        }

        public void StartAnimation(Entity entity, FastString animation)
        {
            commandSystem.StartAnimation(entity, animation);
        }

        public void StopAnimation(Entity entity)
        {
            StopAnimation(entity, DefaultAnimation);
        }

        public void StopAnimation(Entity entity, FastString animation)
        {
            commandSystem.StopAnimation(entity, animation);
        }

        public void StopAllAnimations()
        {
            commandSystem.StopAllAnimations();
        }

        #endregion

        #region System events

        protected void OnReelAccelerated(int reel)
        {
            if (ReelAccelerated != null)
            {
                ReelAccelerated(reel);
            }
            // Remove returns true only for a reel still counted. With reels 0 to 4 started,
            // SlotsAccelerated fires once, when the fifth leaves the set, and not for later
            // repeats.
            if (_acceleratingReels.Remove(reel) && _acceleratingReels.Count == 0 && SlotsAccelerated != null)
            {
                SlotsAccelerated();
            }
        }

        protected void OnEntityAccelerated(Entity entity)
        {
            if (EntityAccelerated != null)
            {
                EntityAccelerated(entity);
            }
        }

        protected void OnReelStoped(int reel)
        {
            // A reel that stops before it was reported accelerated leaves the set here without
            // raising ReelAccelerated or SlotsAccelerated.
            _acceleratingReels.Remove(reel);
            if (ReelStoped != null)
            {
                ReelStoped(reel);
            }
            // SlotsStoped fires once, after ReelStoped for the last spinning reel.
            if (_spinningReels.Remove(reel) && _spinningReels.Count == 0 && SlotsStoped != null)
            {
                SlotsStoped();
            }
        }

        protected void OnReelDirectionChange(int reel)
        {
            if (ReelDirectionChange != null)
            {
                ReelDirectionChange(reel);
            }
        }

        protected void OnAnimationStarted(Entity entity)
        {
            if (AnimationStarted != null)
            {
                AnimationStarted(entity);
            }
        }

        protected void OnAnimationStopped(Entity entity)
        {
            if (AnimationStopped != null)
            {
                AnimationStopped(entity);
            }
        }

        #endregion

        /// <summary>
        /// Drops every subscriber of the nine events; the systems, the entities and this engine's
        /// handlers on the systems are left as they are.
        /// </summary>
        public void Dispose()
        {
            ReelAccelerated = null;
            SlotsAccelerated = null;
            ReelStoped = null;
            SlotsStoped = null;
            ReelDirectionChange = null;
            EntityAccelerated = null;
            AnimationStarted = null;
            AnimationStopped = null;
            ActiveChanged = null;
        }
    }
}
