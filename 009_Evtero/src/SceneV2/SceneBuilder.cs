using System.Collections.Generic;
using Evtero.Content;
using Evtero.Events;
using Evtero.Scene;
using Evtero.SceneV2.Resource;
using Evtero.States;

namespace Evtero.SceneV2
{
    /// <summary>
    /// Builds scene objects from a scene resource: the object's class and properties, its
    /// children, its actions and its state machine (whose states enter through those actions).
    /// </summary>
    public class SceneBuilder
    {
        private readonly Game _game;
        private readonly IContentManager _contentManager;
        private readonly ActionBuilder _actionBuilder = new ActionBuilder();

        public SceneBuilder(Game game, IContentManager contentManager)
        {
            _game = game;
            _contentManager = contentManager;
        }

        /// <summary>
        /// Builds the object of that key or id with everything below it; null when the resource
        /// holds no such object or it is not a T.
        /// </summary>
        public T BuildSceneObject<T>(FastString id, SceneResource resource) where T : SceneObject
        {
            return BuildSceneObject<T>(resource.Find(id.String), resource);
        }

        public T BuildSceneObject<T>(SceneObjectResource objectResource, SceneResource resource) where T : SceneObject
        {
            if (objectResource == null)
            {
                return null;
            }
            return Build(objectResource, resource, typeof(T)) as T;
        }

        public SceneObject BuildSceneObject(FastString id, SceneResource resource)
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

        private SceneObject Build(SceneObjectResource objectResource, SceneResource resource, System.Type requested)
        {
            var type = SceneObjectFactory.ResolveType(objectResource.Type) ?? typeof(SceneObject);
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
