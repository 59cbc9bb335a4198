/*
 * Builds the reel anticipator activators for a slot from a separately loaded anticipator scene.
 * Load stores the content manager, game, scene and tickable. ProcessEnvironment then loads the
 * scene, finds an anticipator and an optional background for each anticipation icon, and hands the
 * activators to the environment. Initialize gives each activator the reel engine afterwards, so
 * the calls must come in that order. A transfer object carries the name templates in and the
 * created activators back out.
 */
using System.Collections.Generic;
using System.Linq;
using BrivaRix.Common.Utils;
using Evtero;
using Evtero.Content;
using Evtero.Scene;
using Evtero.States;
using Plugin.Common.Minigame;
using ReelsEngine;

namespace Plugin.Common.Slot.ReferenceAnticipators
{
    internal class ReferenceAnticipatorsActivatorComponent : Slot.AnticipatorsActivatorComponent
    {
        #region Fields

        protected IReelAnimationActivator _anticipatorsActivator;

        protected IReelAnimationActivator _anticipatorsBgActivator;

        /// <summary>
        /// Optional. When set, it processes the found border and background objects before the
        /// activators are built.
        /// </summary>
        public IAnticipatorOptimizer Optimizer;
        #endregion

        #region Constants

        /// <summary>
        /// Content path of the scene that holds the anticipator objects.
        /// </summary>
        protected const string AnticipatorsPath = "slot/anticipators/scene.object";

        /// <summary>
        /// Prefix for an icon's anticipator object name. For example, icon 7 is looked up as
        /// "anticipator_7".
        /// </summary>
        protected const string AnticipatorTemplate = "anticipator_";

        protected const string AnticipatorBgTemplate = "anticipator_bg_";

        protected const string AnticipatorsContainerTemplate = "anticipators";

        protected const string AnticipatorsBgContainerTemplate = "anticipators_bg";

        /// <summary>
        /// Name of the slot scene object whose position becomes the offset of every anticipator.
        /// </summary>
        protected const string SlotStartTemplate = "slot_start";
        #endregion

        #region Fields

        protected IContentManager _contentManager;

        protected SceneObject _anticipatorsScene;

        protected Game _game;
        #endregion

        #region AnticipatorsActivatorComponent

        /// <summary>
        /// Only stores references here. The anticipator scene is loaded later, in
        /// ProcessEnvironment.
        /// </summary>
        public override void Load(Slot.LoadContext context)
        {
            base.Load(context);
            _contentManager = context.ContentManager;
            _game = context.Game;
            _slotScene = context.Scene;
            _tickable = context.Tickable;
        }

        /// <summary>
        /// Loads the anticipator scene and builds the activators. The two activators are read back
        /// from the transfer object after creation so that Initialize can set their engine.
        /// </summary>
        public override void ProcessEnvironment(MachineEnvironment environment)
        {
            _anticipatorsScene = SceneHelper.LoadScene(_contentManager, _game, AnticipatorsPath, "root");
            var dto = GetAnticipatorDto();
            environment.AnticipatorActivator = CreateAnticipatorActivator(dto);
            _anticipatorsActivator = dto.AnticipatorsActivator;
            _anticipatorsBgActivator = dto.AnticipatorsBgActivator;
        }
        
        /// <summary>
        /// Either activator is null when its container was not found in the slot scene.
        /// </summary>
        public override void Initialize()
        {
            if(_anticipatorsActivator != null)
            {
                _anticipatorsActivator.Engine = MachineEnvironment.ReelEngine;
            }
            if (_anticipatorsBgActivator != null)
            {
                _anticipatorsBgActivator.Engine = MachineEnvironment.ReelEngine;
            }
        }
        #endregion

        /// <summary>
        /// Searches the slot scene breadth-first for the border container, the background container
        /// and the start marker. The marker's position is read directly, so that object must exist.
        /// </summary>
        protected List<IReelAnimationActivator> CreateAnticipatorActivator(ReferenceAnticipatorDto dto)
        {
            var anticipatorSceneObjects = new Dictionary<int, SceneObject>();
            var anticipatorBgSceneObjects = new Dictionary<int, SceneObject>();

            var convention = new AnimationNameConvention();

            var container = _slotScene.BFSearch<SceneObject>(new FastString(dto.AnticipatorsContainerTemplate));
            var containerBg = _slotScene.BFSearch<SceneObject>(new FastString(dto.AnticipatorsBgContainerTemplate));
            var startSceneObject = _slotScene.BFSearch<SceneObject>(new FastString(dto.SlotStartTemplate));
            var offset = startSceneObject.Model.Position;
            // Icons with no object of that name are left out of the map, so their Start calls are
            // ignored later.
            foreach (var iconIndex in dto.AnticipationIcons)
            {
                var anticipatorSceneObject = _anticipatorsScene.BFSearch<SceneObject>(new FastString(dto.AnticipatorTemplate + iconIndex));
                var anticipatorBgSceneObject = _anticipatorsScene.BFSearch<SceneObject>(new FastString(dto.AnticipatorBgTemplate + iconIndex));
                if (anticipatorSceneObject != null)
                {
                    anticipatorSceneObjects.Add(iconIndex, anticipatorSceneObject);
                }
                if (anticipatorBgSceneObject != null)
                {
                    anticipatorBgSceneObjects.Add(iconIndex, anticipatorBgSceneObject);
                }
            }
            if (Optimizer != null)
            {
                if (anticipatorBgSceneObjects.Count > 0)
                {
                    Optimizer.OptimizeAnticipatorBackgrounds(anticipatorBgSceneObjects.Values);
                }
                if (anticipatorSceneObjects.Count > 0)
                {
                    Optimizer.OptimizeAnticipatorBorders(anticipatorSceneObjects.Values);
                }
            }

            var animationActivators = new List<IReelAnimationActivator>();
            // Each found container gets its own render object. It is added under the container to
            // draw and to the tickable to update.
            if (container != null)
            {
                var render = new ReferenceAnticipatorsRenderObject(_game);
                container.AddChild(render);
                _tickable.AddChild(render);
                dto.AnticipatorsActivator = new ReferenceAnticipatorsActivator(anticipatorSceneObjects, convention, render, offset);
                animationActivators.Add(dto.AnticipatorsActivator);
            }
            if (containerBg != null)
            {
                var render = new ReferenceAnticipatorsRenderObject(_game);
                containerBg.AddChild(render);
                _tickable.AddChild(render);
                dto.AnticipatorsBgActivator = new ReferenceAnticipatorsActivator(anticipatorBgSceneObjects, convention, render, offset);
                animationActivators.Add(dto.AnticipatorsBgActivator);
            }
            var resultingActivators = new List<IReelAnimationActivator>();
            // One composite is created per anticipation icon, and each holds a copy of the same
            // activator list. All composites therefore drive the same border and background
            // activators.
            for (int i = 0; i < _anticipationIcons.Length; ++i)
            {
                resultingActivators.Add(new CompositeReelAnimationActivator(animationActivators.ToList()));
            }

            return resultingActivators;
        }

        /// <summary>
        /// Fills the transfer object with the name constants and the component's anticipation
        /// icons. The activator fields stay null until CreateAnticipatorActivator runs.
        /// </summary>
        protected ReferenceAnticipatorDto GetAnticipatorDto()
        {
            return new ReferenceAnticipatorDto
            {
                AnticipatorsContainerTemplate = AnticipatorsContainerTemplate,
                AnticipatorsBgContainerTemplate = AnticipatorsBgContainerTemplate,
                SlotStartTemplate = SlotStartTemplate,
                AnticipatorTemplate = AnticipatorTemplate,
                AnticipatorBgTemplate = AnticipatorBgTemplate,
                AnticipationIcons = _anticipationIcons
            };
        }

        /// <summary>
        /// The anticipator scene is disposed only if ProcessEnvironment loaded it.
        /// </summary>
        public override void Dispose()
        {
            base.Dispose();
            _anticipatorsScene.DisposeIfNotNull();
        }
    }
    
    /// <summary>
    /// Carries the search names and icon list into CreateAnticipatorActivator and returns the
    /// activators it creates.
    /// </summary>
    internal class ReferenceAnticipatorDto
    {
        public string AnticipatorsContainerTemplate;

        public string AnticipatorsBgContainerTemplate;

        public string SlotStartTemplate;

        public string AnticipatorTemplate;

        public string AnticipatorBgTemplate;

        public int[] AnticipationIcons;

        public IReelAnimationActivator AnticipatorsActivator;

        public IReelAnimationActivator AnticipatorsBgActivator;
    }

}
