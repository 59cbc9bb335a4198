using System.Collections.Generic;
using Evtero.Content;
using Evtero.Scene.Resource;
using Evtero.SceneV2.Resource;
using Evtero.States;
using SceneResourceV1 = Evtero.Scene.Resource.SceneResource;
using SceneResourceV2 = Evtero.SceneV2.Resource.SceneResource;

namespace Evtero.Scene
{
    /// <summary>
    /// Builds scene objects from scene resources of both formats. The first format (BuildScene)
    /// gives a root object, with the asset name as its id and the size that holds its children,
    /// over the objects of the resource. The second (BuildSceneObject) builds an object of the
    /// resource with its class and properties, its children, its actions and its state machine
    /// (whose states enter through those actions).
    /// </summary>
    public class SceneBuilder
    {
        private readonly Game _game;
        private readonly IContentManager _contentManager;
        private readonly ActionBuilder _actionBuilder = new ActionBuilder();

        public SceneBuilder()
        {
        }

        public SceneBuilder(Game game, IContentManager contentManager)
        {
            _game = game;
            _contentManager = contentManager;
        }

        public SceneObject BuildScene(Game game, IContentManager contentManager, SceneResourceV1 resource)
        {
            var root = new SceneObject(game, contentManager);
            if (resource.AssetName != null)
            {
                root.Id = new FastString(resource.AssetName);
            }
            int width = 0, height = 0;
            foreach (var objectResource in resource.Objects)
            {
                var child = Build(game, contentManager, objectResource);
                root.AddChild(child);
                width = System.Math.Max(width, (int)(child.Model.Position.X + child.Model.Size.Width));
                height = System.Math.Max(height, (int)(child.Model.Position.Y + child.Model.Size.Height));
            }
            root.Model.Size = new Size(width, height);
            return root;
        }

        private SceneObject Build(Game game, IContentManager contentManager, ObjectResource resource)
        {
            var type = string.IsNullOrEmpty(resource.Type) ? typeof(ComplexSceneObject) : SceneObjectFactory.ResolveType(resource.Type, false) ?? typeof(SceneObject);
            var sceneObject = SceneObjectFactory.Create(type, game, contentManager);
            if (resource.Id != null)
            {
                sceneObject.Id = new FastString(resource.Id);
            }
            SceneObjectFactory.ApplyProperties(sceneObject, resource.Properties);
            foreach (var childResource in resource.Children)
            {
                sceneObject.AddChild(Build(game, contentManager, childResource));
            }
            return sceneObject;
        }

        /// <summary>
        /// Builds the object of that key or id with everything below it; null when the resource
        /// holds no such object or it is not a T.
        /// </summary>
        public T BuildSceneObject<T>(FastString sceneId, SceneResourceV2 resource) where T : SceneObject
        {
            return BuildSceneObject<T>(resource.Find(sceneId.String), resource);
        }

        public T BuildSceneObject<T>(SceneObjectResource objectResource, SceneResourceV2 resource) where T : SceneObject
        {
            if (objectResource == null)
            {
                return null;
            }
            return Build(objectResource, resource, typeof(T)) as T;
        }

        public SceneObject BuildSceneObject(FastString id, SceneResourceV2 resource)
        {
            return BuildSceneObject<SceneObject>(id, resource);
        }

        /// <summary>
        /// Builds the actions of the resource on the object, under their names.
        /// </summary>
        public void LoadActions(SceneObject target, ActionsResource actions)
        {
            if (actions == null)
            {
                return;
            }
            foreach (var pair in actions.Actions)
            {
                target.Actions[new FastString(pair.Key)] = _actionBuilder.BuildAction(target, pair.Value);
            }
        }

        private SceneObject Build(SceneObjectResource objectResource, SceneResourceV2 resource, System.Type requested)
        {
            var type = SceneObjectFactory.ResolveType(objectResource.Type, true) ?? typeof(SceneObject);
            // A caller may ask for a class of its own that extends the one the file names.
            if (type.IsAssignableFrom(requested) && !requested.IsAbstract)
            {
                type = requested;
            }
            var sceneObject = SceneObjectFactory.Create(type, _game, _contentManager);
            SceneObjectFactory.ApplyProperties(sceneObject, objectResource.Properties);
            foreach (var childName in objectResource.Children)
            {
                var child = resource.Get(childName);
                if (child != null)
                {
                    sceneObject.AddChild(Build(child, resource, typeof(SceneObject)));
                }
            }
            LoadActions(sceneObject, objectResource.Actions);
            if (objectResource.StateMachine != null)
            {
                sceneObject.StateMachine = BuildStateMachine(sceneObject, objectResource.StateMachine);
            }
            return sceneObject;
        }

        /// <summary>
        /// States enter through the object's action of their EnterAction name; transitions fire on
        /// the posted event name. The machine starts with the object.
        /// </summary>
        private StateMachine BuildStateMachine(SceneObject sceneObject, StateMachineResource resource)
        {
            var stateMachine = new StateMachine(sceneObject.FramePulse);
            var states = new Dictionary<string, State>();
            foreach (var stateResource in resource.States)
            {
                var state = new State { Id = new FastString(stateResource.Id) };
                Actions.AbstractIntervalAction enterAction;
                if (stateResource.EnterAction != null &&
                    sceneObject.Actions.TryGetValue(new FastString(stateResource.EnterAction), out enterAction))
                {
                    state.EnterAction = enterAction;
                }
                states[stateResource.Id] = state;
                stateMachine.AddState(state);
            }
            foreach (var stateResource in resource.States)
            {
                foreach (var transition in stateResource.Transitions)
                {
                    State target;
                    if (states.TryGetValue(transition.Target, out target))
                    {
                        states[stateResource.Id].AddTransition(
                            new ParamEventTransition<FastString>(new FastString(transition.Event), target));
                    }
                }
            }
            State initial;
            if (resource.InitialState != null && states.TryGetValue(resource.InitialState, out initial))
            {
                stateMachine.InitialState = initial;
            }
            else if (stateMachine.Children.Count > 0)
            {
                stateMachine.InitialState = stateMachine.Children[0];
            }
            return stateMachine;
        }
    }
}
