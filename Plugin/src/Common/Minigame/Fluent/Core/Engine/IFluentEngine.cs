/*
 * Contract for a scripted minigame engine. Events report start, finish and restore, and callbacks
 * are registered by choice name for user choices and for server responses. Scene, state, text and
 * sound commands are issued by name. State, text and sound commands return an IOnDoneInvoker so
 * that a follow-up action can be attached with Then.
 */
using System;
using System.Collections.Generic;
using Plugin.Common.Minigame.Fluent.Core.Data;
using Plugin.MiniGame;

namespace Plugin.Common.Minigame.Fluent.Core.Engine
{
    public interface IFluentEngine : IDisposable
    {
        event Action OnStart;
        event Action<FinishResult> OnFinish;
        event Action<IEnumerable<ServerResponse>> OnRestore; 

        bool IsInRestore { get; }

        void OnChoice(string choiceName, Action<Choice> action);
        void OnResponseFor(string choiceName, Action<ServerResponse> action);

        void Start();
        void Restore(IEnumerable<ServerResponse> responses);
        void Finish(FinishResult finishResult);

        void Preload(string sceneName);
        void ChangeScene(string scene);
        void AddToCurrentScene(string sceneObject);

        void ActivateSingleChoice(string name);

        IOnDoneInvoker ChangeState(string name, params string[] states);
        IOnDoneInvoker ChangeText(string name, params string[] text);

        IOnDoneInvoker PlaySound(string name, bool loop = false);
        void StopSound(string name);
        void StopSounds();
    }

    /// <summary>
    /// Then returns another IOnDoneInvoker, so calls can chain as in PlaySound(a).Then(x).Then(y).
    /// </summary>
    public interface IOnDoneInvoker
    {
        IOnDoneInvoker Then(Action action);
    }
}
