using Evtero;
using Evtero.Actions;
using Evtero.Content;
using Evtero.Scene;
using Evtero.SceneV2;
using Evtero.SceneV2.Resource;

namespace Plugin.Common.Slot.Components.Stack
{
    /// <summary>
    /// Plays the animation of a super stack over the reels: the stack's scene, chosen by icon and
    /// size, is put on the placeholder at the stack's first cell for the length of its actions.
    /// </summary>
    public class StackedAnimation
    {
        private const string PATH_FORMAT = "stacked_anim/icon_{0:D2}_{1}x{2}.object";
        private const string ROOT_NAME = "root";

        protected readonly Game _game;
        protected readonly IContentManager _manager;
        protected readonly SceneBuilder _sceneBuilder;
        protected readonly SceneObject _placeholder;
        protected readonly Size _slotSize;
        protected readonly Vector2D _iconBounds;

        public StackedAnimation(Game game, IContentManager manager, SceneBuilder sceneBuilder, SceneObject placeholder, Size slotSize, Vector2D iconBounds)
        {
            _game = game;
            _manager = manager;
            _sceneBuilder = sceneBuilder;
            _placeholder = placeholder;
            _slotSize = slotSize;
            _iconBounds = iconBounds;
        }

        /// <summary>
        /// File ids are one-based and two-digit: id 4 of 1x3 gives "stacked_anim/icon_05_1x3.object".
        /// </summary>
        protected virtual string GetStackAnimPath(int id, Size size)
        {
            return string.Format(PATH_FORMAT, id + 1, size.Width, size.Height);
        }

        /// <summary>
        /// Null when the placeholder or the stack's scene is missing.
        /// </summary>
        protected virtual SceneObject CreateStackedSceneObject(Stack stack)
        {
            if (_placeholder == null)
            {
                return null;
            }
            var resource = _manager.Load<SceneResource>(GetStackAnimPath(stack.IconId, stack.Size));
            if (resource == null)
            {
                return null;
            }
            var sceneObject = _sceneBuilder.BuildSceneObject<SceneObject>(ROOT_NAME, resource);
            if (sceneObject != null)
            {
                sceneObject.Model.Position = new Vector2D(stack.FirstIconPos.Width * _iconBounds.X, stack.FirstIconPos.Height * _iconBounds.Y);
            }
            return sceneObject;
        }

        /// <summary>
        /// The animation of one stack; an empty action when it has no scene.
        /// </summary>
        public AbstractIntervalAction CreateAction(Stack stack)
        {
            var sceneObject = CreateStackedSceneObject(stack);
            if (sceneObject == null)
            {
                return new EmptyAction();
            }
            return new SequenceAction(
                new FuncAction(() => _placeholder.AddChild(sceneObject)),
                sceneObject.CollectParallelAction(""),
                new FuncAction(() => _placeholder.RemoveChild(sceneObject, ComponentRemoveMode.Recursive)));
        }
    }
}
