/*
 * Runs a scripted minigame on Monosyne scenes: it loads and swaps scenes, drives buttons, states,
 * texts and sounds, and routes player choices to registered handlers. ChangeScene has to run
 * first, because ActivateSingleChoice, AddToCurrentScene, ChangeState and ChangeText look objects
 * up in CurrentScene. Preload builds scene objects ahead of time, and ChangeScene takes each one
 * out once and disposes the scene it replaces. Choices leave through SendRequest, which Restore
 * swaps for a replayer of stored responses. Sounds stay cached by evaluated name until StopSounds
 * disposes them.
 */
using System;
using System.Collections.Generic;
using ValvoRix.Infrastructure.Sound;
using Evtero;
using Evtero.Actions;
using Evtero.Audio;
using Evtero.AudioPlayers;
using Evtero.Content;
using Evtero.Events;
using Evtero.Scene;
using Evtero.SceneV2;
using Evtero.SceneV2.Resource;
using Evtero.SceneV2.Widgets;
using Evtero.States;
using Plugin.Common.Minigame.Fluent.Core;
using Plugin.Common.Minigame.Fluent.Core.Data;
using Plugin.Common.Minigame.Fluent.Core.Engine;
using Plugin.MiniGame;
using MiniGame.Windows.MiniGame.Fluent;
using System.Linq;
using IO = System.IO;
using FluentCoreUTils = Plugin.Utils;
using Sound = ValvoRix.Infrastructure.Sound.Sound;
using Slots.Common;

namespace Plugin.Common.Minigame.Fluent
{
    /// <summary>
    /// Scripted minigame engine over Monosyne scenes; owns the current scene, preloaded scenes and
    /// loaded sounds, and releases them in Dispose.
    /// </summary>
    public class MonosyneEngine : BaseFluentEngine, IFluentEngine, IDisposable
    {
        /// <summary>
        /// Keyed by the resource name from ScenesDefiner.Eval, the same key ChangeScene looks up.
        /// Preload uses Add, so preloading one scene twice before it is shown throws.
        /// </summary>
        private readonly Dictionary<string, SceneObject> preloadedSceneObjects = new Dictionary<string, SceneObject>();
        /// <summary>
        /// Filled by PlaySound and emptied by StopSounds, which runs on every script finish and in
        /// Dispose.
        /// </summary>
        private readonly Dictionary<string, Sound> sounds = new Dictionary<string, Sound>();
        private readonly SlotsGame game;
        private readonly IContentManager contentManager;
        private readonly ISoundManager soundManager;
        private readonly SceneBuilder builder;
        /// <summary>
        /// The parent the current scene is attached to and detached from. This class never disposes
        /// it.
        /// </summary>
        private readonly SceneObject rootScene;

        /// <summary>
        /// During restore, this is the LocalSelection that the next automatic click uses. The
        /// replaying sender moves it forward after each answer.
        /// </summary>
        private int restoredChoiceIndex;
        /// <summary>
        /// Each ActivateSingleChoice raises this counter. Click handlers stay attached to their
        /// buttons, so older handlers compare their captured value against it and return.
        /// </summary>
        private int choiceActivation;

        public MonosyneEngine(IFluentMiniGame miniGame, SlotsGame game, SceneObject rootScene, IContentManager contentManager, ISoundManager soundManager)
            : base(miniGame)
        {
            this.game = game;
            this.contentManager = contentManager;
            this.soundManager = soundManager;
            this.rootScene = rootScene;
            builder = new SceneBuilder(game, contentManager);
            // Each finish of the script disposes all loaded sounds and clears the cache.
            OnFinish += x => StopSounds();
            miniGame.DefineBehaviour(this);
        }

        public bool IsInRestore { get; private set; }

        public Action<int, Action<ServerResponse>> SendRequest { get; set; }

        public SceneObject CurrentScene { get; private set; }

        /// <summary>
        /// Replays stored responses: each request the script makes is answered from the list in
        /// order, and the last one restores the real sender and ends restore mode. Requests beyond
        /// the list get no answer.
        /// </summary>
        public override void Restore(IEnumerable<ServerResponse> responses)
        {
            var storedResponses = responses.ToArray();
            base.Restore(storedResponses);

            IsInRestore = true;

            // Kept so the real sender can be put back once the stored responses run out.
            var sender = SendRequest;
            var currentResponseIndex = -1;
            // Indexes the first stored response, so an empty response list throws here.
            restoredChoiceIndex = storedResponses[0].LocalSelection;

            // Trace with three stored responses: request 1 gets response 0 and the next selection
            // comes from response 1. Request 2 gets response 1, with the selection from response
            // 2. Request 3 puts the real sender back and clears IsInRestore before getting
            // response 2, so any request made in that callback goes to the real sender.
            SendRequest = (i, action) =>
                          {
                              if (++currentResponseIndex < storedResponses.Length)
                              {
                                  if (currentResponseIndex == storedResponses.Length - 1)
                                  {
                                      SendRequest = sender;
                                      IsInRestore = false;
                                  }

                                  if (currentResponseIndex + 1 < storedResponses.Length)
                                  {
                                      restoredChoiceIndex = storedResponses[currentResponseIndex + 1].LocalSelection;
                                  }

                                  action(storedResponses[currentResponseIndex]);
                            }
                          };

            // The script starts only after the replaying sender is in place, so its first choice
            // is answered from storage.
            Start();
        }

        public void Preload(string sceneName)
        {
            var resourceName = ScenesDefiner.Eval(sceneName);
            var scene = contentManager.Load<SceneResource>(resourceName);
            var sceneObject = builder.BuildSceneObject<SceneObject>("root", scene);
            // Initialized here; ChangeScene does not initialize a preloaded object again.
            sceneObject.Initialize();
            preloadedSceneObjects.Add(resourceName, sceneObject);
        }

        public void ActivateSingleChoice(string name)
        {
            // Every button in the scene is disabled first, so only the buttons of this choice can
            // be touched.
            foreach (var button in CurrentScene.FindByType<Button>())
            {
                button.IsTouchable = false;
            }

            var buttons = GetSceneObjects<Button>(name);
            // Ids are captured once per activation. Example: ids a, b, c and a click on index 1
            // report ChoosenItem b, index 1 and OtherItems a, c. Except also drops repeated ids.
            var ids = buttons.Select(x => x.Id.ToString()).ToArray();
            var activation = ++choiceActivation;

            for (var i = 0; i < buttons.Length; i++)
            {
                // The for variable is shared across iterations, so each closure needs its own copy
                // of the index.
                var index = i;
                buttons[index].IsTouchable = true;
                // Posting "up" puts each enabled button into its touchable state.
                buttons[index].StateMachine.PostEvent(new ParamEvent<FastString>("up"));

                // Handlers are added on each activation and never removed, and the activation
                // check keeps only the newest set live.
                buttons[index].Clicked += () =>
                                          {
                                              if (activation != choiceActivation)
                                              {
                                                  return;
                                              }

                                              // disable buttons from further double clicking
                                              foreach (var button in buttons)
                                              {
                                                  button.IsTouchable = false;
                                              }

                                              // Both handlers are optional and looked up by choice
                                              // name. The choice handler runs before the request
                                              // is sent.
                                              if (ChoiceHandlers.ContainsKey(name))
                                              {
                                                  var handler = ChoiceHandlers[name];
                                                  handler(new Core.Data.Choice
                                                          {
                                                              ChoosenItem = ids[index],
                                                              ChoosenItemIndex = index,
                                                              OtherItems = ids.Except(new[] {ids[index]}).ToArray()
                                                          });
                                              }

                                              if (ResponceHandlers.ContainsKey(name))
                                              {
                                                  var handler = ResponceHandlers[name];
                                                  // The index is the button's position in this
                                                  // choice's list, not its Id.
                                                  SendRequest(index, handler);
                                              }
                                          };
            }

            // During restore the choice is clicked automatically with the stored selection, which
            // must be a valid button index.
            if (IsInRestore)
            {
                buttons[restoredChoiceIndex].DoClick();
            }
        }

        /// <summary>
        /// Assumes a scene was set with ChangeScene; otherwise CurrentScene is null here.
        /// </summary>
        public void Dispose()
        {
            StopSounds();
            rootScene.RemoveChild(CurrentScene);
            CurrentScene.Deinitialize();
            CurrentScene.Dispose();
        }

        public void ChangeScene(string sceneName)
        {
            // The first call has no scene to release.
            if (CurrentScene != null)
            {
                rootScene.RemoveChild(CurrentScene);
                CurrentScene.Deinitialize();
                CurrentScene.Dispose();
            }

            var resourceName = ScenesDefiner.Eval(sceneName);
            // A preloaded object leaves the cache, so a later ChangeScene to the same scene builds
            // a fresh object.
            if (preloadedSceneObjects.ContainsKey(resourceName))
            {
                CurrentScene = preloadedSceneObjects[resourceName];
                preloadedSceneObjects.Remove(resourceName);
            }
            else
            {
                var scene = contentManager.Load<SceneResource>(resourceName);
                CurrentScene = builder.BuildSceneObject<SceneObject>("root", scene);
                CurrentScene.Initialize();
            }

            // Centering and the coordinate fix apply to preloaded and freshly built scenes alike,
            // before the scene is attached.
            FluentCoreUTils.CenterScene(CurrentScene, game);
            Utils.FixSlotCoordinateSystemPosition(CurrentScene);
            rootScene.AddChild(CurrentScene);
        }

        public void AddToCurrentScene(string sceneObject)
        {
            // The object comes from its area's scene resource rather than the current scene's
            // resource.
            CurrentScene.AddChild(BuildSceneObject(sceneObject));
        }

        public IOnDoneInvoker ChangeState(string name, params string[] states)
        {
            var objects = GetSceneObjects<SceneObject>(name);
            // Despite its name, this flag is true when a single state is applied to all found
            // objects.
            var multipleObjects = states.Length == 1;

            // With more than one state, objects and states pair up by position. Example: three
            // objects need exactly three states.
            if (!multipleObjects &&
                objects.Count() != states.Count())
            {
                throw new ArgumentException("Founded SceneObjects and States arrays have a different number of elements");
            }

            var invoker = new Invoker();
            // Completion is counted against the number of states, so with a single state and
            // several objects the invoker fires after the first object finishes.
            var count = states.Length;
            var completed = 0;

            var i = 0;
            foreach (var sceneObject in objects)
            {
                // Example: objects x and y with states ("open") both get "open". With ("open", "")
                // x gets "open" and y counts as done at once.
                var state = multipleObjects ? states[0] : states[i++];

                // Empty states count as done immediately without any transition.
                if (string.IsNullOrEmpty(state))
                {
                    // When every state is empty, the invoker fires before ChangeState returns.
                    if (++completed == count)
                    {
                        invoker.Invoke();
                    }

                    continue;
                }
            
                state = StatesDefiner.Eval(state);

                // EnterAction executes at the first line available, but STATE event fires a bit later, so its safe to subscribe to EnterAction
                sceneObject.StateMachine.FindStateById<State>(state).EnterAction.Done += () =>
                                                                                  {
                                                                                      if (++completed == count)
                                                                                      {
                                                                                          invoker.Invoke();
                                                                                      }
                                                                                  };

                // The event is posted after the Done handler is attached, so the transition cannot
                // finish unobserved.
                sceneObject.StateMachine.PostEvent(new ParamEvent<FastString>(state));
            }

            return invoker;
        }

        public IOnDoneInvoker ChangeText(string name, params string[] text)
        {
            var objects = GetSceneObjects<SceneObject>(name);
            var objectsCount = objects.Count();
            // Uses the same rule as ChangeState: one text goes to all objects, otherwise the
            // counts must match.
            var multipleObjects = text.Length == 1;

            if (!multipleObjects && objectsCount != text.Count())
            {
                throw new ArgumentException("Founded SceneObjects and Text arrays have a different number of elements");
            }

            var i = 0;
            foreach (var sceneObject in objects)
            {
                // The text goes to the object itself when it is a text label, and to every text
                // label beneath it.
                var currentText = multipleObjects ? text[0] : text[i++];
                var textLabel = sceneObject as TextSceneObject;
                if (textLabel != null)
                {
                    textLabel.Text = currentText;
                }

                foreach (var label in sceneObject.FindByType<TextSceneObject>())
                {
                    label.Text = currentText;
                }
            }

            // Texts are set synchronously, and the returned invoker wraps no sound.
            return new MonosyneOnDoneInvoker();
        }

        public IOnDoneInvoker PlaySound(string name, bool loop = false)
        {
            // Sounds are cached by evaluated name; a cached sound is replayed and the loop flag is
            // ignored for it.
            lock (sounds)
            {
                // An empty name plays nothing, caches nothing and returns an invoker with no
                // sound.
                if (String.IsNullOrEmpty(name))
                {
                    return new MonosyneOnDoneInvoker();
                }

                var soundName = SoundsDefiner.Eval(name);

                if (sounds.ContainsKey(soundName))
                {
                    sounds[soundName].Play();
                    return new MonosyneOnDoneInvoker(sounds[soundName]);
                }

                var sound = new Sound(contentManager.Load<SoundResource>(soundName),
                                      new SoundPlayer(game.Platform, contentManager.Load<SoundResource>(soundName)));
                sounds.Add(soundName, sound);
                var invoker = new MonosyneOnDoneInvoker(sound);
                // Looped is set only when the sound is first created, and a cached sound keeps its
                // first value.
                sound.Looped = loop;
                sound.Play();
                return invoker;
            }
        }

        public void StopSound(string name)
        {
            var soundName = SoundsDefiner.Eval(name);

            // Names that were never played, or were cleared by StopSounds, are ignored.
            if (!sounds.ContainsKey(soundName))
            {
                return;
            }

            // Stop keeps the sound cached, unlike StopSounds.
            sounds[soundName].Stop();
        }

        /// <summary>
        /// Disposes and forgets every sound, so later PlaySound calls reload them.
        /// </summary>
        public void StopSounds()
        {
            foreach (var sound in sounds)
            {
                sound.Value.Dispose();
            }

            sounds.Clear();
        }

        private SceneObject BuildSceneObject(string sceneObject)
        {
            var resourceId = SceneObjectsDefiner.Eval(sceneObject);
            // First throws when the object has no area.
            var areaName = SceneObjectsDefiner.AreasFor(sceneObject).First();
            var sceneName = ScenesDefiner.Eval(areaName);
            var scene = contentManager.Load<SceneResource>(sceneName);
            var obj = builder.BuildSceneObject<SceneObject>(resourceId, scene);
            // Added objects draw above everything else in the scene.
            obj.DrawOrder = int.MaxValue;
            obj.Initialize();

            obj.StateMachine.PostEvent(new ParamEvent<FastString>("default"));

            return obj;
        }

        /// <summary>
        /// Collects objects whose ids fill the pattern with 0, 1, 2 and so on until the object
        /// found matches the one looked up by the unformatted pattern. If that object is never
        /// reached, the loop does not end.
        /// </summary>
        private T[] GetSceneObjects<T>(string name, T root = null)
            where T : SceneObject
        {
            var node = root ?? CurrentScene;
            // ChoicesDefiner maps choice names. When it returns the name unchanged, the name is
            // treated as a scene object instead.
            var objectName = ChoicesDefiner.Eval(name);

            // child SceneObjects have no area prefixes
            if (objectName == name)
            {
                objectName = SceneObjectsDefiner.Eval(name);
            }
            var result = new List<T>();
            // This object is the stop marker. Example: with btn0 to btn2 present and the
            // unformatted lookup returning btn2, the result is btn0, btn1, btn2. Missing indexes
            // in between are skipped. If this lookup is null, the loop stops at the first index
            // with no object, which can leave the result empty.
            T obj = node.FindById<T>(objectName);
            T prevObj = null;
            int i = 0;
            do
            {
                prevObj = node.FindById<T>(String.Format(objectName, i));
                if (prevObj != null)
                {
                    result.Add(prevObj);
                }
                ++i;
            } while (prevObj != obj);
            return result.ToArray();
        }
    }
}
