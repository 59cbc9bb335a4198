/*
 * Runs a pick-style bonus game as a plugin. CreateAsync sends the start request through the
 * request facade and stores the reply, then runs Create on a worker task. Create builds a root
 * scene, attaches the round scene loaded from the package's round folder and can overlay a start
 * popup that keeps selections disabled until its button is pressed. Each selection disables the
 * controls and sends a round request, and the reply goes to the abstract OnSelectionResponse.
 * Finish records the win and shows a win or lose popup after a timer delay; its back button raises
 * CloseRequest, and a later Stop reports the recorded win once through PointsChanged.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using ValvoRix.Infrastructure.Sound;
using ValvoRix.Infrastructure.State;
using Evtero;
using Evtero.Actions;
using Evtero.Content;
using Evtero.Graphics;
using Evtero.Input;
using Evtero.NotPCLCompliant;
using Evtero.Scene;
using Evtero.Scene.Resource;
using Evtero.Scene.Widgets;
using Evtero.Video;
using Plugin.Common;
using Plugin.Common.Minigame;
using Plugin.Loading;
using Slots.Common;
using Slots.Common.Authentication.SocialNetwork;
using Slots.Common.Navigation;
using Slots.Common.Network.ApiRequests;
using Slots.Common.Plugin;
using Slots.Common.Plugin.Model;
using Slots.Common.Utils;
using XLog;

namespace Plugin.MiniGame {
  public abstract class MiniGamePlugin : IBonusGamePlugin, IPlugin, INavigationBackSupport, IDisplayable {
    /// <summary>
    /// Ids of elements looked up in the finish popup, plus the id of the dim layer; ResConfig is
    /// protected and writable, so subclasses can swap these values.
    /// </summary>
    protected class MiniGameResConfig {
        public string finalPopupShareCheckbox = "share.checkbox";

        public string finalPopupTotalwin = "totalwin.text";
        public string finalPopupFormula = "formula.text";

        /// <summary>
        /// The lose-case ids default to the win-case ids, so one popup layout serves both results
        /// unless a subclass changes them.
        /// </summary>
        public string finalPopupTotalwinLoseCase = "totalwin.text";
        public string finalPopupFormulaLoseCase = "formula.text";

        public string finalPopupBackButton = "back.button";

        /// <summary>
        /// Serves both as the Id given to the dim layer in DimScene and as the key
        /// OnStartBtnPressed uses to find and remove that layer.
        /// </summary>
        public string backgroundLoadingSprite = "loadingSprite.spr";
    }

    protected static readonly Logger Log = LogManager.Default.GetLogger(typeof (MiniGamePlugin).Name);
    protected readonly int m_gameId;
    protected readonly int m_subGameId;
    protected readonly GameService _gameService;
    protected BonusLevelResponse m_bonusStartGameMessage;
    /// <summary>
    /// Root folder for package resources: GetStartPath, GetRoundPath and GetFinishPath all build on
    /// it, giving for example "bonus/round2/win/".
    /// </summary>
    protected string m_bonusPath = "bonus";
    /// <summary>
    /// 1-based round number that picks the round scene, sound folder and finish scene paths;
    /// HandleRestore sets it from the server reply.
    /// </summary>
    protected int m_currRound = 1;
    /// <summary>
    /// Holds every manager made by CreateManagedContentManager plus the footer border manager;
    /// Unload unloads each of them, and Destroy disposes them and clears the list.
    /// </summary>
    private readonly List<IContentManager> m_contentMangers = new List<IContentManager>();
    private bool m_isDisposed;
    protected SlotsGame m_game;
    protected IContentManager m_globalContentManager;
    protected IContentManager m_roundContentManager;
    protected ISoundManager m_soundManager;
    protected readonly StartParams m_startParams;
    /// <summary>
    /// Gate checked by OnItemSelected, so a selection that arrives while controls are disabled
    /// sends no request.
    /// </summary>
    protected bool m_sceneControlsEnabled = true;
    protected MiniGameResConfig ResConfig;


    protected SceneObject m_rootScene;
    protected SceneObject m_mainScene;
    protected LoadingScreen m_loadingScreen;

    /// <summary>
    /// Win recorded by OnGameFinished and kept until Stop reports it through PointsChanged and
    /// resets it; m_totalWin is the separate value shown in the total win text and set on restore.
    /// </summary>
    private double _totalWin;
    protected double m_totalWin;
    private int m_resultingWin;
    protected TextSceneObject m_textTotalWin;
    /// <summary>
    /// Set by OnCheatActivated and cleared by the Cheat getter when it is read, so it affects only
    /// one round request.
    /// </summary>
    protected bool m_cheatOnNextSelection;

    protected List<SceneObject> m_selectionControls;
    private List<ActionActivator> m_activators;

    /// <summary>
    /// Tells OnNavigateBack whether back should dismiss the start popup or request a close, and
    /// whether that close is forced.
    /// </summary>
    protected PopupOpened m_popupOpened = PopupOpened.Closed;
    private SceneObject m_startScene;
    private IContentManager m_startContentManager;

    protected bool m_isIpadMinigameFooter;

    /// <summary>
    /// Text scales returned by GetScale, shrinking as the displayed number grows.
    /// </summary>
    private readonly Vector2D[] m_textScales = new Vector2D[4] {
        new Vector2D(1.0f, 1.0f),
        new Vector2D(0.9f, 0.9f),
        new Vector2D(0.8f, 0.8f),
        new Vector2D(0.65f, 0.65f)
    };

    public event EventHandler<CloseRequestEventArgs> CloseRequest;

    public event EventHandler<CountChangedEventArgs> PointsChanged;
    public event EventHandler<CountChangedEventArgs> ExperienceChanged;
    public event EventHandler<CountChangedEventArgs> ExperienceMultiplierChanged;
    public event Action Disposing;
    public event EventHandler<BonusGameShareEventArgs> ShareBonusGame;
    public event EventHandler<PayToPlayBonusGameEventArgs> PayToPlayBonusGame;

    /// <summary>
    /// Created in CreateAsync; its token goes to the start and round requests, and Destroy cancels
    /// it.
    /// </summary>
    private CancellationTokenSource _cancellationTokenSource;
    protected IRequestFacade _requestFacade;
    protected ISocialService _socialService;

    public bool IsMiniGame { get { return true; } }
    public int GameId { get { return m_gameId; } }
    public int SubGameId { get { return m_subGameId; } }
    /// <summary>
    /// Root that holds the round scene, the popups and the dim layers.
    /// </summary>
    public SceneObject Scene { get { return m_rootScene; } }

    public SceneObject LoadingScene {
      get { return m_loadingScreen == null ? null : m_loadingScreen.Scene; }
    }

    /// <summary>
    /// Set in ShowFinishScreen from the final win truncated to int, and returned by GetWin.
    /// </summary>
    public int ResultingWin
    {
      get { return m_resultingWin; }
      set { m_resultingWin = value; }
    }

    protected MiniGamePlugin(int gameId, int subGameId, GameService gameService, StartParams startParams) {
      m_gameId = gameId;
      m_subGameId = subGameId;
      _gameService = gameService;
      m_startParams = startParams;
      ResConfig = new MiniGameResConfig();
    }

    /// <summary>
    /// The default of -1 makes both loops in FillSelectionControls run zero times, so no selection
    /// controls exist unless a subclass overrides this.
    /// </summary>
    protected virtual int GetSelectionsAvailable(int forRound) {
      return -1;
    }
    /// <summary>
    /// Format pattern whose {0} gets the 1-based index; a pattern of "item{0}" would give "item1",
    /// "item2" and so on.
    /// </summary>
    protected virtual string GetSelectionsPattern(int forRound) {
      return "";
    }

    /// <summary>
    /// Valid only after CreateAsync has created the source.
    /// </summary>
    protected CancellationToken CancellationToken { get { return _cancellationTokenSource.Token; } }

    /// <summary>
    /// Attached to m_game.FramePulsate at the end of Create and detached in Destroy.
    /// </summary>
    protected virtual void OnBeforeUpdateFrame(float gameTime){}

    /// <summary>
    /// Sends REPLAY_START when replaying and NORMAL otherwise; the bet value is cast to int, so any
    /// fractional part is dropped.
    /// </summary>
    protected virtual async Task<BonusLevelResponse> StartRequest() {
      return await _gameService.BonusActionAsync<BonusLevelResponse>(m_startParams.StartRound,
          m_startParams.LinesCount,
          m_startParams.Bet.id,
          (int) m_startParams.Bet.value,
          m_gameId,
          m_subGameId,
          m_startParams.IsReplayBonusGame
            ? BonusAction.REPLAY_START
            : BonusAction.NORMAL
      );
    }

    protected abstract void OnSelectionResponse(BonusLevelResponse response, int localSelection);

    /// <summary>
    /// Reading this has a side effect: after ActivateCheat it returns round1_loss once and then
    /// resets the flag, so later reads return No.
    /// </summary>
    protected ApiRequest.Cheat Cheat {
      get {
        ApiRequest.Cheat cheatType = m_cheatOnNextSelection
          ? ApiRequest.Cheat.round1_loss
          : ApiRequest.Cheat.No;
        m_cheatOnNextSelection = false;
        return cheatType;
      }
    }

    /// <summary>
    /// A non-null border manager is tracked for disposal, and the flag makes ShowFinishScreen dim
    /// with DimSceneV2.
    /// </summary>
    protected void AddFooterBorder()
    {
      var borderManager = this.AddIPadFooterBorder();
      if (borderManager != null)
      {
        m_contentMangers.Add(borderManager);
        m_isIpadMinigameFooter = true;
      }
    }

    /// <summary>
    /// As async void, the caller does not wait for the reply; the request goes through
    /// CallAndRepeatWhileFails with the plugin token, and OnResponse handles the result. Only
    /// cancellation is caught, so Destroy ends a pending call quietly.
    /// </summary>
    protected async void SendSelectionRequest(int selection)
    {
      try
      {
        BonusLevelResponse response = await _requestFacade.CallAndRepeatWhileFails(()
          => _gameService.BonusActionAsync<BonusLevelResponse>(selection, m_startParams.LinesCount,
            m_startParams.Bet.id, (int) m_startParams.Bet.value,
            m_gameId, m_subGameId, BonusAction.ROUND, Cheat), CancellationToken);
        OnResponse(response, selection);
      }
      catch (OperationCanceledException)
      {
      }
    }

    /// <summary>
    /// Builds a composite manager over the common one for the package and registers it, so Destroy
    /// disposes it even if DestroyManagedContentManager is never called.
    /// </summary>
    protected IContentManager CreateManagedContentManager(IPlatform platform, IContentManager common, string package)
    {
      IContentManager localProvider = CompositeContentManager.Build(m_game, common, package);
      m_contentMangers.Add(localProvider);
      return localProvider;
    }


    /// <summary>
    /// The manager is removed from the list before it is disposed, so later Unload and Destroy
    /// loops skip it.
    /// </summary>
    protected void DestroyManagedContentManager(IContentManager manager)
    {
      m_contentMangers.Remove(manager);
      manager.Dispose();
    }

    /// <summary>
    /// Must run before Create, because Create and Load advance m_loadingScreen.
    /// </summary>
    public virtual void CreateLoadingScreen(SlotsGame game, IContentManager commonContentManager)
    {
      m_loadingScreen = new LoadingScreen(game, commonContentManager, this.GetPackageName(), false);
    }

    /// <summary>
    /// After this, LoadingScene returns null.
    /// </summary>
    public virtual void DestroyLoadingScreen()
    {
      m_loadingScreen.Dispose();
      m_loadingScreen = null;
    }

    /// <summary>
    /// The start reply must be stored before Create runs, because restore reads it. The caller's
    /// token is checked only after that request returns, while the plugin's own source governs the
    /// requests themselves.
    /// </summary>
    public async Task CreateAsync(SlotsGame game, IContentManager commonContentManager, SceneObject contestSceneObject, 
      PluginFeatures pluginFeatures, CancellationToken token, IRequestFacade requestFacade,
      ISocialService socialService, IEventAggregator eventAggregator)
    {
      _requestFacade = requestFacade;
      _socialService = socialService;
      _cancellationTokenSource = new CancellationTokenSource();

      m_bonusStartGameMessage = await _requestFacade.SafeCall(StartRequest, CancellationToken);
      token.ThrowIfCancellationRequested();

      await Task.Run(() => Create(game, commonContentManager));
    }

    /// <summary>
    /// Loading progress goes 30 and 50 here; Load then moves it to 80 and completes it.
    /// </summary>
    public virtual void Create(SlotsGame game, IContentManager commonContentManager) {
      m_game = game;
      m_loadingScreen.Advance(30);

      // Restore runs before any scene is built, so BuildMainScene and the sound path use the
      // restored round number.
      if (m_startParams.IsRestored) {
        this.HandleRestore(m_bonusStartGameMessage);
      }
      Log.Debug("MiniGame.Create: gameId=" + m_gameId + ", subGameId=" + m_subGameId + (m_startParams.IsRestored ? ", is restored" : ""));

      m_loadingScreen.Advance(50);

      m_globalContentManager = commonContentManager;
      m_rootScene = new SceneObject(game, commonContentManager);
      // Sound package name and folder, for example "game7_common.zip" with "bonus/round1" when
      // subGameId is 7 and the round is 1.
      m_soundManager = BaseSoundManager.Manager(m_game, StateType.MiniGame, new PackageInfo(this.GetGameCommonPacakgeName() + ".zip", PathForSoundManager()));
      Utils.AddColorModultnEffect(m_rootScene, game);
      Scene.BlendState = m_game.RenderSupport.BlendStatesManager.NonPremultAlphaBlend; 

      // The 5 is only an initial capacity.
      m_selectionControls = new List<SceneObject>(5);

      SceneObject mainScene = BuildMainScene();
      m_mainScene = mainScene;
      if (mainScene != null) {
        this.AddFooterBorder();
        // Detached from any previous parent so it sits only under the root.
        if (mainScene.SceneParent != null) {
          mainScene.SceneParent.RemoveChild(mainScene);
        }
        m_rootScene.AddChild(mainScene);
      }

      // With the default ShowStartUpScreen, restored games skip this. BuildStartScene has already
      // added the dim layer to the root, so the popup is added after it and selections stay
      // disabled until the start button is pressed.
      if (ShowStartUpScreen()) {
        SceneObject startUpScene = BuildStartScene(m_globalContentManager);
        if (startUpScene != null) {
          this.EnableControls(false);

          m_rootScene.AddChild(startUpScene);
          m_popupOpened = PopupOpened.Start;
        }
      }
      // Runs last so a restored amount in m_totalWin shows at once.
      UpdateTotalWinText();
      this.m_game.FramePulsate += this.OnBeforeUpdateFrame;
    }

    public virtual void Start() {
      if (m_soundManager != null) {
        m_soundManager.Play("bg_music", true);
      }
    }

    /// <summary>
    /// FireTotalWin resets the recorded win after firing, so repeated Stop calls report it only
    /// once.
    /// </summary>
    public void Stop() {
      this.FireTotalWin();
    }

    /// <summary>
    /// Pausing deactivates the root scene and pauses all sound; unpausing reverses both.
    /// </summary>
    public void Pause(bool pause) {
      if (this.m_rootScene != null) {
        this.m_rootScene.Active = !pause;
      }

      if (m_soundManager != null) {
        m_soundManager.Pause(pause);
      }
    }

    public void ActivateCheat() {
      OnCheatActivated();
    }

    protected virtual void OnCheatActivated() {
      Log.Debug("will cheat on next selection");
      m_cheatOnNextSelection = true;
    }

    /// <summary>
    /// A reply with bonusLevel 1 resumes at round 2, with m_totalWin set to the amount already won.
    /// </summary>
    protected virtual void HandleRestore(BonusLevelResponse bonusStartGameMessage) {
      m_currRound = bonusStartGameMessage.bonusLevel + 1;
      m_totalWin = bonusStartGameMessage.amount;
    }

    #region IPluginStateProvider members

    /// <summary>
    /// Initializes the scene tree that Create built, then completes the loading screen.
    /// </summary>
    public virtual void Load(CancellationToken cancellationToken) {
      m_loadingScreen.Advance(80);
      m_rootScene.Initialize();
      m_loadingScreen.Done();
    }

    /// <summary>
    /// Deinitializes and unloads resources but keeps the managers, unlike Destroy, which disposes
    /// them.
    /// </summary>
    public virtual void Unload() {
      if (m_rootScene != null) {
        m_rootScene.Deinitialize();
      }
      foreach (var cm in m_contentMangers) {
        cm.UnLoad();
      }
    }

    #endregion

    #region IDestroyable members

    public bool IsDisposed {
      get { return m_isDisposed; }
    }

    /// <summary>
    /// Cancels pending requests and marks the plugin disposed first, so late replies and delayed
    /// finish screens return early before anything is torn down.
    /// </summary>
    public virtual void Destroy() {
      _cancellationTokenSource.Cancel();
      m_isDisposed = true;

      // Handlers run once; clearing the event keeps a second Destroy from calling them again.
      if (this.Disposing != null) {
        this.Disposing();
        this.Disposing = null;
      }

      if (m_startScene != null) {
        m_rootScene.RemoveChild(m_startScene);
        m_startScene.Dispose();
        this.DestroyManagedContentManager(m_startContentManager);
      }

      if (m_game != null) {
        this.m_game.FramePulsate -= this.OnBeforeUpdateFrame;
      }

      // Stops activators whose actions have not finished; finished ones have already removed
      // themselves in AddActivator.
      if (m_activators != null) {
        foreach (ActionActivator activator in m_activators) {
          activator.Stop();
        }
        m_activators = null;
      }

      // Controls are disabled before ClearPrevious disposes them.
      EnableControls(false);

      ClearPrevious();

      if (m_soundManager != null) {
        m_soundManager.StopAll();
        m_soundManager.Dispose();
        m_soundManager = null;
      }

      if (m_rootScene != null) {
        m_rootScene.Dispose();
      }

      // Only the reference is dropped, because the common manager comes from the caller and is not
      // in m_contentMangers.
      m_globalContentManager = null;
      if (m_contentMangers != null) {
        foreach (IContentManager manager in m_contentMangers) {
          manager.Dispose();
        }
        m_contentMangers.Clear();
      }
    }

    /// <summary>
    /// The delay is in milliseconds; controls are disabled at once, so no selection can start while
    /// the popup is pending.
    /// </summary>
    protected virtual void Finish(FinishResult result, double delay = 2000) {
      this.EnableControls(false);
      this.FinishPopup(result, delay);
    }

    /// <summary>
    /// A null result, as sent by OnResponseError, closes the game without a popup. Otherwise the
    /// win is recorded for Stop and the finish screen is shown after the delay on the game thread.
    /// </summary>
    private void FinishPopup(FinishResult result, double delay) {
      if (result != null) {
        this.OnGameFinished(result.totalWin);
        BuildDelayedAction(() => this.ShowFinishScreen(result), delay);
      }
      else {
        FireCloseRequest(new CloseRequestEventArgs(false));
      }
    }

    #endregion

    #region UI (scene)

    /// <summary>
    /// Loads "bonus/intro/scene.object" through its own tracked content manager, which
    /// OnStartBtnPressed destroys; needs m_mainScene already built, because DimScene and
    /// CenterScene read it.
    /// </summary>
    protected virtual SceneObject BuildStartScene(IContentManager globalContentMngr) {
      SceneBuilder builder = new SceneBuilder();
      this.m_startContentManager = this.CreateManagedContentManager(m_game.Platform, globalContentMngr, this.GetPackageName());
      this.m_startScene = builder.BuildScene(m_game, this.m_startContentManager, this.m_startContentManager.Load<SceneResource>(this.GetStartPath() + "scene.object"));
      this.m_startScene.FindById<AbstractButton>("start.button").Up += (b, t1, t2) => this.OnStartBtnPressed();
      this.DimScene();
      this.CenterScene(this.m_startScene);
      return this.m_startScene;
    }

    protected virtual void DimScene() {
      FadeSceneObject fadeBg = new FadeSceneObject(this.m_game, this.m_globalContentManager);
      fadeBg.Id = this.ResConfig.backgroundLoadingSprite;

      // The fade copies the position, size and origin of the round's "container" child, or of its
      // first component, so it covers exactly the round area.
      SceneObjectModel containerModel = (m_mainScene.FindById<SceneObject>("container") ?? (SceneObject)m_mainScene.Components.All[0]).Model;
      fadeBg.Model.Position = new Vector2D(containerModel.Position.X, containerModel.Position.Y);
      fadeBg.Model.Size = new Size(containerModel.Size.Width, containerModel.Size.Height);
      fadeBg.Model.Origin = new Vector2D(containerModel.Origin.X, containerModel.Origin.Y);
      m_rootScene.AddChild(fadeBg);
    }

    /// <summary>
    /// Unlike DimScene, the fade goes into the given container without being sized to the round
    /// scene.
    /// </summary>
    protected void DimSceneV2(SceneObject container) {
      FadeSceneObject fadeBg = new FadeSceneObject(this.m_game, this.m_globalContentManager);
      container.AddChild(fadeBg);
      m_rootScene.AddChild(container);
    }

    protected virtual bool ShowStartUpScreen() {
      return !this.m_startParams.IsRestored;
    }

    /// <summary>
    /// Also reached from OnNavigateBack, so back on the start popup behaves like pressing start.
    /// </summary>
    protected virtual void OnStartBtnPressed() {
      SceneObject bg = m_rootScene.FindById<SceneObject>(ResConfig.backgroundLoadingSprite);
      if (bg != null) {
        m_rootScene.RemoveChild(bg);
      }

      m_rootScene.RemoveChild(m_startScene);
      this.DestroyManagedContentManager(this.m_startContentManager);

      m_popupOpened = PopupOpened.Closed;
      EnableControls(true);

      m_soundManager.Play("start_button");
    }

    /// <summary>
    /// Loads the round scene from the round path, for example "bonus/round1/scene.object" in round
    /// 1, and centers it.
    /// </summary>
    protected virtual SceneObject BuildMainScene() {
      SceneBuilder bld = new SceneBuilder();

      SlotsGame game = m_game;
      this.m_roundContentManager = CreateManagedContentManager(m_game.Platform, m_globalContentManager, this.GetPackageName());
      SceneObject mainScene = bld.BuildScene(game, m_roundContentManager, m_roundContentManager.Load<SceneResource>(this.GetRoundPath() + "scene.object"));

      // May be null; UpdateTotalWinText checks for that.
      this.m_textTotalWin = this.GetTotalWinText(mainScene);

      this.FillSelectionControls(mainScene);

      Utils.CenterScene(mainScene, game);
      Utils.FixSlotCoordinateSystemPosition(mainScene);

      return mainScene;
    }

    /// <summary>
    /// Button mode wires existing Button elements found by id; otherwise Utils.BuildButton makes
    /// each element touchable. In both modes a control disables itself when tapped, so it cannot be
    /// picked twice.
    /// </summary>
    protected virtual void FillSelectionControls(SceneObject scene) {
      string pattern = this.GetSelectionsPattern(m_currRound);
      int selectionsCount = this.GetSelectionsAvailable(m_currRound);
      m_selectionControls.Clear();

      if (AreSelectionsButtons()) {
        for (int i = 0; i < selectionsCount; i++) {
          Button btnSelection = scene.FindById<Button>(string.Format(pattern, i + 1));
          // The copy is needed because a for-loop variable is shared across iterations; without
          // it, each handler would see the final value of i. Choices are 0-based, while ids use i
          // + 1.
          int choise = i;
          btnSelection.Up += (b, t1, t2) => {
            btnSelection.IsTouchable = false;
            OnItemSelected(choise);
          };

          m_selectionControls.Add(btnSelection);
          HandleSelectionControlInit(i, btnSelection, scene);
        }
      }
      else {
        for (int i = 0; i < selectionsCount; i++) {
          SceneObject selectionControl = Utils.BuildButton(string.Format(pattern, i + 1), scene);
          int choise = i;
          selectionControl.Touch += (b, t) => {
            selectionControl.IsTouchable = false;
            OnItemSelected(choise);
          };
          m_selectionControls.Add(selectionControl);
          HandleSelectionControlInit(i, selectionControl, scene);
        }
      }
    }

    protected virtual void HandleSelectionControlInit(int selectionIndex, SceneObject control, SceneObject scene) {}

    /// <summary>
    /// The value is truncated to int before formatting, so 1234.7 is formatted as 1234.
    /// </summary>
    protected virtual void UpdateTotalWinText() {
      if (m_textTotalWin != null) {
        m_textTotalWin.Text = ((int)m_totalWin).StringSeparatedByCommaFromNumber();
      }
    }

    /// <summary>
    /// Runs from the delayed timer. The totals are stored before the disposed check, so GetWin
    /// returns the final win even if the plugin is torn down before the popup shows.
    /// </summary>
    protected virtual void ShowFinishScreen(FinishResult result) {
      Log.Debug("ShowFinishScreen: " + result);
      m_totalWin = result.totalWin;
      this.ResultingWin = (int)result.totalWin;
      if (this.IsDisposed) return;

      m_popupOpened = PopupOpened.Finish;

      SceneObject finishScene = BuildFinishScene(result.isWinning);

      TextSceneObject textWin = finishScene.FindById<TextSceneObject>((result.isWinning ? this.ResConfig.finalPopupTotalwin : this.ResConfig.finalPopupTotalwinLoseCase));
      TextSceneObject textFormula = finishScene.FindById<TextSceneObject>((result.isWinning ? this.ResConfig.finalPopupFormula : this.ResConfig.finalPopupFormulaLoseCase));
      this.FillFinishScreenTotalWin(result, textWin);
      this.FillFininshScreenFormula(result, textFormula);

      // The share checkbox may be a legacy or a SceneV2 widget; whichever is found starts in the
      // sharing-enabled state and is shown only while sharing is active.
      var checkbox = finishScene.FindById<AbstractButton>(this.ResConfig.finalPopupShareCheckbox);
      var checkboxSceneV2 = finishScene.FindById<Evtero.SceneV2.Widgets.AbstractButton>(this.ResConfig.finalPopupShareCheckbox);
      if (checkbox != null)
      {
        checkbox.Down = _socialService.IsSharingEnabled();
        Utils.SetVisibility(checkbox, _socialService.IsSharingActive);
      }
      if (checkboxSceneV2 != null)
      {
        checkboxSceneV2.Down = _socialService.IsSharingEnabled();
        Utils.SetVisibility(checkboxSceneV2, _socialService.IsSharingActive);
      }

      // Back always closes; when a checkbox is down, it first raises ShareBonusGame and marks the
      // close request as shared.
      finishScene.FindById<SceneObject>(this.ResConfig.finalPopupBackButton).TouchUp += (o, t1, t2) => {
        var args = new CloseRequestEventArgs(false);
        if ((checkbox != null && checkbox.Down) || (checkboxSceneV2 != null && checkboxSceneV2.Down))
        {
          args = new CloseRequestEventArgs(true);
          this.SendShareRequest(result);
        }
        FireCloseRequest(args);
      };

      // The plain dim is used unless an iPad footer border was added, in which case the fade goes
      // into a new empty container.
      if (finishScene != null && !m_isIpadMinigameFooter)
      {
        this.DimScene();
      }
      else
      {
        this.DimSceneV2(new SceneObject(m_game, m_globalContentManager));
      }

      // Added after the dim layer, so the popup sits above it.
      m_rootScene.AddChild(finishScene);
      this.PlayFinishSound(result);
    }

    protected void FireCloseRequest(CloseRequestEventArgs args) {
      if (CloseRequest != null) {
        CloseRequest.Invoke(this, args);
      }
    }

    /// <summary>
    /// The win is truncated to long for the share event.
    /// </summary>
    protected void SendShareRequest(FinishResult result) {
      ShareBonusGame(this, new BonusGameShareEventArgs((long)result.totalWin, m_subGameId));
    }

    /// <summary>
    /// Replaces the round sound manager with one loaded from the win or lose folder, then plays its
    /// music, looping as the result says, plus the transition sound.
    /// </summary>
    protected virtual void PlayFinishSound(FinishResult result) {
      this.m_soundManager.Stop("bg_music");
      this.m_soundManager.Dispose();
      m_soundManager = BaseSoundManager.Manager(m_game, StateType.MiniGame, new PackageInfo(this.GetGameCommonPacakgeName() + ".zip", this.PathForFinishSoundManager(result.isWinning)));
      this.m_soundManager.Play("bg_music", result.isLooped);

      m_soundManager.Play("moveToWinScreen");
    }

    /// <summary>
    /// For example, round 2 with a loss gives "bonus/round2/lose".
    /// </summary>
    protected virtual string PathForFinishSoundManager(bool isWin) {
      return string.Format("bonus/round{0}/{1}", m_currRound, isWin ? "win" : "lose");
    }

    protected virtual void FillFinishScreenTotalWin(FinishResult result, TextSceneObject textWin) {
      textWin.Text = ((int)result.totalWin).StringSeparatedByCommaFromNumber();
    }

    /// <summary>
    /// Skipped when the initial bet is zero, which avoids dividing by it; a win of 500 on a bet of
    /// 50 gives "10 x 50 = 500" before separators are applied.
    /// </summary>
    protected virtual void FillFininshScreenFormula(FinishResult result, TextSceneObject textFormula) {
      if (Math.Abs(result.initialBet) > 0) {
        textFormula.Text = (result.totalWin / result.initialBet).StringSeparatedByCommaFromNumber() +
          " x " + result.initialBet.StringSeparatedByCommaFromNumber() + " = "
          + (result.totalWin).StringSeparatedByCommaFromNumber();
      }
    }

    /// <summary>
    /// Tries the legacy resource first; when that load returns null, it loads the same path as a
    /// SceneV2 resource, builds its "root" object and initializes it at once. The manager stays
    /// tracked until Destroy.
    /// </summary>
    protected virtual SceneObject BuildFinishScene(bool isWinning) {
      SceneBuilder builder = new SceneBuilder();
      var cm = this.CreateManagedContentManager(m_game.Platform, m_globalContentManager, this.GetPackageName());
      SceneResource sr = cm.Load<SceneResource>(GetFinishPath(m_currRound, isWinning) + "scene.object");
      SceneObject sceneObject = null;

      if (sr != null) {
        sceneObject = builder.BuildScene(m_game, cm, sr);
        CenterScene(sceneObject);
      }
      else {
        Evtero.Scene.SceneBuilder builderV2 = new Evtero.Scene.SceneBuilder(m_game, cm);
        Evtero.SceneV2.Resource.SceneResource srv2 = cm.Load<Evtero.SceneV2.Resource.SceneResource>(GetFinishPath(m_currRound, isWinning) + "scene.object");
        sceneObject = builderV2.BuildSceneObject<SceneObject>("root", srv2);
        sceneObject.Initialize();
        Utils.CenterScene(sceneObject, m_game);
      }

      return sceneObject;
    }


    /// <summary>
    /// Off iPad, the origin centers the popup's first child on the round container. For example,
    /// with a round width of 1000, a child width of 600 and a zero round origin and position,
    /// origin X is -200; heights of 700 and 400 give origin Y -150.
    /// </summary>
    protected virtual SceneObject CenterScene(SceneObject scene) {
      if (Utils.IsIPad) {
        Utils.CenterScene(scene, m_game);
      }
      else {
        SceneObject container = (SceneObject) scene.Components.All[0];
        SceneObject roundScene = m_mainScene.FindById<SceneObject>("container") ?? (SceneObject) m_mainScene.Components.All[0];
        scene.Model.Origin = new Vector2D(
          -(roundScene.Model.Size.Width - container.Model.Size.Width) * 0.5f + roundScene.Model.Origin.X - roundScene.Model.Position.X,
          -(roundScene.Model.Size.Height - container.Model.Size.Height) * 0.5f
        );
      }

      Utils.FixSlotCoordinateSystemPosition(scene);

      return scene;
    }



    #endregion

    #region BackEvent

    /// <summary>
    /// Always returns true, so back is always handled here. The close is forced unless the finish
    /// popup is open.
    /// </summary>
    public bool OnNavigateBack() {
      if (m_popupOpened == PopupOpened.Start) {
        OnStartBtnPressed();
        return true;
      }
      else {
        FireCloseRequest(new CloseRequestEventArgs(false) { IsForceClose = (m_popupOpened != PopupOpened.Finish) });
        return true;
      }
    }

    #endregion

    #region Util methods

    /// <summary>
    /// Kept until Stop reports it through FireTotalWin.
    /// </summary>
    protected void OnGameFinished(double totalWin) {
      this._totalWin = totalWin;

    }

    private void FireTotalWin() {
      if (_totalWin > 0) {
        FirePointsChanged(_totalWin);
        _totalWin = 0;
      }
    }

    /// <summary>
    /// Marks the plugin disposed without releasing anything, so late replies and delayed finish
    /// screens are ignored.
    /// </summary>
    public void WillBeDestroyed() {
      m_isDisposed = true;
    }

    /// <summary>
    /// For example, "game7_common" when subGameId is 7.
    /// </summary>
    protected string GetGameCommonPacakgeName() {
      return this.GetGlobalPckgName() + "_common";
    }

    protected string GetGlobalPckgName() {
      return "game" + m_subGameId;
    }

    protected string GetStartPath() {
      return this.m_bonusPath + "/intro/";
    }

    protected virtual string GetRoundPath() {
      return this.m_bonusPath + "/round" + m_currRound + "/";
    }

    /// <summary>
    /// Adds the result folder to the round path, for example "bonus/round1/win/".
    /// </summary>
    protected virtual string GetFinishPath(int forRound, bool isWinning) {
      return this.GetRoundPath() + (isWinning ? "win/" : "lose/");
    }

    #endregion

    #region IPayableGameInfo members

    public int GetWin() { return this.ResultingWin;  }
    #endregion

    #region util methods

    protected virtual TextSceneObject GetTotalWinText(SceneObject scene) {
      return scene.FindById<TextSceneObject>("totalwin.text");
    }

    protected virtual bool AreSelectionsButtons() {
      return true;
    }

    protected virtual string PathForSoundManager() {
      return string.Format("bonus/round{0}", m_currRound);
    }

    #endregion

    #region game logic
    /// <summary>
    /// Sets the gate flag and the touchability of every selection control together.
    /// </summary>
    protected virtual void EnableControls(bool enable) {
      m_sceneControlsEnabled = enable;
      if (m_selectionControls != null) {
        foreach (SceneObject control in m_selectionControls) {
          control.IsTouchable = enable;
        }
      }
    }

    /// <summary>
    /// The sound plays after the request is sent; the reply comes back later through OnResponse.
    /// </summary>
    protected virtual void OnItemSelected(int selection) {
      if (!m_sceneControlsEnabled) return;
      Log.Debug("OnItemSelected: selection=" + selection + (m_cheatOnNextSelection ? " (cheating)" : ""));

      EnableControls(false);
      SendSelectionRequest(selection);

      m_soundManager.Play("item");
    }

    /// <summary>
    /// A reply that arrives after Destroy or WillBeDestroyed is dropped instead of being passed on.
    /// </summary>
    protected void OnResponse(BonusLevelResponse response, int selection) {
      Log.Debug("OnResponse: amount=" + response.amount + ", icons=" + Utils.ToString(response.icons));
      if (this.IsDisposed) return;
      OnSelectionResponse(response, selection);
    }

    /// <summary>
    /// Passing null to Finish closes the game without a finish popup.
    /// </summary>
    protected virtual void OnResponseError(BonusLevelResponse response) {
      Finish(null);
    }
    #endregion


    #region delayed actions

    protected delegate void DelayedAction();

    /// <summary>
    /// The completion handler unsubscribes itself and removes the activator, so the list holds only
    /// unfinished activators for Destroy to stop. It is declared before it is assigned so the
    /// lambda can refer to itself. A null activator, or one without an action, is ignored.
    /// </summary>
    protected void AddActivator(ActionActivator actvtr, bool autostart = false) {
      if (m_activators == null) {
        m_activators = new List<ActionActivator>();
      }

      if (actvtr != null && actvtr.Action != null) {
        Action done = null;
        done = () => {
          actvtr.Action.Done -= done;
          RemoveActivator(actvtr);
        };
        actvtr.Action.Done += done;

        m_activators.Add(actvtr);
        if (autostart) {
          actvtr.Start();
        }
      }
    }

    protected void RemoveActivator(ActionActivator actvtr) {
      if (m_activators != null && actvtr != null) {
        m_activators.Remove(actvtr);
      }
    }

    #endregion

    #region helpers methods

    /// <summary>
    /// Runs on the game context and does nothing once disposed. The object is removed from its
    /// actual parent, or from the round scene if it has none.
    /// </summary>
    protected void RemoveFromMainScene(SceneObject obj, bool dispose = true) {
      ContextMarshaller.Marshal(m_game, () => {
        if (!IsDisposed && obj != null) {
          if (obj.SceneParent != null) {
            obj.SceneParent.RemoveChild(obj);
          }
          else {
            m_mainScene.RemoveChild(obj);
          }
          if (dispose) {
            obj.Dispose();
          }
        }
      });
    }
    /// <summary>
    /// Disposes the round scene, its content manager and the selection controls; m_mainScene is set
    /// to null, so a second call does nothing.
    /// </summary>
    protected virtual void ClearPrevious() {
      if (m_mainScene != null) {
        m_rootScene.RemoveChild(m_mainScene);
        m_mainScene.Dispose();
        this.DestroyManagedContentManager(m_roundContentManager);
        m_roundContentManager = null;

        if (m_selectionControls != null) {
          foreach (SceneObject selectionControl in m_selectionControls) {
            selectionControl.Dispose();
          }
          m_selectionControls.Clear();
        }
        m_mainScene = null;
      }
    }

    private void FirePointsChanged(double count) {
      if (PointsChanged != null) {
        PointsChanged(this, new CountChangedEventArgs(count, false));
      }
    }

    protected static void SetVisibility(SceneObject obj, bool visible)
    {
      Utils.SetVisibility(obj, visible);
    }
    #endregion


    /// <summary>
    /// A one-shot timer in milliseconds: SynchronizingObject raises Elapsed on the game thread, and
    /// the handler disposes the timer before running the action. Destroy does not stop the timer,
    /// so actions check IsDisposed themselves.
    /// </summary>
    protected void BuildDelayedAction(DelayedAction action, double delay) {
      var timer = new System.Timers.Timer(delay);
      timer.SynchronizingObject = new SynchronizingObject(this.m_game.Platform.GameThreadEnvironment.SynchronizationContext);
      System.Timers.ElapsedEventHandler handler = (s, a) => {
        timer.Dispose();
        action();
      };
      timer.Elapsed += handler;
      timer.AutoReset = false;
      timer.Start();
    }

    /// <summary>
    /// A non-looping video sized to the resource screen; its origin is minus half that size, so
    /// 1024 by 768 gives (-512, -384) and centers it on its position.
    /// </summary>
    public static VideoSceneObject CreateFullScreenVideo(string name, SlotsGame game, IContentManager cm) {
      VideoSceneObject v = new VideoSceneObject(game, cm, null) {
        VideoName = name
      };
      v.Initialize();
      v.VideoPlayer.Loop = false;
      v.TextureRenderer.DimensionSource = DimensionSource.Viewport;
      v.Model.HPositionAlignment = HAlignment.Center;
      v.Model.VPositionAlignment = VAlignment.Center;
      v.Model.Size = game.DeviceScreen.ResourcesSize;
      v.Model.Origin = new Vector2D(-game.DeviceScreen.ResourcesSize.Width * 0.5f, -game.DeviceScreen.ResourcesSize.Height * 0.5f);
      return v;
    }

    /// <summary>
    /// Either the end of the video or a tap stops the start sound, then removes and disposes the
    /// video.
    /// </summary>
    protected void AddStartVideoHandlers(VideoSceneObject videoBig) {
      videoBig.VideoPlayer.Done += () => {
        m_soundManager.Stop("start_bonus");
        RemoveFromMainScene(videoBig);
      };
      Utils.BuildButton(videoBig);
      videoBig.TouchUp += (SceneObject o, Touch touch, Touch upTouch) => {
        m_soundManager.Stop("start_bonus");
        RemoveFromMainScene(videoBig);
      };
    }

    /// <summary>
    /// State that lets VideoOnDone restore the scene position saved by AddFullScreenVideo.
    /// </summary>
    private VideoPlayer m_videPlayer;
    private Vector2D m_rootScenePosition;
    private SceneObject m_fixedScene;

    /// <summary>
    /// The video origin is offset by the scene position and drawn on top. The scene position is
    /// saved first, because the non-iPad fix may move the scene and VideoOnDone restores it.
    /// </summary>
    protected void AddFullScreenVideo(VideoSceneObject v, SceneObject scene) {
      v.Model.Origin = v.Model.Origin + scene.Model.Position;
      v.DrawOrder = int.MaxValue;

      m_videPlayer = v.VideoPlayer;
      m_videPlayer.Done += VideoOnDone;
      m_videPlayer.Stopped += VideoOnDone;

      m_rootScenePosition = scene.Model.Position;
      m_fixedScene = scene;
      if (!Utils.IsIPad) {
        Utils.FixSlotCoordinateSystemPosition(scene);
      }

      scene.AddChild(v);
    }

    /// <summary>
    /// Handles both Done and Stopped and unsubscribes from both, so the restore runs once whichever
    /// comes first.
    /// </summary>
    void VideoOnDone() {
      m_videPlayer.Done -= VideoOnDone;
      m_videPlayer.Stopped -= VideoOnDone;
      m_videPlayer = null;

      m_fixedScene.Model.Position = m_rootScenePosition;
      m_fixedScene = null;
    }

    /// <summary>
    /// For example, 999 gives 1.0, 5000 gives 0.9, 250000 gives 0.8, and 1000000 or more gives
    /// 0.65.
    /// </summary>
    protected Vector2D GetScale(double number) {
      if (number < 1000) {
        return this.m_textScales[0];
      }
      if (number < 10000) {
        return this.m_textScales[1];
      }
      if (number < 1000000) {
        return this.m_textScales[2];
      }
      return this.m_textScales[3];
    }

    /// <summary>
    /// Which popup is on screen; read by OnNavigateBack.
    /// </summary>
    protected enum PopupOpened {
      Closed,
      Start,
      Finish
    }

    /// <summary>
    /// Game ids of the bonus game patterns; pattern 1 is the plain bonus game (game 1).
    /// </summary>
    protected static class PattentType {
      public const int Pattent1 = MinigameType.BonusGame;
    }
  }
}
