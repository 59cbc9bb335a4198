/*
 * Loads scene resources per scene file, builds initialized scene objects from them, and tracks
 * which built scenes are still alive so a resource can be freed once nothing uses it. SceneHelper
 * does the loading and building, ResourceItem wraps one loaded resource with the scenes built from
 * it, and TemporaryResourceManager caches one ResourceItem per scene file. MiniGamePluginV3 is the
 * base of a bonus-game plugin: CreateAsync fetches the start response, builds the root scene,
 * reads the XML configuration and creates the minigame engine around that resource manager. User
 * selections then go through a queue to the server, and subclasses turn each response into engine
 * messages. CreateAsync must finish before Load and Start, and CreateLoadingScreen only affects
 * progress if called before CreateAsync.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Threading;
using System.Threading.Tasks;
using ValvoRix.Infrastructure.Helpers;
using Evtero;
using Evtero.Content;
using Evtero.Scene;

namespace Plugin.Common.Minigame
{
    /// <summary>
    /// Holds one SceneResource loaded from a scene file plus the SceneObjects built from it; IsUsed
    /// stays true while at least one built scene is still tracked.
    /// </summary>
    public class ResourceItem : IResource
    {
        /// <summary>
        /// Owned by this item: built in the constructor, then disposed and set to null in Dispose.
        /// </summary>
        private IContentManager _contentManager;
        private readonly Evtero.SceneV2.Resource.SceneResource _resource;
        /// <summary>
        /// Filled by Build, shrunk by Remove, emptied by Dispose.
        /// </summary>
        private readonly List<SceneObject> _scenes = new List<SceneObject>();

        public ResourceItem(Evtero.Game game, IContentManager manager, string packageName, string sceneFile)
        {
            // The composite manager must exist before LoadResource, because the resource is loaded
            // through it.
            _contentManager = CompositeContentManager.Build(game, manager, packageName);
            _resource = SceneHelper.LoadResource(_contentManager, sceneFile);
        }

        public bool IsUsed
        {
            get { return _scenes.Count > 0; }
        }

        public SceneObject Build(Evtero.Game game, string key)
        {
            // Every call builds a new scene from the same loaded resource, so two calls with the
            // same key give two tracked scenes.
            var scene = SceneHelper.BuildScene(_contentManager, game, _resource, key);
            _scenes.Add(scene);
            return scene;
        }

        public bool Remove(SceneObject sceneObject)
        {
            // Changing _scenes inside this foreach works only because the method returns right
            // after the Remove, before the enumerator moves on.
            foreach (var scene in _scenes)
            {
                if (scene.Equals(sceneObject))
                {
                    // A matching scene is disposed before it is dropped. A scene this item did not
                    // build makes the method return false and is left alone.
                    scene.Dispose();
                    _scenes.Remove(scene);
                    return true;
                }
            }
            return false;
        }
        
        /// <summary>
        /// Releases all tracked scenes, disposes the content manager once (the null check skips it
        /// on a later call) and empties the resource's object collection.
        /// </summary>
        public void Dispose()
        {
            foreach (var scene in _scenes)
            {
                scene.Release();
            }
            _scenes.Clear();
            if (_contentManager != null)
            {
                _contentManager.Dispose();
                _contentManager = null;
            }
            // _resource is readonly and never set to null, so this clear runs on every Dispose
            // call.
            _resource.Objects.Clear();
        }
    }
    public static class SceneHelper
    {
        private const string RootSceneId = "root";

        /// <summary>
        /// Loads the resource and builds it in one step; id defaults to "root".
        /// </summary>
        public static SceneObject LoadScene(IContentManager contentManager, Evtero.Game game, string sceneFile, string id = RootSceneId)
        {
            var source = LoadResource(contentManager, sceneFile);
            return BuildScene(contentManager, game, source, id);
        }

        public static Evtero.SceneV2.Resource.SceneResource LoadResource(IContentManager contentManager, string sceneFile)
        {
            return contentManager.Load<Evtero.SceneV2.Resource.SceneResource>(sceneFile);
        }

        public static SceneObject BuildScene(IContentManager contentManager, Evtero.Game game, Evtero.SceneV2.Resource.SceneResource resource, string id = RootSceneId)
        {
            // Initialize runs before returning, so callers always get a scene that is already
            // initialized.
            var scene = new Evtero.Scene.SceneBuilder(game, contentManager).BuildSceneObject<SceneObject>(id, resource);
            scene.Initialize();
            return scene;
        }
    }

    /// <summary>
    /// Caches one ResourceItem per scene file, so repeated loads of a file reuse one content
    /// manager and one loaded resource.
    /// </summary>
    public class TemporaryResourceManager : MinigameEngine.Infrastructure.Interface.IResourceManager
    {
        /// <summary>
        /// Keys are the scene file strings, compared with the default ordinal, case-sensitive
        /// string comparer, so "a.xml" and "A.xml" are two separate entries.
        /// </summary>
        private readonly Dictionary<string, IResource> _resources;
        private readonly Evtero.Game _game;
        private readonly IContentManager _manager;
        private readonly string _packageName;
        
        public TemporaryResourceManager(Evtero.Game game, IContentManager manager, string packageName)
        {
            _resources = new Dictionary<string, IResource>();
            _game = game;
            _manager = manager;
            _packageName = packageName;
        }

        /// <summary>
        /// The first call for a file loads it and every later call only builds another scene. For
        /// example, LoadScene("x") twice gives one ResourceItem that holds two scenes.
        /// </summary>
        public SceneObject LoadScene(string sceneFile, string key = "root")
        {
            IResource resource;
            if (!_resources.TryGetValue(sceneFile, out resource))
            {
                resource = new ResourceItem(_game, _manager, _packageName, sceneFile);
                _resources.Add(sceneFile, resource);
            }

            return resource.Build(_game, key);
        }

        /// <summary>
        /// Disposes the file's resource together with all scenes built from it, even ones still in
        /// use; an unknown file is ignored.
        /// </summary>
        public void Clear(string sceneFile)
        {
            if (_resources.ContainsKey(sceneFile))
            {
                _resources[sceneFile].Dispose();
                _resources.Remove(sceneFile);
            }
        }

        /// <summary>
        /// Finds the resource that built the scene, removes the scene, and disposes the resource
        /// once its last scene is gone. The return right after the dictionary Remove stops the
        /// foreach from stepping over a changed dictionary.
        /// </summary>
        public void Clear(SceneObject sceneObject)
        {
            foreach (var resource in _resources)
            {
                if (resource.Value.Remove(sceneObject))
                {
                    if (!resource.Value.IsUsed)
                    {
                        resource.Value.Dispose();
                        _resources.Remove(resource.Key);
                    }
                    return;
                }
            }

        }

        /// <summary>
        /// Disposes each cached resource, then empties the cache; the manager can be used again
        /// afterwards.
        /// </summary>
        public void Dispose()
        {
            foreach (var resource in _resources.Values)
            {
                resource.Dispose();
            }
            _resources.Clear();
        }
    }

    /// <summary>
    /// Abstract bonus-game plugin. Subclasses provide CreateRestoreMessages for restored sessions
    /// and ConvertResponceToMessage to turn each server response into engine messages.
    /// </summary>
    public abstract class MiniGamePluginV3 : IBonusGamePlugin, Slots.Common.Navigation.INavigationBackSupport
    {
        /// <summary>
        /// Set from the start response in Create and from every later response in OnResponse;
        /// Closed controls Stop, UpdateWinInfo and the IsForceClose flag in OnNavigateBack.
        /// </summary>
        protected ValvoRix.Infrastructure.BonusState BonusGameState { get; set; }
        protected MinigameEngine.Infrastructure.Interface.IMiniGame MiniGameEngine { get; set; }
        private readonly Slots.Common.Plugin.GameService _gameService;
        private readonly Plugin.MiniGame.StartParams _startParams;
        /// <summary>
        /// Built in CreateCore; passed to LoadRound there and to the engine again in Start.
        /// </summary>
        private MinigameEngine.Infrastructure.Messaging.INextRoundMessage _startMessage;
        private IContentManager _footerContentManager;
        private IDisposable _soundChangedSubscriber;
        private IRequestFacade _requestFacade;
        protected Slots.Common.Authentication.SocialNetwork.ISocialService _socialService;
        protected Slots.Common.IEventAggregator _eventAggregator;
        /// <summary>
        /// Created in CreateAsync; its token goes with the start request and with every selection
        /// request, and Dispose cancels it.
        /// </summary>
        private CancellationTokenSource _cancelSource;
        private Plugin.Loading.LoadingScreen _loadingScreen;
        /// <summary>
        /// One-shot flag: ActivateCheat sets it and the Cheat getter reads and clears it.
        /// </summary>
        private bool _mCheatOnNextSelection;
        
        protected TemporaryResourceManager ResourceManager;
        /// <summary>
        /// Passed to the engine in Start together with the start message. In a restored session,
        /// whether it has any entries when CreateCore runs sets IsRestore.
        /// </summary>
        protected readonly List<MinigameEngine.Infrastructure.Messaging.IMessageCore> RestoreMessages;
        /// <summary>
        /// Each user selection passes through Queue.Proceed(e) and is sent only when that returns
        /// non-null. After every response, Proceed() is called again for a further selection.
        /// OnRoundLoaded and OnResponse change it through IsStop and Clear.
        /// </summary>
        protected readonly MinigameEngine.Core.Helpers.QueueManager<MinigameEngine.Infrastructure.Messaging.SelectionEventArgs> Queue;
        /// <summary>
        /// The selection last sent to the server; GetSelectionArgs compares the index the server
        /// reports against it.
        /// </summary>
        protected MinigameEngine.Infrastructure.Messaging.SelectionEventArgs LastSelection;
        protected MinigameEngine.Infrastructure.Interface.IFadeElement FadeElement;

        protected abstract MinigameEngine.Infrastructure.Messaging.INextRoundMessage CreateRestoreMessages(Slots.Common.Plugin.Model.BonusLevelResponse bonusMessage);

        /// <summary>
        /// Конвертирует сообщение сервера в набор сообщений для мини-игры.
        /// </summary>
        /// <param name="response">Сообщение сервера.</param>
        /// <param name="localSelection">Локальный индекс, на который пользователь пытался сделать выбор. Может быть равен -1, если это не выбор, а другое действие в минигре</param>
        protected abstract IEnumerable<MinigameEngine.Infrastructure.Messaging.IMessageCore> ConvertResponceToMessage(Slots.Common.Plugin.Model.BonusLevelResponse response, int localSelection);

        /// <summary>
        /// Queue and RestoreMessages are created here so they already exist before CreateAsync or
        /// any subclass code uses them.
        /// </summary>
        protected MiniGamePluginV3(int gameId, int subGameId, Slots.Common.Plugin.GameService gameService, Plugin.MiniGame.StartParams startParams)
        {
            GameId = gameId;
            SubGameId = subGameId;
            _gameService = gameService;
            _startParams = startParams;
            Queue = new MinigameEngine.Core.Helpers.QueueManager<MinigameEngine.Infrastructure.Messaging.SelectionEventArgs>();
            RestoreMessages = new List<MinigameEngine.Infrastructure.Messaging.IMessageCore>();
        }
        
        /// <summary>
        /// Reading this property has a side effect: the first read after ActivateCheat returns
        /// NormalWin and clears the flag, so later reads return None. SendSelectionRequest reads it
        /// inside the request lambda, so only the first attempt of a repeated request carries
        /// NormalWin.
        /// </summary>
        protected Slots.Common.Network.ApiRequests.ApiRequest.Cheat Cheat
        {
            get
            {
                var cheat = _mCheatOnNextSelection ? Slots.Common.Network.ApiRequests.ApiRequest.Cheat.NormalWin : Slots.Common.Network.ApiRequests.ApiRequest.Cheat.None;
                _mCheatOnNextSelection = false;
                return cheat;
            }
        }

        #region IWidgetBonusGame
        public SceneObject Scene { get; private set; }
        public SceneObject LoadingScene
        {
            // Null when no loading screen was created or after DestroyLoadingScreen.
            get { return _loadingScreen == null ? null : _loadingScreen.Scene; }
        }
        public int GameId { get; private set; }
        public int SubGameId { get; private set; }

        public event EventHandler<CountChangedEventArgs> PointsChanged;

        public event EventHandler<Plugin.CloseRequestEventArgs> CloseRequest;
        public event EventHandler<BonusGameShareEventArgs> ShareBonusGame;
        public event EventHandler<PayToPlayBonusGameEventArgs> PayToPlayBonusGame;
        
        [Obsolete("Incorrect behavior on Gift Spins. If you try to correct the behavior, then incorrect behavior on last Gift Spin.")]
        public double BonusInitialBet { get { return _startParams.Bet.value; } }

        public int InitialLines { get { return _startParams.LinesCount; } }
        
        public long ShareTotalWin { get; private set; }

        public int FreeSpinsCount { get; protected set; }

        /// <summary>
        /// Must run before CreateAsync and Load for the progress steps at 50 and 80 to show;
        /// without it those calls are skipped by null checks.
        /// </summary>
        public virtual void CreateLoadingScreen(Slots.Common.SlotsGame game, IContentManager commonContentManager)
        {
            _loadingScreen = new Plugin.Loading.LoadingScreen(game, commonContentManager, this.GetPackageName(), true);
        }

        public void DestroyLoadingScreen()
        {
            if (_loadingScreen != null)
            {
                _loadingScreen.Dispose();
                _loadingScreen = null;
            }
        }

        /// <summary>
        /// Sends the start request and awaits the response, checks the caller's token only after it
        /// arrives, then runs Create on a thread-pool task.
        /// </summary>
        public async Task CreateAsync(
            Slots.Common.SlotsGame game, 
            IContentManager commonContentManager, 
            SceneObject contestSceneObject, 
            Slots.Common.Plugin.PluginFeatures pluginFeatures, 
            CancellationToken token, 
            IRequestFacade requestFacade, 
            Slots.Common.Authentication.SocialNetwork.ISocialService socialService, 
            Slots.Common.IEventAggregator eventAggregator)
        {
            ResourceManager = new TemporaryResourceManager(game, commonContentManager, this.GetPackageName());
            _requestFacade = requestFacade;
            _socialService = socialService;
            _eventAggregator = eventAggregator;
            _cancelSource = new CancellationTokenSource();
            // The request is cancelled through the plugin's own _cancelSource, not through the
            // token parameter; that token is only checked on the following line.
            var requestTask = _requestFacade.SafeCall(StartRequest, _cancelSource.Token);
            var startGameMessage =  await requestTask;
            
            token.ThrowIfCancellationRequested();
            await Task.Run(()
                =>
            {
                Create(game, commonContentManager, startGameMessage);
            });
        }
        /// <summary>
        /// Order matters: the bonus state is set before CreateCore reads it, the root scene exists
        /// before the engine is built on it, and Subscribe runs last, so it attaches to the engine
        /// CreateCore just made.
        /// </summary>
        protected void Create(Slots.Common.SlotsGame game, IContentManager commonContentManager, Slots.Common.Plugin.Model.BonusLevelResponse startGameMessage)
        {
            BonusGameState = startGameMessage.GetBonusState();
            if (_loadingScreen != null)
            {
                _loadingScreen.Advance(50);
            }

            Scene = new SceneObject(game, commonContentManager);
            Utils.AddColorModultnEffect(Scene, game);
            // The root scene uses the non-premultiplied alpha blend state from the game's
            // blend-state manager.
            Scene.BlendState = game.RenderSupport.BlendStatesManager.NonPremultAlphaBlend;
            Scene.Initialize();
            
            // The returned content manager is kept only so Dispose can release it.
            _footerContentManager = this.AddIPadFooterBorder();
         
            FadeElement = new FadeElement(game, commonContentManager);
            CreateCore(startGameMessage, ReadConfiguration(game));
            Subscribe();
        }

        /// <summary>
        /// Builds the engine on the root scene with this plugin's resource manager. It then
        /// prepares the first message, from subclass restore data or as a fresh round 0, and loads
        /// it.
        /// </summary>
        protected virtual void CreateCore(Slots.Common.Plugin.Model.BonusLevelResponse startGameMessage, MinigameEngine.Infrastructure.Configuration.MiniGameConfiguration gameConfig)
        {
            MiniGameEngine = new MinigameEngine.Core.MiniGameEngine(Scene, gameConfig, FadeElement, new UtilsService(), ResourceManager);

            if (BonusGameState == ValvoRix.Infrastructure.BonusState.Restored)
            {
                _startMessage = CreateRestoreMessages(startGameMessage);
                // Sets IsRestore on the message and on its round message at once; both are true
                // only when RestoreMessages has at least one entry.
                _startMessage.IsRestore = _startMessage.RoundMessage.IsRestore = RestoreMessages.Any();
            }
            else
            {
                var roundMessage = new MinigameEngine.Core.Messaging.RoundMessage();
                InitializeStartMessage(roundMessage, startGameMessage);
                // A new game starts at round index 0, with the round message filled in by
                // InitializeStartMessage.
                _startMessage = new MinigameEngine.Core.Messaging.NextRoundMessage(0, roundMessage);
            }

            MiniGameEngine.LoadRound(_startMessage);
        }

        /// <summary>
        /// Path of the configuration file inside the common package archive; subclasses may
        /// override it.
        /// </summary>
        protected virtual string GetConfigFileName()
        {
            return "bonus/config.xml";
        }

        /// <summary>
        /// Opens the zip named by GetGameCommonPacakgeName plus ".zip" from platform storage, reads
        /// the config file as XML, and lets FixConfig change it before returning. Both using blocks
        /// dispose the stream and the storage, even when reading throws.
        /// </summary>
        private MinigameEngine.Infrastructure.Configuration.MiniGameConfiguration ReadConfiguration(Slots.Common.SlotsGame game)
        {
            var commonPackageName = this.GetGameCommonPacakgeName() + ".zip";
            
            using(var storage = new Evtero.Storage.ZipFileStorage(Evtero.Storage.ZipFile.CreateZipFile(
                Evtero.Content.CompositeContentManager.GetStorage(game.Platform, commonPackageName), commonPackageName, false), string.Empty))
            {
                using (var file = storage.OpenStream(GetConfigFileName()))
                {
                    var config = new MinigameEngine.Core.Configuration.XmlMiniGameConfigurationReader(file).Read();
                    FixConfig(config);
                    return config;
                }
            }
        }

        /// <summary>
        /// Hook for subclasses to change the parsed configuration; the default leaves it unchanged.
        /// </summary>
        protected virtual void FixConfig(MinigameEngine.Infrastructure.Configuration.MiniGameConfiguration config){}

        /// <summary>
        /// Hook for subclasses to fill the first round message of a new, non-restored game.
        /// </summary>
        protected virtual void InitializeStartMessage(MinigameEngine.Infrastructure.Messaging.IRoundMessage initMessage, Slots.Common.Plugin.Model.BonusLevelResponse bonusMessage) { }
        
        /// <summary>
        /// Moves the loading screen to 80, initializes the root scene a second time (Create already
        /// did once), then marks loading done.
        /// </summary>
        public void Load(CancellationToken cancellationToken)
        {
            if (_loadingScreen != null)
            {
                _loadingScreen.Advance(80);
            }

            Scene.Initialize();
            if (_loadingScreen != null)
            {
                _loadingScreen.Done();
            }
        }

        /// <summary>
        /// Reports the final win through PointsChanged, but only when the last known state is
        /// Closed.
        /// </summary>
        public virtual void Stop()
        {
            if (BonusGameState == ValvoRix.Infrastructure.BonusState.Closed)
            {
                PointsChanged(this, new CountChangedEventArgs(ShareTotalWin, false));
            }
        }

        public void Destroy()
        {
            Dispose();
        }

        /// <summary>
        /// Deinitializes the root scene without disposing it; Dispose does that.
        /// </summary>
        public void Unload()
        {
            if (Scene != null)
            {
                Scene.Deinitialize();
            }
        }

        /// <summary>
        /// Requires CreateCore to have run, since it uses both the engine and _startMessage.
        /// </summary>
        public virtual void Start()
        {
            MiniGameEngine.Start(_startMessage, RestoreMessages);
        }

        /// <summary>
        /// Pausing deactivates the root scene and pauses the engine; each step is skipped if that
        /// object does not exist yet.
        /// </summary>
        public void Pause(bool pause)
        {
            if (Scene != null)
            {
                Scene.Active = !pause;
            }
            if (MiniGameEngine != null)
            {
                MiniGameEngine.Pause(pause);
            }
        }

        /// <summary>
        /// Unsubscribes first so engine events stop reaching this plugin, cancels pending requests,
        /// and raises Disposing while the engine and scene still exist. Only then does it dispose
        /// them and the other owned resources. MiniGameEngine is set to null, so OnResponse drops a
        /// response that arrives after disposal.
        /// </summary>
        public virtual void Dispose()
        {
            Unsubscribe();

            if (_cancelSource != null)
            {
                _cancelSource.Cancel();
            }

            IsDisposed = true;
            if (Disposing != null)
            {
                Disposing();
            }

            if (MiniGameEngine != null)
            {
                MiniGameEngine.Dispose();
                MiniGameEngine = null;
            }

            if (Scene != null)
            {
                Scene.Dispose();
            }

            if (ResourceManager != null)
            {
                ResourceManager.Dispose();
            }

            if (_soundChangedSubscriber != null)
            {
                _soundChangedSubscriber.Dispose();
                _soundChangedSubscriber = null;
            }

            if (_footerContentManager != null)
            {
                _footerContentManager.Dispose();
                _footerContentManager = null;
            }
        }

        #endregion
        
        public event EventHandler<CountChangedEventArgs> ExperienceChanged;
        public event EventHandler<CountChangedEventArgs> ExperienceMultiplierChanged;
        public event Action Disposing;

        public bool IsDisposed { get; private set; }

        public void WillBeDestroyed() { }
        

        /// <summary>
        /// Builds a plain round message; its selection args come from GetSelectionArgs, which
        /// compares the given index with LastSelection.
        /// </summary>
        protected virtual MinigameEngine.Infrastructure.Messaging.IRoundMessage GetRoundMessage(int totalWin, int picks, int selectedValue, int selectionIndex)
        {
            return new MinigameEngine.Core.Messaging.RoundMessage
            {
                TotalWin = totalWin,
                Picks = picks,
                SelectedValue = selectedValue,
                SelectionArgs = GetSelectionArgs(selectionIndex),
            };
        }

        /// <summary>
        /// Compares the index the server reports with LastSelection. If last index 3 and server 5:
        /// 5 must be in the current round's indexes, and the result has index 5, the last
        /// ValueToServer, and 3 in RestoredIndex. If the server also says 3, LastSelection is
        /// returned as is. With no LastSelection, a new args object with value -1 is returned.
        /// </summary>
        protected MinigameEngine.Infrastructure.Messaging.SelectionEventArgs GetSelectionArgs(int userSelection)
        {
            var currentSelection = userSelection;
            if (LastSelection != null)
            {
                if (currentSelection != LastSelection.Index)
                {
                    ValidateServerSelection(userSelection);

                    var restored = new MinigameEngine.Infrastructure.Messaging.SelectionEventArgs(currentSelection, LastSelection.ValueToServer)
                    {
                        RestoredIndex = { LastSelection.Index }
                    };

                    return restored;
                }
                
                return LastSelection;
            }

            return new MinigameEngine.Infrastructure.Messaging.SelectionEventArgs(userSelection, -1);
        }

        /// <summary>
        /// Throws ArgumentException when the server's index is not in the current round's AllIndex
        /// set; the message names the sub-game, the server index and the client index.
        /// </summary>
        private void ValidateServerSelection(int userSelection)
        {
            if (!MiniGameEngine.GetSelectionInfo(MiniGameEngine.CurrentRoundIndex).AllIndex.Contains(userSelection))
            {
                throw new System.ArgumentException(string.Format("Game: {0}. Server return invalid index: {1}, client send: {2}", SubGameId, userSelection, LastSelection.Index));
            }
        }
        
        /// <summary>
        /// IsShare follows whether sharing is enabled. A null or empty formula is replaced with one
        /// built from the response's total win and total bet.
        /// </summary>
        protected virtual MinigameEngine.Infrastructure.Messaging.IRoundMessage GetFinishMessage(Slots.Common.Plugin.Model.BonusLevelResponse response, string formula = null)
        {
            var message = new MinigameEngine.Core.Messaging.RoundMessage { IsShare = _socialService.IsSharingEnabled() };

            if (string.IsNullOrEmpty(formula))
            {
                formula = BonusHelper.GetFinishFormula(response.totalWin, response.totalbet);
            }
            message.SetValue("FinishFormula", formula);
            message.SetValue("TotalWinResult", response.totalWin);

            return message;
        }

        protected virtual void OnRoundReady(object sender, MinigameEngine.Infrastructure.Messaging.RoundReadyEventArgs e)
        {
        }

        /// <summary>
        /// Shares only when the end message asks for it and sharing is active, passes that same
        /// flag in the close request, then detaches from engine events.
        /// </summary>
        protected void OnMiniGameEnded(object sender, MinigameEngine.Infrastructure.Messaging.IGameMessage e)
        {
            var isSharingReady = e.IsShare && _socialService.IsSharingActive;
            if (isSharingReady)
            {
                SendShareRequest(ShareTotalWin);
            }

            RaiseCloseEvent(isSharingReady);
            Unsubscribe();
        }

        /// <summary>
        /// In pick rounds with sharing inactive, hides every check box and hides it again each time
        /// it becomes visible. Then it empties the selection queue and sets IsStop to false so
        /// selections flow again.
        /// </summary>
        protected virtual void OnRoundLoaded(object sender, EventArgs e)
        {
            if (!_socialService.IsSharingActive && MiniGameEngine.CurrentRound.Type == MinigameEngine.Infrastructure.Enums.RoundType.Pick)
            {
                foreach (var checkBox in FindCheckBoxesInScene())
                {
                    DisableCheckBox(checkBox);
                    // Since C# 5 each foreach iteration has its own checkBox variable, so each
                    // handler hides only its own box.
                    checkBox.VisibleChanged += drawable => { if (checkBox.Visible) DisableCheckBox(checkBox); };
                }
            }
            
            ClearMessagesQuery();
            StopMessagesQueue(false);
        }

        private static void DisableCheckBox(Evtero.SceneV2.Widgets.CheckBox checkBox)
        {
            checkBox.Visible = false;
            checkBox.IsTouchable = false;
        }

        /// <summary>
        /// Searches only the current round's scene; subclasses may narrow or widen the search.
        /// </summary>
        protected virtual List<Evtero.SceneV2.Widgets.CheckBox> FindCheckBoxesInScene()
        {
            return MiniGameEngine.CurrentRound.Scene.FindByType<Evtero.SceneV2.Widgets.CheckBox>();
        }
            
        private void Unsubscribe()
        {
            if (MiniGameEngine != null)
            {
                MiniGameEngine.OnUserSelection -= OnUserSelection;
                MiniGameEngine.OnGameEnded -= OnMiniGameEnded;
                MiniGameEngine.OnRoundReady -= OnRoundReady;
                MiniGameEngine.OnRoundLoaded -= OnRoundLoaded;
            }
        }
        
        /// <summary>
        /// Must match Unsubscribe handler for handler, or engine events would keep reaching this
        /// plugin after it unsubscribes.
        /// </summary>
        private void Subscribe()
        {
            if (MiniGameEngine != null)
            {
                MiniGameEngine.OnUserSelection += OnUserSelection;
                MiniGameEngine.OnGameEnded += OnMiniGameEnded;
                MiniGameEngine.OnRoundReady += OnRoundReady;
                MiniGameEngine.OnRoundLoaded += OnRoundLoaded;
            }
        }

        /// <summary>
        /// Only a selection the queue lets through becomes LastSelection and goes to the server;
        /// its ValueToServer is what is sent.
        /// </summary>
        protected virtual void OnUserSelection(object sender, MinigameEngine.Infrastructure.Messaging.SelectionEventArgs e) 
        {
            var selection = Queue.Proceed(e);
            if (selection != null)
            {
                LastSelection = selection;
                SendSelectionRequest(e.ValueToServer);
            }
        }

        /// <summary>
        /// Returns at once after disposal. On a Closed response the engine is stopped and the queue
        /// stopped and emptied before messages are applied. After the converted messages are fed to
        /// the engine, one more queued selection may be sent.
        /// </summary>
        protected virtual void OnResponse(Slots.Common.Plugin.Model.BonusLevelResponse response, int selection)
        {
            if (MiniGameEngine == null)
            {
                return;
            }
            
            BonusGameState = response.GetBonusState();
            if (BonusGameState == ValvoRix.Infrastructure.BonusState.Closed)
            {
                //need for not call last selection while round end
                MiniGameEngine.Stop();

                StopMessagesQueue(true);
                ClearMessagesQuery();
            }

            UpdateWinInfo(response);

            var messages = ConvertResponceToMessage(response, selection).ToList();
            foreach (var message in messages)
            {
                MiniGameEngine.ProceedMessage(message, false);
            }

            ProcessMessagesToServer();
        }

        private void ProcessMessagesToServer()
        {
            var newSelection = Queue.Proceed();
            if (newSelection != null)
            {
                LastSelection = newSelection;
                SendSelectionRequest(LastSelection.ValueToServer);
            }
        }



        /// <summary>
        /// ShareTotalWin changes only on a Closed response, which is the value Stop and sharing
        /// use.
        /// </summary>
        protected void UpdateWinInfo(Slots.Common.Plugin.Model.BonusLevelResponse response)
        {
            if (BonusGameState == ValvoRix.Infrastructure.BonusState.Closed)
            {
                ShareTotalWin = response.totalWin;
            }
        }

        protected void ClearMessagesQuery()
        {
            Queue.Clear();
        }

        protected void StopMessagesQueue(bool isStop)
        {
            Queue.IsStop = isStop;
        }

        private void RaiseCloseEvent(bool isShare)
        {
            if (CloseRequest != null)
            {
                CloseRequest(this, new Plugin.CloseRequestEventArgs(isShare));
            }
        }
        
        /// <summary>
        /// Asks for the next bonus from the start round, without a cheat. The bet value is cast to
        /// int, which drops the fraction, so 2.75 is sent as 2.
        /// </summary>
        protected virtual async Task<Slots.Common.Plugin.Model.BonusLevelResponse> StartRequest()
        {
             return await _gameService.BonusActionAsync<Slots.Common.Plugin.Model.BonusLevelResponse>(
                _startParams.StartRound,
                _startParams.LinesCount,
                _startParams.Bet.id,
                (int) _startParams.Bet.value,
                GameId,
                SubGameId,
                Slots.Common.Plugin.Model.BonusAction.NextBonus,
                Slots.Common.Network.ApiRequests.ApiRequest.Cheat.None);
        }

        /// <summary>
        /// async void: only OperationCanceledException is caught, so cancelling through Dispose
        /// ends a pending request silently; any other exception is not handled here.
        /// </summary>
        protected async void SendSelectionRequest(int selection)
        {
            try
            {
                // The request is built inside a lambda and handed with the cancel token to
                // CallAndRepeatWhileFails, so each attempt builds a new request.
                var response = await _requestFacade.CallAndRepeatWhileFails(
                    () =>
                    {
                        return _gameService.BonusActionAsync<Slots.Common.Plugin.Model.BonusLevelResponse>(
                            selection,
                            _startParams.LinesCount,
                            _startParams.Bet.id,
                            (int)_startParams.Bet.value,
                            GameId,
                            SubGameId,
                            Slots.Common.Plugin.Model.BonusAction.SelectedValue,
                            Cheat);
                    },
                    _cancelSource.Token);

                // OnResponse gets the value that was sent to the server (ValueToServer), which
                // goes on to ConvertResponceToMessage as its selection.
                OnResponse(response, selection);
            }
            catch (OperationCanceledException)
            {
                // ignore
            }
        }

        /// <summary>
        /// Makes only the next selection request ask for a normal win; see the Cheat getter.
        /// </summary>
        public void ActivateCheat()
        {
            _mCheatOnNextSelection = true;
        }
        
        protected virtual void SendShareRequest(long totalWin)
        {
            RaiseShareBonusGameEvent(new BonusGameShareEventArgs(totalWin, SubGameId));
        }

        protected void RaiseShareBonusGameEvent(BonusGameShareEventArgs args)
        {
            ShareBonusGame(this, args);
        }

        /// <summary>
        /// Asks the host to close. IsForceClose is true while the bonus is not yet Closed, and the
        /// method always returns true.
        /// </summary>
        public bool OnNavigateBack()
        {
            CloseRequest(this, new Plugin.CloseRequestEventArgs(false) { IsForceClose = BonusGameState != ValvoRix.Infrastructure.BonusState.Closed });
            return true; 
        }
    }
}
