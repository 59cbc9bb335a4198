/*
 * Builds small scene trees, by hand or from resources in both scene formats, and checks how the
 * graph answers. FindById must search through nested objects, and touch events must go to the
 * topmost visible hit. World positions must be recomputed when a parent's model changes, and
 * properties, actions and state machines must be set from a SceneV2 resource. Objects are created
 * with null constructor arguments, so the tests need no graphics context except for the video
 * frame source, which takes a GraphicsDevice over a 100 by 100 rectangle. The Node and At helpers
 * set a node's place and size in its parent and a touch's point and time.
 */
using System.Collections.Generic;
using System.Linq;
using Evtero;
using Evtero.Events;
using Evtero.Input;
using Evtero.Scene;
using Evtero.SceneV2.Resource;
using Evtero.SceneV2.Widgets;
using Evtero.Video;
using Xunit;

namespace EngineTests.Scene
{
    /// <summary>
    /// The scene graph: lookup, touch routing, model propagation and building from resources.
    /// </summary>
    public class SceneGraphTests
    {
        /// <summary>
        /// Position and size are in the parent's space, as the world-position test shows.
        /// </summary>
        private static SceneObject Node(string id, float x, float y, int width, int height)
        {
            var node = new SceneObject(null, null) { Id = id };
            node.Model.Position = new Vector2D(x, y);
            node.Model.Size = new Size(width, height);
            return node;
        }

        /// <summary>
        /// The time defaults to 1; the second gesture below uses 2, 3 and 4 for its touches.
        /// </summary>
        private static Touch At(int x, int y, long time = 1)
        {
            return new Touch(new Point(x, y), time);
        }

        [Fact]
        public void LookupFindsNestedObjectsByIdAndByPathId()
        {
            // The legacy format: the asset name becomes the built scene's id, and the lookup below
            // finds it under that whole path.
            var legacy = new Evtero.Scene.Resource.SceneResource { AssetName = "bonus/round0/scene.object" };
            var head = new Evtero.Scene.Resource.ObjectResource { Id = "head_static" };
            head.Children.Add(new Evtero.Scene.Resource.ObjectResource { Type = "TextSceneObject", Id = "win.text" });
            legacy.Objects.Add(head);
            // BuildScene turns the resource tree into scene objects, creating the text child as a
            // TextSceneObject from its Type.
            var round = new SceneBuilder().BuildScene(null, null, legacy);

            // The built scene is nested under another node, so each lookup searches more than one
            // level.
            var container = Node("container", 0, 0, 100, 100);
            container.AddChild(round);

            Assert.Same(round, container.FindById<SceneObject>("bonus/round0/scene.object"));
            Assert.Equal("head_static", container.FindById<SceneObject>("head_static").Id.String);
            Assert.IsType<TextSceneObject>(container.FindById<TextSceneObject>("win.text"));
            // An unknown id gives null rather than throwing.
            Assert.Null(container.FindById<SceneObject>("missing"));
        }

        [Fact]
        public void TouchGoesToTheTopmostHitChildAndItsReleaseClicks()
        {
            var scene = Node("scene", 0, 0, 200, 200);
            // Lower spans 0 to 100 on each axis and upper spans 50 to 150, so (60, 60) lies in
            // both and (10, 10) only in lower.
            var lower = new Button(null, null) { Id = "lower", DrawOrder = 1 };
            lower.Model.Size = new Size(100, 100);
            var upper = new Button(null, null) { Id = "upper", DrawOrder = 2 };
            upper.Model.Position = new Vector2D(50, 50);
            upper.Model.Size = new Size(100, 100);
            // Upper is added first, so the higher DrawOrder, not the order of adding, decides
            // which button is on top.
            scene.AddChild(upper);
            scene.AddChild(lower);
            var clicks = new List<string>();
            lower.Clicked += () => clicks.Add("lower");
            upper.Clicked += () => clicks.Add("upper");

            // In the overlap: the upper button takes the press, the lower one never sees it.
            scene.SendEvent(new TouchEvent(At(60, 60)));
            Assert.True(upper.Down);
            Assert.False(lower.Down);
            // The release at (70, 70) is still inside upper, so it counts as a click.
            scene.SendEvent(new UpEvent(At(60, 60), At(70, 70)));
            Assert.Equal(new[] { "upper" }, clicks);

            // Only the lower button is under this point.
            scene.SendEvent(new TouchEvent(At(10, 10, 2)));
            Assert.True(lower.Down);
            // Sliding off releases it, so the release does not click.
            scene.SendEvent(new MoveEvent(At(10, 10, 2), At(190, 10, 3)));
            Assert.False(lower.Down);
            scene.SendEvent(new UpEvent(At(10, 10, 2), At(190, 10, 4)));
            Assert.Equal(new[] { "upper" }, clicks);
        }

        [Fact]
        public void HiddenOrUntouchableObjectsDoNotTakeTouches()
        {
            var scene = Node("scene", 0, 0, 200, 200);
            // The button has no position set, so like the plain node it covers 0 to 100, and both
            // contain (10, 10).
            var button = new Button(null, null);
            button.Model.Size = new Size(100, 100);
            var plain = Node("plain", 0, 0, 100, 100);
            scene.AddChild(button);
            scene.AddChild(plain);
            var touched = false;
            plain.Touch += (o, t) => touched = true;

            // Hidden before the touch; the test expects neither the hidden button nor the plain
            // node to take it.
            button.SetVisibility(false);
            scene.SendEvent(new TouchEvent(At(10, 10)));

            Assert.False(button.Down);
            Assert.False(touched);
        }

        [Fact]
        public void ModelChangesReachTheChildrenWorldValues()
        {
            var parent = Node("parent", 100, 50, 400, 200);
            var child = Node("child", 10, 10, 20, 20);
            parent.AddChild(child);

            // The world position adds the parent's to the child's: (100 + 10, 50 + 10).
            Assert.Equal(new Vector2D(110, 60), child.Model.WorldPosition);

            parent.Model.Position = new Vector2D(0, 0);
            parent.Model.Scale = new Vector2D(2, 2);
            // With the parent at the origin and scaled by 2, the child's offset doubles: (10, 10)
            // becomes (20, 20).
            Assert.Equal(new Vector2D(20, 20), child.Model.WorldPosition);

            // Aligned to the parent's centre, the offset is taken from the parent's size.
            child.Model.HPositionAlignment = Evtero.Graphics.HAlignment.Center;
            // The parent is 400 wide, so its centre is at 200. The child's x of 10 from there is
            // 210 locally, doubled to 420, while y stays 10 and doubles to 20.
            Assert.Equal(new Vector2D(420, 20), child.Model.WorldPosition);
            // World to local divides out the parent's scale, taking (420, 20) back to (210, 10).
            Assert.Equal(new Vector2D(210, 10), parent.TransformWorldToLocal(child.Model.WorldPosition));
        }

        [Fact]
        public void SceneResourceBuildsTheTreeWithPropertiesActionsAndStates()
        {
            var resource = new SceneResource();
            var root = new SceneObjectResource { Name = "root" };
            // Sizes and positions are given as dictionaries of w and h, or x and y.
            root.Properties["Size"] = new Dictionary<string, object> { { "w", 300 }, { "h", 200 } };
            // A parent lists its children by name; each child is added to the resource separately
            // and found by that name.
            root.Children.Add("title");
            root.Children.Add("ok");
            var title = new SceneObjectResource { Name = "title", Type = "TextSceneObject" };
            title.Properties["Id"] = "title.text";
            title.Properties["Position"] = new Dictionary<string, object> { { "x", 10 }, { "y", 20 } };
            // A nested dictionary sets members of the object's renderer, here its horizontal
            // alignment parsed from text.
            title.Properties["TextLineRenderer"] = new Dictionary<string, object> { { "HorizontalAlignment", "Center" } };
            // A short class name the two scene formats share resolves to the second format's class.
            var ok = new SceneObjectResource { Name = "ok", Type = "Button" };
            ok.Properties["Id"] = "ok.button";
            ok.Properties["Size"] = new Dictionary<string, object> { { "w", 80 }, { "h", 40 } };
            ok.Actions = new ActionsResource();
            var press = new ActionResource { Type = "ScaleTo" };
            // The action's Duration of 100 is what FindStateDuration reports for the state that
            // uses this action as its enter action.
            press.Properties["Duration"] = 100;
            press.Properties["To"] = new Dictionary<string, object> { { "x", 0.9 }, { "y", 0.9 } };
            ok.Actions.Actions["press"] = press;
            // Two states that switch on down and up events, starting in up.
            ok.StateMachine = new StateMachineResource { InitialState = "up" };
            var up = new StateResource { Id = "up" };
            up.Transitions.Add(new TransitionResource { Event = "down", Target = "down" });
            var down = new StateResource { Id = "down", EnterAction = "press" };
            down.Transitions.Add(new TransitionResource { Event = "up", Target = "up" });
            ok.StateMachine.States.Add(up);
            ok.StateMachine.States.Add(down);
            resource.Add(root);
            resource.Add(title);
            resource.Add(ok);

            // Built from the object named root; its children come in through the names it lists.
            var scene = new SceneBuilder(null, null).BuildSceneObject<SceneObject>("root", resource);
            scene.Initialize();

            Assert.Equal(new Size(300, 200), scene.Model.Size);
            var text = scene.FindById<TextSceneObject>("title.text");
            Assert.Equal(new Vector2D(10, 20), text.Model.Position);
            Assert.Equal(Evtero.Graphics.HAlignment.Center, text.TextLineRenderer.HorizontalAlignment);
            var button = scene.FindById<Button>("ok.button");
            // The child's SceneParent is the built root itself.
            Assert.Same(scene, button.SceneParent);
            Assert.Equal(100f, button.FindStateDuration("down"));

            // Setting Down moves the button's state machine to down, and clearing it moves it back
            // to up.
            button.Down = true;
            Assert.Equal("down", button.StateMachine.ActiveStates.Single().Id.String);
            button.Down = false;
            Assert.Equal("up", button.StateMachine.ActiveStates.Single().Id.String);
        }

        [Fact]
        public void VideoFrameSourceWithoutADecoderDisposesAndDisposesAgain()
        {
            // Created with no decoder.
            var source = new VideoFrameSource(new Evtero.Graphics.GraphicsDevice(new Rectangle(0, 0, 100, 100)));

            // The second Dispose must not throw.
            source.Dispose();
            source.Dispose();

            Assert.Null(source.Decoder);
        }

        [Fact]
        public void VideoFrameSourceTakesADecoderAndDropsItForNull()
        {
            // With a decoder, GetFrame(0) returns a frame.
            var source = new VideoFrameSource(new Evtero.Graphics.GraphicsDevice(new Rectangle(0, 0, 100, 100)), new StandInVideoDecoder());
            Assert.NotNull(source.GetFrame(0));

            // Setting the decoder to null drops it, after which GetFrame gives null.
            source.Decoder = null;

            Assert.Null(source.GetFrame(0));
        }
    }
}
