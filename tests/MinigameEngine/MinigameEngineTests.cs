using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Text;
using Evtero;
using Evtero.Actions;
using Evtero.Scene;
using Evtero.States;
using MinigameEngine.Core.Messaging;
using MinigameEngine.Infrastructure.Configuration;
using MinigameEngine.Infrastructure.Executor;
using MinigameEngine.Infrastructure.Executor.Container;
using MinigameEngine.Infrastructure.Executor.OnceExecute;
using MinigameEngine.Infrastructure.Messaging;
using Xunit;

namespace MinigameEngineTests
{
    /// <summary>
    /// Round scripts (execute sections) run by MiniGameExecute through the executor containers.
    /// </summary>
    public class MinigameEngineTests
    {
        private const string Round0 =
            "<round>" +
            "<linkedState Name=\"Win\">" +
            "<paralleldata><data type=\"ComponentAction\" elementId=\"{currentSelectedId}\" eventId=\"open\"/></paralleldata>" +
            "<paralleldata>" +
            "<data type=\"IncrementAction\" elementId=\"{currentSelectedId}.valuetext\" startValue=\"0\" endValue=\"{SelectedValue}\" duration=\"300\"/>" +
            "<data type=\"CounterAction\" elementId=\"win\" endValue=\"{TotalWin}\" duration=\"300\"/>" +
            "</paralleldata>" +
            "</linkedState>" +
            "</round>";

        private const string Round1 =
            "<round>" +
            "<linkedState Name=\"StartAnimation\">" +
            "<paralleldata><data type=\"ComponentAction\" elementId=\"root\"><properties><property name=\"Visible\" value=\"True\"/></properties></data></paralleldata>" +
            "</linkedState>" +
            "<linkedState Name=\"FinishAnimation\">" +
            "<paralleldata><data type=\"EmptyAction\" duration=\"100\"/></paralleldata>" +
            "<paralleldata><data type=\"ComponentAction\" elementId=\"{notSelectedId}\" eventId=\"open\"/></paralleldata>" +
            "</linkedState>" +
            "</round>";

        private readonly Game _game = new Game(DispatchProxy.Create<IPlatform, NoPlatform>());
        private readonly SceneObject _scene;

        public MinigameEngineTests()
        {
            _scene = new SceneObject(_game, null) { Id = "root", Visible = false };
            _scene.AddChild(new TextSceneObject(_game, null) { Id = "win", Text = "10" });
            foreach (var id in new[] { "item0", "item1" })
            {
                var item = new SceneObject(_game, null) { Id = id, StateMachine = new StateMachine(_game) };
                var idle = new State { Id = "idle" };
                var open = new State { Id = "open", EnterAction = new EmptyAction { Duration = 200 } };
                idle.AddTransition(new ParamEventTransition<FastString>("open", open));
                open.AddTransition(new ParamEventTransition<FastString>("idle", idle));
                item.StateMachine.AddState(idle);
                item.StateMachine.AddState(open);
                item.StateMachine.InitialState = idle;
                item.StateMachine.Start();
                item.AddChild(new TextSceneObject(_game, null) { Id = "valuetext", Text = "" });
                _scene.AddChild(item);
            }
        }

        [Fact]
        public void MessagesDriveARoundToTheNextRoundAndToItsEnd()
        {
            var config = new MiniGameConfiguration();
            config.Rounds.Add(new RoundConfiguration { Name = "pick", ExecuteSection = Parse(Round0) });
            config.Rounds.Add(new RoundConfiguration { Name = "final", ExecuteSection = Parse(Round1) });
            var ended = new List<object>();

            var round = new MiniGameExecute(config.Rounds[0].ExecuteSection);
            round.OnExecuteEnded += (s, e) => ended.Add(e.Element);
            var win = new RoundMessage(MessageResult.Win) { SelectedValue = 40, TotalWin = 50 };
            win.SetValue("currentSelectedId", "item0");
            // A result without a step of its name runs nothing.
            Assert.False(round.Execute(_scene, MessageResult.Lose.ToString(), win));
            Assert.True(round.Execute(_scene, win.Result.ToString(), win));

            Assert.Equal("open", Item("item0").StateMachine.ActiveStates[0].Id.String);
            Pulse(100);
            Assert.Equal("", Text("item0.valuetext"));
            // The counters start once the state's enter action is done, and end together.
            Pulse(150);
            Pulse(150);
            Assert.Empty(ended);
            Pulse(200);
            Assert.Equal("40", Text("item0.valuetext"));
            Assert.Equal("50", Text("win"));
            Assert.Equal(new object[] { "Win" }, ended);

            INextRoundMessage next = new NextRoundMessage(1, new RoundMessage(MessageResult.StartAnimation));
            var nextRound = new MiniGameExecute(config.Rounds[next.RoundIndex].ExecuteSection);
            nextRound.OnExecuteEnded += (s, e) => ended.Add(e.Element);
            Assert.True(nextRound.Execute(_scene, next.RoundMessage.Result.ToString(), next.RoundMessage));
            Assert.True(_scene.Visible);
            Assert.Equal(new object[] { "Win", "StartAnimation" }, ended);

            var finish = new RoundMessage(MessageResult.FinishAnimation);
            finish.SetValue("notSelectedId", new List<string> { "item1" });
            Assert.True(nextRound.Execute(_scene, finish.Result.ToString(), finish));
            Pulse(150);
            Assert.Equal("open", Item("item1").StateMachine.ActiveStates[0].Id.String);
            Pulse(250);
            Assert.Equal(new object[] { "Win", "StartAnimation", "FinishAnimation" }, ended);
        }

        [Fact]
        public void ContainersFromXmlSetStatesAndFormattedPropertiesPerElement()
        {
            var message = new RoundMessage();
            message.SetValue("allId", new List<string> { "item0", "item1" });
            message.SetValue("labels", new List<string> { "item0.valuetext", "win" });
            message.SetValue("values", new List<int> { 2, 5 });

            // One event id and one value stand for every listed element.
            var states = Load("<data type=\"ComponentAction\" elementId=\"{allId}\" eventId=\"open\">" +
                              "<properties><property name=\"IsTouchable\" value=\"False\"/></properties></data>");
            var executors = new List<IOnceExecute>(states.GetExecutor(_scene, message, null));
            Assert.Single(executors);
            bool done = false;
            executors[0].Done += (s, e) => done = true;
            executors[0].Start();
            Assert.Equal("open", Item("item1").StateMachine.ActiveStates[0].Id.String);
            Assert.False(Item("item0").IsTouchable);
            Assert.False(done);
            Pulse(250);
            Assert.True(done);

            // Values pair with elements by index and go through the data format.
            var texts = Load("<data type=\"ComponentAction\" elementId=\"{labels}\">" +
                             "<properties><property name=\"Text\" value=\"{values}\" dataFormat=\"X{0}\"/></properties></data>");
            foreach (var executor in texts.GetExecutor(_scene, message, null))
            {
                executor.Start();
            }
            Assert.Equal("X2", Text("item0.valuetext"));
            Assert.Equal("X5", Text("win"));

            Assert.Throws<ArgumentException>(() => Load("<data><properties><property name=\"Text\" value=\"1\"/><property name=\"Text\" value=\"2\"/></properties></data>"));
        }

        private static IExecuteContainer Load(string xml)
        {
            var container = ExecuteFactory.CreateContainer(ExecuteType.ComponentAction);
            container.Load(Parse(xml));
            container.IsInitial = true;
            return container;
        }

        private SceneObject Item(string id)
        {
            return _scene.FindById<SceneObject>(id);
        }

        private string Text(string path)
        {
            SceneObject found = _scene;
            foreach (var id in path.Split('.'))
            {
                found = found.FindById<SceneObject>(id);
            }
            return ((TextSceneObject)found).Text;
        }

        private void Pulse(int milliseconds)
        {
            _game.Update(new GameTime(TimeSpan.Zero, TimeSpan.FromMilliseconds(milliseconds)));
        }

        private static XmlNode Parse(string xml)
        {
            using (var document = Xml.Load(new MemoryStream(Encoding.UTF8.GetBytes(xml))))
            {
                return document.Root;
            }
        }

        /// <summary>
        /// No device here: every platform member answers null.
        /// </summary>
        public class NoPlatform : DispatchProxy
        {
            protected override object Invoke(MethodInfo targetMethod, object[] args)
            {
                return null;
            }
        }
    }
}
