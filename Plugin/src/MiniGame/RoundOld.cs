/*
 * Drives one round: configuration is taken at construction, and Load attaches a scene, aligns it,
 * runs the init script and builds the button and touch components, which stay disabled until
 * Start. Incoming messages go to every component and then to the executer method named after the
 * message result. The executer's end notifications become OnEnded and OnFihished for the mini
 * game, and user touches become OnSendMessage for background rounds or OnFihished for the others.
 * Unload releases the scene and event hookups, and Dispose also releases the executer and
 * components.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using MinigameEngine.Core;
using MinigameEngine.Core.Messaging;
using MinigameEngine.Infrastructure.Configuration;
using MinigameEngine.Infrastructure.Enums;
using MinigameEngine.Infrastructure.Executor;
using MinigameEngine.Infrastructure.Interface;
using MinigameEngine.Infrastructure.Messaging;
using Evtero.Content;
using Evtero.Scene;

namespace Plugin.MiniGame
{
    [Obsolete("Old Engine Do not use. Only for BunnyBarn support.")]
    public class RoundOld : EventBaseEntity, IRound
    {
        /// <summary>
        /// Executer method run at load; OnExecuteEnded ignores its end.
        /// </summary>
        private const string InitExecuteMethodName = "InitRound";

        private List<IRoundComponent> _components;

        private IButtonsComponent _buttonsComponent;

        /// <summary>
        /// Null when the configuration has no execute section; every use checks for that.
        /// </summary>
        private MiniGameExecute _executer;

        private readonly IEnumerable<ComponentConfiguration> _componentConfigurations;

        /// <summary>
        /// Last message passed to ProceedMessage, reported in OnFihished when its execution ends.
        /// </summary>
        private IRoundMessage _roundMessage;

        public bool Jump { get; set; }

        public new event EventHandler OnEnded;
        /// <summary>
        /// Started with an empty handler so raising these two events always has at least one
        /// target.
        /// </summary>
        public new event EventHandler<IGameMessage> OnFihished = (a, b) => {};
        public new event EventHandler<IGameMessage> OnSendMessage = (a, b) => {};

        private readonly ICommonService _commonService;
        private readonly IResourceManager _resourceManager;

        public RoundOld(RoundConfiguration roundConfiguration, 
            ICommonService service, 
            IResourceManager resourceManager)
        {
            _componentConfigurations = roundConfiguration.Components;
            _commonService = service;
            _resourceManager = resourceManager;
            Name = roundConfiguration.Name;
            Type = roundConfiguration.Type;
            SceneFile = roundConfiguration.Scene;
            Return = roundConfiguration.Returns;
            SceneAlign = roundConfiguration.SceneAlign;
            DimPercent = roundConfiguration.DimPercent;

            if (roundConfiguration.ExecuteSection != null)
            {
                _executer = new MiniGameExecute(roundConfiguration.ExecuteSection);
                // The sound flag is static, so any round with an execute section turns it on for
                // all.
                MiniGameExecute.IsSoundEnabled = true;
            }
        }

        public RoundType Type { get; private set; }

        public IContentManager RoundContentManager { get; private set; }

        public string Name { get; private set; }

        public string SceneFile { get; private set; }

        public SceneObject Scene { get; private set; }

        public SceneAlign SceneAlign { get; private set; }

        public RoundReturn Return { get; private set; }

        public bool IsStarted { get; private set; }

        public double DimPercent { get; private set; }

        public void Load(SceneObject roundScene, IRoundMessage message)
        {
            // Clears the shared executes for this round name before the init script runs.
            SharedExecutes.Instance.ClearUnused(Name);
            Scene = roundScene;
            CenterScene(roundScene);

            // On first load _components is still null, so the init message reaches only the
            // executer; Scene must be set first because Execute passes it.
            Execute(InitExecuteMethodName, message);

            _components = CreateComponents(roundScene);
            // Single throws unless exactly one buttons component was created.
            _buttonsComponent = _components.OfType<IButtonsComponent>().Single();
            _buttonsComponent.OnTouch += OnUserTouch;

            if (_executer != null)
            {
                _executer.OnExecuteEnded += OnExecuteEnded;
            }

            // Components stay disabled until Start, which MiniGameOld skips during a restore.
            EnableComponents(false);
        }

        public void Unload()
        {
            // Leaves _components and IsStarted as they are; Dispose handles the components.
            if (Scene != null)
            {
                Scene.Dispose();
                Scene = null;
            }

            if (RoundContentManager != null)
            {
                RoundContentManager.Dispose();
                RoundContentManager = null;
            }

            if (_executer != null)
            {
                _executer.OnExecuteEnded -= OnExecuteEnded;
            }

            if (_buttonsComponent != null)
            {
                _buttonsComponent.OnTouch -= OnUserTouch;
            }
        }

        public void ProceedMessage(IRoundMessage message)
        {
            if (message == null)
            {
                return;
            }

            _roundMessage = message;
            // The method name is the result's enum name, e.g. a result of Win runs the executer
            // method named Win.
            Execute(message.Result.ToString(), message);
        }

        private void OnExecuteEnded(object sender, ExecuteArgs e)
        {
            // Ends of the start animation and the init script are not reported.
            if (e.Element.Equals("StartAnimation") || e.Element.Equals(InitExecuteMethodName))
            {
                return;
            }
            
            if (e.Element.Equals("FinishAnimation"))
            {
                // FinishAnimation raises OnEnded and then also OnFihished below.
                RaiseEvent(OnEnded, EventArgs.Empty);
            }

            RaiseEvent(OnFihished, new GameMessage {RoundMessage = _roundMessage});
        }

        public void Start()
        {
            EnableComponents(true);
            IsStarted = true;
        }

        public void PlayFinishAnimation()
        {
            // When there is no executer or it does not run the method, OnEnded is raised at once
            // so the mini game still releases the round.
            if (!Execute("FinishAnimation", RoundMessageOld.Empty))
            {
                RaiseEvent(OnEnded, EventArgs.Empty);
            }
        }

        public void PlayFinishAnimation(IRoundMessage message)
        {
            PlayFinishAnimation();
        }

        public void PlayStartAnimation(IRoundMessage message)
        {
            Execute("StartAnimation", message);
        }

        public SelectionInfo GetSelectionInfo()
        {
            return _buttonsComponent != null ? _buttonsComponent.GetSelectionInfo() : null;
        }

        public void Pause()
        {
            // Unlike Stop, this clears IsStarted, so MiniGameOld may start the round again after a
            // replay.
            EnableComponents(false);
            IsStarted = false;
        }

        public void Stop(bool b)
        {
            // Disables input and cleans up the executer but keeps the scene; IsStarted is
            // unchanged.
            EnableComponents(false);
            if (_executer != null)
            {
                _executer.CleanUp(false);
            }
        }

        public void Dispose()
        {
            Unload();
            if (_executer != null)
            {
                _executer.Dispose();
                _executer = null;
            }
            if (_components != null)
            {
                foreach (var component in _components)
                {
                    component.Dispose();
                }

                _components.Clear();
            }
        }

        private void OnUserTouch(object sender, SelectionEventArgs args)
        {
            // Background rounds report each touch and keep running; other rounds finish on the
            // touch.
            if (Type == RoundType.Background)
            {
                RaiseEvent(OnSendMessage, new GameMessage { SelectionArgs = args });
            }
            else
            {
                RaiseEvent(OnFihished, GetFinishResult());
            }
        }

        private IGameMessage GetFinishResult()
        {
            var result = new GameMessage();
            // SingleOrDefault throws if more than one share component exists; with none, the
            // message keeps its default IsShare.
            var shareComponent = _components.OfType<IShareComponent>().SingleOrDefault();
            if (shareComponent != null)
            {
                result.IsShare = shareComponent.IsShare;
            }
            return result;
        }

        private bool Execute(string method, IRoundMessage message)
        {
            if (_components != null)
            {
                foreach (var component in _components)
                {
                    // Components receive the message before the executer; the result is false
                    // without an executer.
                    component.ProceedMessage(message);
                }
            }

            return _executer != null && _executer.Execute(Scene, method, message);
        }

        private List<IRoundComponent> CreateComponents(SceneObject scene)
        {
            var result = new List<IRoundComponent>();
            foreach (var configuration in _componentConfigurations)
            {
                // Only button and touch configurations produce components; all others are skipped.
                if (configuration.Type == ComponentType.Button ||
                    configuration.Type == ComponentType.Touch)
                {
                    // Uses the Scene property, which Load sets before calling this.
                    var factory = new CustomTouchableFactory(Scene, _resourceManager);
                    result.Add(factory.Create(configuration)); 
                }
            }

            return result;
        }

        private void EnableComponents(bool enable)
        {
            // Null before the first Load, so this does nothing then.
            if (_components != null && _components.Any())
            {
                foreach (var component in _components)
                {
                    component.Enable = enable;
                }
            }
        }

        private void CenterScene(SceneObject roundScene)
        {
            // AutoAlign leaves the position alone and any unlisted value throws;
            // FixSlotCoordinateSystemPosition runs after every handled case.
            switch (SceneAlign)
            {
                case SceneAlign.AfterCenterPosition:
                    _commonService.CenterSceneFullPosition(roundScene, roundScene.Game);
                    break;
                case SceneAlign.Center:
                    _commonService.CenterScene(roundScene, roundScene.Game);
                    break;
                case SceneAlign.AutoAlign:
                    break;
                default:
                    throw new ArgumentOutOfRangeException();
            }

            _commonService.FixSlotCoordinateSystemPosition(roundScene);
        }
    }
}
