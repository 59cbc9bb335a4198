/*
 * Runs a mini-game config written in XML through MiniGameEngine, from a pick in the first round to
 * a touch in the last one, and loads ComponentAction executor containers from XML to check what
 * they do to each element they list. Every scene comes from Scenes, which builds it in code and
 * records the scenes built and cleared, so the tests can see which round scene sits on the root.
 * Time moves only when Pulse updates the shared game, so timed actions and counters finish only as
 * the test steps the clock. One test runs the older engine on a context that holds posted work
 * until the test runs it.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Text;
using System.Threading;
using Evtero;
using Evtero.Actions;
using Evtero.Scene;
using Evtero.SceneV2.Widgets;
using Evtero.States;
using MinigameEngine.Core;
using MinigameEngine.Core.Configuration;
using MinigameEngine.Core.Messaging;
using MinigameEngine.Infrastructure.Configuration;
using MinigameEngine.Infrastructure.Executor;
using MinigameEngine.Infrastructure.Executor.Container;
using MinigameEngine.Infrastructure.Executor.OnceExecute;
using MinigameEngine.Infrastructure.Interface;
using MinigameEngine.Infrastructure.Messaging;
using Plugin.Common.Minigame.SmartMiniGameV2;
using Plugin.MiniGame;
using Xunit;
using Stand = EngineTests.Content.ContentManagerTests.Stand;

namespace MinigameEngineTests
{
    /// <summary>
    /// A mini-game read from its config.xml and run by MiniGameEngine (a pick, the server's reply
    /// and its counters, the move to the last round and the end of the game), and the executor
    /// containers that round steps are made of.
    /// </summary>
    public class MinigameEngineTests
    {
        /// <summary>
        /// Two rounds: "pick", whose Win state first sends "open" to the selected element and then
        /// runs two 300 ms actions together on that element's value text and on "win", and the
        /// popup "final" with a collect button; the braced names are filled from the round message,
        /// as SelectedValue 40 and TotalWin 50 in the first test.
        /// </summary>
        private const string Config =
            "<minigame>" +
            "<round name=\"pick\" type=\"Background\" scene=\"pick\" sceneAlign=\"AutoAlign\">" +
            "<component name=\"items\" type=\"Button\" elementId=\"items\"/>" +
            "<linkedState Name=\"Win\">" +
            "<paralleldata><data type=\"ComponentAction\" elementId=\"{currentSelectedId}\" eventId=\"open\"/></paralleldata>" +
            "<paralleldata>" +
            "<data type=\"IncrementAction\" elementId=\"{currentSelectedId}.valuetext\" startValue=\"0\" endValue=\"{SelectedValue}\" duration=\"300\"/>" +
            "<data type=\"CounterAction\" elementId=\"win\" endValue=\"{TotalWin}\" duration=\"300\"/>" +
            "</paralleldata>" +
            "</linkedState>" +
            "</round>" +
            "<round name=\"final\" type=\"Popup\" scene=\"final\" sceneAlign=\"AutoAlign\">" +
            "<component name=\"collect\" type=\"Button\"/>" +
            "</round>" +
            "</minigame>";

        /// <summary>
        /// Pulse updates this game and every scene object here is built on it, so one call advances
        /// all of them.
        /// </summary>
        private readonly Game _game = new Game(DispatchProxy.Create<IPlatform, NoCalls>());
        private readonly SceneObject _root;
        private readonly Scenes _scenes;

        public MinigameEngineTests()
        {
            // The engine adds each round's scene to this root and removes it again; the tests read
            // Components.All to see which round is on screen.
            _root = new SceneObject(_game, null);
            _scenes = new Scenes(_game);
        }

        [Fact]
        public void APickAndItsReplyLeadToTheLastRoundWhoseTouchEndsTheGame()
        {
            var config = new XmlMiniGameConfigurationReader(new MemoryStream(Encoding.UTF8.GetBytes(Config))).Read();
            // Scenes is the resource manager, so the engine's scene loads land in Built and its
            // clears in Cleared.
            var engine = new MiniGameEngine(_root, config, null, DispatchProxy.Create<ICommonService, NoCalls>(), _scenes);
            var picks = new List<int>();
            var ready = new List<MessageResult>();
            IGameMessage ended = null;
            engine.OnUserSelection += (s, e) => picks.Add(e.Index);
            engine.OnRoundReady += (s, e) => ready.Add(e.RoundContext.Result);
            engine.OnGameEnded += (s, e) => ended = e;

            // The same round-0 message goes to LoadRound and then to Start.
            var start = new NextRoundMessage(0, new RoundMessage());
            engine.LoadRound(start);
            engine.Start(start);
            var pick = _scenes.Built["pick"];
            Assert.Contains(pick, _root.Components.All);
            // The second click on item1 adds no pick, so only index 1 (item1, the second item) is
            // recorded.
            Button("item1", pick).DoClick();
            Button("item1", pick).DoClick();
            Assert.Equal(new[] { 1 }, picks);

            // The reply's pick runs its step; the next round waits until that step is done.
            engine.ProceedMessage(new RoundMessage(MessageResult.Win) { SelectionArgs = new SelectionEventArgs(1), SelectedValue = 40, TotalWin = 50 });
            // The next round arrives while the Win step still runs, so the engine reports busy and
            // stays on round 0.
            engine.ProceedMessage(new NextRoundMessage(1, new RoundMessage { IsShare = true }));
            Assert.True(engine.IsBusy);
            // The step's "open" event moved item1 from idle to open, whose 200 ms enter action now
            // runs.
            Assert.Equal("open", Button("item1", pick).StateMachine.ActiveStates[0].Id.String);
            Assert.Equal(new List<string> { "item1" }, engine.GetSelectionInfo(0).AllSelectedId);
            // The counters start once the state's enter action is done, and end together.
            Pulse(250);
            // The counters have had at most 250 ms (50 left over plus nothing yet beyond), so the
            // round has not changed.
            Assert.Equal(0, engine.CurrentRoundIndex);
            Pulse(150);
            // With 150 ms and then 200 ms the counters pass their 300 ms, reach their end values,
            // and the waiting round switch goes ahead.
            Pulse(200);
            Assert.Equal("40", Text(pick, "item1.valuetext"));
            Assert.Equal("50", Text(pick, "win"));

            // OnRoundReady fired once, carrying the reply's Win result.
            Assert.Equal(new[] { MessageResult.Win }, ready);
            Assert.Equal(1, engine.CurrentRoundIndex);
            // Leaving round 0 removes its scene from the root and hands that same object to Clear.
            Assert.DoesNotContain(pick, _root.Components.All);
            Assert.Equal(new[] { pick }, _scenes.Cleared);
            // The final round waits for a touch, so the game has not ended yet.
            Assert.Null(ended);

            // IsShare in the ended message comes from the inner message of the NextRoundMessage
            // sent above.
            Button("collect", _scenes.Built["final"]).DoClick();
            Assert.NotNull(ended);
            Assert.True(ended.IsShare);
        }

        [Fact]
        public void ContainersFromXmlSetStatesAndFormattedPropertiesPerElement()
        {
            var scene = _scenes.LoadScene("pick");
            var message = new RoundMessage();
            message.SetValue("allId", new List<string> { "item0", "item1" });
            message.SetValue("labels", new List<string> { "item0.valuetext", "win" });
            // The braced names in the XML below are read from these keyed values.
            message.SetValue("values", new List<int> { 2, 5 });

            // One event id and one value stand for every listed element.
            var states = Load("<data type=\"ComponentAction\" elementId=\"{allId}\" eventId=\"open\">" +
                              "<properties><property name=\"IsTouchable\" value=\"False\"/></properties></data>");
            // A list in elementId still yields a single executor.
            var executors = new List<IOnceExecute>(states.GetExecutor(scene, message, null));
            Assert.Single(executors);
            bool done = false;
            executors[0].Done += (s, e) => done = true;
            executors[0].Start();
            Assert.Equal("open", Button("item1", scene).StateMachine.ActiveStates[0].Id.String);
            // The property is applied to item0 as well as to item1.
            Assert.False(Button("item0", scene).IsTouchable);
            // Done waits for the open state's 200 ms enter action, so it only fires after the 250
            // ms pulse.
            Assert.False(done);
            Pulse(250);
            Assert.True(done);

            // Values pair with elements by index and go through the data format.
            var texts = Load("<data type=\"ComponentAction\" elementId=\"{labels}\">" +
                             "<properties><property name=\"Text\" value=\"{values}\" dataFormat=\"X{0}\"/></properties></data>");
            // Text properties are set as each executor starts, with no pulse needed.
            foreach (var executor in texts.GetExecutor(scene, message, null))
            {
                executor.Start();
            }
            // The first value 2 goes to the first label through "X{0}", giving "X2"; 5 goes to
            // "win", giving "X5".
            Assert.Equal("X2", Text(scene, "item0.valuetext"));
            Assert.Equal("X5", Text(scene, "win"));

            // Two properties with the same name make Load throw before any executor is made.
            Assert.Throws<ArgumentException>(() => Load("<data><properties><property name=\"Text\" value=\"1\"/><property name=\"Text\" value=\"2\"/></properties></data>"));
        }

        [Fact]
        public void APathThatNamesNoObjectIsNotUnique()
        {
            var scene = _scenes.LoadScene("pick");
            // The pick scene has only item0 and item1, so a path through item2 finds nothing and
            // is not unique.
            Assert.True(SMEditor.App.AutoGenerate.SceneExtensions.IsIdUnique(scene, "item1.valuetext"));
            Assert.False(SMEditor.App.AutoGenerate.SceneExtensions.IsIdUnique(scene, "item2.valuetext"));
        }

        [Fact]
        public void AFinishSceneWithoutALoseTextItemKeepsTheDefaultLoseText()
        {
            using (var document = Xml.Load(new MemoryStream(Encoding.UTF8.GetBytes(
                "<round><FinishScene stateContainer=\"elements\" winState=\"win\" loseState=\"lose\"/></round>"))))
            {
                // The FinishScene element names no lose text, so the reader's default
                // "totalwin.text" stays.
                var finish = new ConfigReader(document.Root, ConfigReaderType.Default).FinishSceneDescription;
                Assert.Equal("totalwin.text", finish.LoseText);
            }
        }

        [Fact]
        public void TheOldEngineSwitchesRoundsOnTheGameThread()
        {
            var gameThread = new Posts();
            // The platform's game-thread environment uses gameThread as its synchronization
            // context, so the engine's posts land in its Work list.
            var game = new Game(Stand.Create<IPlatform>("GameThreadEnvironment", Stand.Create<IThreadEnvironment>("SynchronizationContext", gameThread)));
            var root = new SceneObject(game, null);
            var config = new XmlMiniGameConfigurationReader(new MemoryStream(Encoding.UTF8.GetBytes(
                "<minigame>" +
                "<round name=\"pick\" type=\"Background\" scene=\"pick\" sceneAlign=\"AutoAlign\"><component name=\"items\" type=\"Button\" elementId=\"items\"/></round>" +
                "<round name=\"final\" type=\"Background\" scene=\"final\" sceneAlign=\"AutoAlign\"><component name=\"collect\" type=\"Button\"/></round>" +
                "</minigame>"))).Read();
            var engine = new MiniGameOld(root, config, null, DispatchProxy.Create<ICommonService, NoCalls>(), new Scenes(game));
            // The old engine loads a round by its index rather than by a message.
            engine.LoadRound(0);
            engine.Start(new RoundMessage());

            // The switch waits for the game thread; it runs there and the new round's scene joins the root.
            engine.GoToRound(1, new RoundMessage());
            // Until the posted work runs, the engine is still on the first round and exactly one
            // item is waiting.
            Assert.Equal("pick", engine.CurrentRound.SceneFile);
            Assert.Single(gameThread.Work);
            gameThread.Work[0]();
            Assert.Equal("final", engine.CurrentRound.SceneFile);
            Assert.Contains(engine.CurrentRound.Scene, root.Components.All);
        }

        private static IExecuteContainer Load(string xml)
        {
            // Each call makes a new ComponentAction container, which Load fills from the root
            // element of the given XML.
            var container = ExecuteFactory.CreateContainer(ExecuteType.ComponentAction);
            using (var document = Xml.Load(new MemoryStream(Encoding.UTF8.GetBytes(xml))))
            {
                container.Load(document.Root);
            }
            container.IsInitial = true;
            return container;
        }

        private static Button Button(string id, SceneObject scene)
        {
            return scene.FindById<Button>(id);
        }

        private static string Text(SceneObject scene, string path)
        {
            // Each dotted segment is looked up under the one before it, so "item1.valuetext" finds
            // item1's own value text and not item0's.
            SceneObject found = scene;
            foreach (var id in path.Split('.'))
            {
                found = found.FindById<SceneObject>(id);
            }
            return ((TextSceneObject)found).Text;
        }

        private void Pulse(int milliseconds)
        {
            // One update of the shared game, built from zero and the given milliseconds; the
            // tests' timings treat that as the time elapsed.
            _game.Update(new GameTime(TimeSpan.Zero, TimeSpan.FromMilliseconds(milliseconds)));
        }

        /// <summary>
        /// Round scenes built in code: "pick" holds two items with idle and open states and value
        /// texts, and a win text; "final" one collect button.
        /// </summary>
        private class Scenes : IResourceManager
        {
            private readonly Game _game;

            public Scenes(Game game)
            {
                _game = game;
            }

            /// <summary>
            /// Keyed by scene file; building the same file again replaces the earlier entry.
            /// </summary>
            public Dictionary<string, SceneObject> Built { get; } = new Dictionary<string, SceneObject>();

            public List<SceneObject> Cleared { get; } = new List<SceneObject>();

            /// <summary>
            /// Any name other than "pick" gets the final scene with its single collect button.
            /// </summary>
            public SceneObject LoadScene(string sceneFile, string key = "root")
            {
                var scene = new SceneObject(_game, null) { Id = key };
                if (sceneFile == "pick")
                {
                    var items = new SceneObject(_game, null) { Id = "items" };
                    foreach (var id in new[] { "item0", "item1" })
                    {
                        // Each item gets its own state machine, so "open" on one item leaves the
                        // other idle.
                        var item = new Button(_game, null) { Id = id, StateMachine = new StateMachine(_game) };
                        var idle = new State { Id = "idle" };
                        // This 200 ms enter action is what holds back both the Win step and the
                        // container's Done until a pulse covers it.
                        var open = new State { Id = "open", EnterAction = new EmptyAction { Duration = 200 } };
                        idle.AddTransition(new ParamEventTransition<FastString>("open", open));
                        item.StateMachine.AddState(idle);
                        item.StateMachine.AddState(open);
                        item.StateMachine.InitialState = idle;
                        // Starting it makes idle the active state, ready for the "open" event.
                        item.StateMachine.Start();
                        item.AddChild(new TextSceneObject(_game, null) { Id = "valuetext", Text = "" });
                        items.AddChild(item);
                    }
                    scene.AddChild(items);
                    // "win" starts at "10", so a later "50" or "X5" shows that an action wrote it.
                    scene.AddChild(new TextSceneObject(_game, null) { Id = "win", Text = "10" });
                }
                else
                {
                    scene.AddChild(new Button(_game, null) { Id = "collect" });
                }
                Built[sceneFile] = scene;
                return scene;
            }

            public void Clear(SceneObject scene)
            {
                // Clearing only records the scene; removing it from the root is the engine's job.
                Cleared.Add(scene);
            }
        }

        /// <summary>
        /// A game thread's context that keeps the work posted to it until the test runs it.
        /// </summary>
        private class Posts : SynchronizationContext
        {
            public List<Action> Work { get; } = new List<Action>();

            public override void Post(SendOrPostCallback d, object state)
            {
                // The callback and its state are wrapped and kept; nothing runs until the test
                // calls the entry.
                Work.Add(() => d(state));
            }
        }

        /// <summary>
        /// No device and no screen here: every member answers null.
        /// </summary>
        public class NoCalls : DispatchProxy
        {
            protected override object Invoke(MethodInfo targetMethod, object[] args)
            {
                // Every call on the proxy returns null, whatever method is invoked.
                return null;
            }
        }
    }
}
