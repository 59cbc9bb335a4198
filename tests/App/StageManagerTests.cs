/*
 * Checks which stage the app's StageManager loads after each stage result, using a fake
 * IStageFactory whose stages are driven by a StageScript. Each stage is a subclass of a real app
 * stage, made without running its constructor. On load it records itself and its parameters, and
 * on run it completes with the next scripted result built from those parameters. When the queue is
 * empty the run completes the script's Done task instead; Run waits up to 30 seconds for it,
 * disposes the manager and returns the recorded parameters.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using BrivaRix.Common;
using BrivaRix.Common.Stages;
using BrivaRix.Common.Stages.Lobby;
using BrivaRix.Common.Stages.Plugin;
using BrivaRix.Common.Stages.PreLobby;
using BrivaRix.Common.Stages.Slot;
using BrivaRix.Common.Stages.Transitions.Manager;
using Slots.Common;
using Slots.Common.Lobby.Model.Games;
using SlotsCommonTests.Services;
using Xunit;

namespace AppTests
{
    /// <summary>
    /// A stage manager of its own in the started app (it switches on the game thread), over a factory
    /// whose stages are scripted: each records what it was loaded with and, when run, ends with the
    /// next result of the script.
    /// </summary>
    [Collection("App")]
    public class StageManagerTests
    {
        /// <summary>
        /// xUnit makes a new instance per test, so each test gets a fresh script, session and pair
        /// of preloaders.
        /// </summary>
        private readonly StageScript _script = new StageScript();
        private readonly GameSession _session = new GameSession(new TestDeviceInfo());
        /// <summary>
        /// The preloaders are only returned by the factory and compared by reference, so their
        /// constructors are skipped.
        /// </summary>
        private readonly LobbyPreloader _lobbyPreloader = (LobbyPreloader)RuntimeHelpers.GetUninitializedObject(typeof(LobbyPreloader));
        private readonly PluginPreloader _pluginPreloader = (PluginPreloader)RuntimeHelpers.GetUninitializedObject(typeof(PluginPreloader));

        /// <summary>
        /// Each argument builds the result of one stage run, in order; the returned list holds the
        /// parameters of each loaded stage, index-aligned with _script.Stages.
        /// </summary>
        private async Task<List<StageParamsBase>> Run(params Func<StageParamsBase, StageResultBase>[] results)
        {
            _script.Results = new Queue<Func<StageParamsBase, StageResultBase>>(results);
            // Answers factory calls by method name: each stage method makes a new scripted stage,
            // the preloader methods return the shared instances, and the transition list is empty.
            var factory = Fake<IStageFactory>.Of((method, args) =>
            {
                switch (method.Name)
                {
                    case "PreLobbyStage": return _script.Make<ScriptedPreLobby>();
                    case "LobbyStage": return _script.Make<ScriptedLobby>();
                    case "SlotStage": return _script.Make<ScriptedSlot>();
                    case "PluginStage": return _script.Make<ScriptedPlugin>();
                    case "LobbyPreloader": return _lobbyPreloader;
                    case "PluginPreloader": return _pluginPreloader;
                    case "GetStageTransitions": return new TransitionBase[0];
                    default: return null;
                }
            });
            var manager = new StageManager(factory, Static.Get<SpecialAssetsSwitcher>(), Static.Get<BrivaRix.Common.FeaturesChecker.FeaturesChecker>(), _session);
            // The first stage is loaded from here, and every later stage follows from stage
            // completions, so the test then waits for the script to end.
            await manager.ReloadGame();
            var done = _script.Done.Task;
            // WhenAny returns the done task only if the script ended within 30 seconds; otherwise
            // it returns the delay and the assertion fails.
            Assert.Same(done, await Task.WhenAny(done, Task.Delay(TimeSpan.FromSeconds(30))));
            manager.Dispose();
            return _script.Loaded;
        }

        /// <summary>
        /// The results that the app's own stages end with are internal to the app layer: made by name.
        /// </summary>
        private static StageResultBase Result(string name, params object[] args)
        {
            // Finds the type by full name in StageManager's assembly, throwing if it is absent,
            // and calls the constructor matching args; "Lobby.LogoutStageResult" becomes
            // BrivaRix.Common.Stages.Lobby.LogoutStageResult.
            return (StageResultBase)Activator.CreateInstance(typeof(StageManager).Assembly.GetType("BrivaRix.Common.Stages." + name, true), args);
        }

        [Fact]
        public async Task EachStageResultLeadsToItsNextStage()
        {
            // Only the ids are set, since the checks below compare these objects by reference.
            var slot = new GameSubType { gameSubTypeId = 7 };
            var plugin = new GameSubType { gameSubTypeId = 8 };

            // Seven results give eight stages: the eighth stage is loaded, finds the queue empty
            // and ends the script.
            var loaded = await Run(
                p => new PreLobbyStageResult((PreLobbyStageParams)p),
                p => Result("Lobby.StartSlotStageResult", slot, 100L),
                p => Result("Plugin.BackToLobbyPluginStageResult"),
                p => Result("Lobby.StartPluginStageResult", plugin, 50L),
                p => Result("Lobby.LogoutStageResult", PreLobbyStageParams.OpenMode.ForceSocialNetworkLogin, ReloginTarget.Slot),
                p => new PrelobbyFailedStageResult((PreLobbyStageParams)p),
                p => new PreLobbyStageResult((PreLobbyStageParams)p));

            // Names have the Scripted prefix removed, so ScriptedLobby becomes Lobby.
            Assert.Equal(new[] { "PreLobby", "Lobby", "Slot", "Lobby", "Plugin", "PreLobby", "PreLobby", "Plugin" },
                _script.Stages.Select(s => s.GetType().Name.Replace("Scripted", "")));
            var start = (PreLobbyStageParams)loaded[0];
            // The first pre-lobby targets the lobby through the lobby preloader.
            Assert.IsType<LobbyStageTargetPath>(start.Target);
            Assert.Same(_lobbyPreloader, start.Preloader);
            var inSlot = (SlotStageParams)loaded[2];
            Assert.Same(slot, inSlot.GameInfo);
            // The total bet given to StartSlotStageResult, 100, reaches the slot stage's
            // parameters.
            Assert.Equal(100L, inSlot.InitialTotalBet);
            Assert.Same(plugin, ((PluginStageParams)loaded[4]).GameInfo);
            // Logging out of a game logs in again into that game, through the game's preloader.
            var relogin = (PreLobbyStageParams)loaded[5];
            Assert.Equal(PreLobbyStageParams.OpenMode.ForceSocialNetworkLogin, relogin.OpenModeType);
            Assert.Same(_pluginPreloader, relogin.Preloader);
            Assert.Same(plugin, Assert.IsType<PluginStageTargetPath>(relogin.Target).Game);
            // A failed pre-lobby is retried with its own parameters.
            Assert.Same(relogin, loaded[6]);
            var reopened = (PluginStageParams)loaded[7];
            Assert.Same(plugin, reopened.GameInfo);
            // The plugin reopened after login starts with a total bet of 0, not the 50 it was
            // first given.
            Assert.Equal(0L, reopened.InitialTotalBet);
        }

        [Fact]
        public async Task ALockedGameAndALogoutFromTheLobbyBothLeadToTheLobby()
        {
            // Its level requirement is five above the session's current level.
            var locked = new GameSubType { gameSubTypeId = 9, levelTypeId = _session.CurrentLevel + 5 };

            // Five results give six stages: the slot's logout leads to a pre-lobby and then the
            // lobby, and the lobby's logout leads to a final pre-lobby.
            var loaded = await Run(
                p => new PreLobbyStageResult((PreLobbyStageParams)p),
                p => Result("Lobby.StartSlotStageResult", locked, 0L),
                p => Result("Lobby.LogoutStageResult", PreLobbyStageParams.OpenMode.ApplicationStart, ReloginTarget.Slot),
                p => new PreLobbyStageResult((PreLobbyStageParams)p),
                p => Result("Lobby.LogoutStageResult", PreLobbyStageParams.OpenMode.ApplicationStart, ReloginTarget.Slot));

            Assert.Equal(new[] { "PreLobby", "Lobby", "Slot", "PreLobby", "Lobby", "PreLobby" },
                _script.Stages.Select(s => s.GetType().Name.Replace("Scripted", "")));
            // The pre-lobby after the slot's logout targets the locked slot, yet the stage list
            // shows a Lobby, not a Slot, follows it.
            Assert.Same(locked, Assert.IsType<SlotStageTargetPath>(((PreLobbyStageParams)loaded[3]).Target).Game);
            // The logout from the lobby asks for ReloginTarget.Slot but still gets a lobby target
            // and the lobby preloader.
            var fromLobby = (PreLobbyStageParams)loaded[5];
            Assert.IsType<LobbyStageTargetPath>(fromLobby.Target);
            Assert.Same(_lobbyPreloader, fromLobby.Preloader);
        }
    }

    /// <summary>
    /// The script of the stages: each loaded stage is recorded; each run takes the next result
    /// (made from the stage's parameters) or, when none is left, keeps running and ends the script.
    /// </summary>
    internal sealed class StageScript
    {
        /// <summary>
        /// Load appends to both lists together, so Stages and Loaded always stay index-aligned.
        /// </summary>
        public readonly List<StageBase> Stages = new List<StageBase>();
        public readonly List<StageParamsBase> Loaded = new List<StageParamsBase>();
        /// <summary>
        /// Continuations run asynchronously, so completing this from a stage's run does not run the
        /// test's waiting code inline on that stage's thread.
        /// </summary>
        public readonly TaskCompletionSource<bool> Done = new TaskCompletionSource<bool>(TaskCreationOptions.RunContinuationsAsynchronously);
        /// <summary>
        /// Set by StageManagerTests.Run before the manager starts; each stage run dequeues one
        /// entry.
        /// </summary>
        public Queue<Func<StageParamsBase, StageResultBase>> Results;

        /// <summary>
        /// A stage of the real type made without its constructor (its dependencies are the whole app).
        /// </summary>
        public T Make<T>() where T : StageBase, IScripted
        {
            var stage = (T)RuntimeHelpers.GetUninitializedObject(typeof(T));
            // Set right after creation because no constructor ran; every override reaches the
            // script through this property.
            stage.Script = this;
            return stage;
        }

        public void Load(StageBase stage, StageParamsBase parameters)
        {
            Stages.Add(stage);
            Loaded.Add(parameters);
        }

        public void Run(StageParamsBase parameters, Action<StageResultBase> complete)
        {
            // When the queue is empty the stage is never completed, so the manager stays on it;
            // TrySetResult also keeps a repeated run from throwing.
            if (Results.Count == 0)
            {
                Done.TrySetResult(true);
                return;
            }
            // The function receives the running stage's own parameters, so a PreLobbyStageResult
            // can be built from them.
            complete(Results.Dequeue()(parameters));
        }
    }

    /// <summary>
    /// Lets Make set the script on any of the four scripted stage classes.
    /// </summary>
    internal interface IScripted
    {
        StageScript Script { get; set; }
    }

    // The constructors below are never run: StageScript.Make skips them.
    internal class ScriptedPreLobby : PreLobbyStage, IScripted
    {
        public ScriptedPreLobby() : base(null, null, null, null, null, null, null, null, null, null, null, null, null, null, null, null)
        {
        }

        public StageScript Script { get; set; }
        /// <summary>
        /// OnLoad records the stage and OnRun passes the base class's CompleteStage as the
        /// callback; unload and dispose do nothing, so the base Dispose(bool) never runs on the
        /// uninitialized object.
        /// </summary>
        protected override void OnLoad() { Script.Load(this, Parameters); }
        protected override void OnRun() { Script.Run(Parameters, CompleteStage); }
        protected override void OnUnload() { }
        protected override void Dispose(bool disposing) { }
    }

    internal class ScriptedLobby : LobbyStage, IScripted
    {
        public ScriptedLobby() : base(null, null, null, null, null, null, null, null, null, null, null, null, null, null, null, null,
            null, null, null, null, null, null, null, null, null, null, null, null, null, null, null, null, null, null, null)
        {
        }

        public StageScript Script { get; set; }
        /// <summary>
        /// Same overrides as ScriptedPreLobby, over LobbyStage.
        /// </summary>
        protected override void OnLoad() { Script.Load(this, Parameters); }
        protected override void OnRun() { Script.Run(Parameters, CompleteStage); }
        protected override void OnUnload() { }
        protected override void Dispose(bool disposing) { }
    }

    internal class ScriptedSlot : SlotStage, IScripted
    {
        public ScriptedSlot() : base(null, null, null, null, null, null, null, null, null, null, null, null, null, null, null, null,
            null, null, null, null, null, null, null, null, null, null, null, null, null)
        {
        }

        public StageScript Script { get; set; }
        /// <summary>
        /// Same overrides as ScriptedPreLobby, over SlotStage.
        /// </summary>
        protected override void OnLoad() { Script.Load(this, Parameters); }
        protected override void OnRun() { Script.Run(Parameters, CompleteStage); }
        protected override void OnUnload() { }
        protected override void Dispose(bool disposing) { }
    }

    internal class ScriptedPlugin : PluginStage, IScripted
    {
        public ScriptedPlugin() : base(null, null, null, null, null, null, null, null, null, null, null, null, null, null, null, null,
            null, null, null, null, null, null, null, null, null, null, null, null, null, null, null)
        {
        }

        public StageScript Script { get; set; }
        /// <summary>
        /// Same overrides as ScriptedPreLobby, over PluginStage.
        /// </summary>
        protected override void OnLoad() { Script.Load(this, Parameters); }
        protected override void OnRun() { Script.Run(Parameters, CompleteStage); }
        protected override void OnUnload() { }
        protected override void Dispose(bool disposing) { }
    }
}
