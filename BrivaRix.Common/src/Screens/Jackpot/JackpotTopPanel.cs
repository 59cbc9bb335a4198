/*
 * Drives a jackpot top bar with five pool buttons (Ultimate, Super, Grand, Major, Minor), each
 * showing its prize or a closed marker, a tooltip filled in with the current bet, and states
 * switched by named state-machine events. InitializeComponents looks up the buttons and their
 * child text and scene objects by id. OnInitialized then needs those fields: it registers the
 * buttons in a lookup, builds a separate show button, and wires clicks to tooltips and to three
 * public events. UpdateJackpotInfo records which pools are closed, and UpdateJackpotState reads
 * that record, so state updates follow the most recent info update.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using BrivaRix.Common.Managers.Jackpot;
using BrivaRix.Common.Screens.Popups;
using BrivaRix.Common.Utils;

using Evtero;
using Evtero.Content;
using Evtero.Scene;
using Evtero.SceneV2;
using Evtero.SceneV2.Resource;
using Evtero.SceneV2.Widgets;
using Evtero.Events;
using Slots.Common.Utils;

namespace BrivaRix.Common.Screens.Jackpot
{
  [SceneResource("Jackpot/TopPanel/sceneTopBar@.object",ScreenConstructor.SharedCM)]
  public class JackpotTopPanel: Screen
  {
    #region Constants

    /// <summary>
    /// Passed to the base constructor as the folder holding the scene named by the constructor's
    /// sceneName.
    /// </summary>
    private const string SCENE_FOLDER = "Jackpot/TopPanel";
    /// <summary>
    /// Loaded by ResourceHelper as its own object, outside the main scene, to become ShowButton.
    /// </summary>
    private const string SCENE_BUTTON_NAME = "sceneButton.object";

    /// <summary>
    /// Shown as the pool amount when a pool is missing from the info list or its status is Closed.
    /// </summary>
    private const string CLOSED_JACKPOT_TEXT = "CLOSED";
    #endregion

    #region Variables

    /// <summary>
    /// Created in LoadInternalResources, so it stays null until OnInitialized has run.
    /// </summary>
    private ResourceHelper           _resourceHelper;
    /// <summary>
    /// Button whose tooltip was shown last; ShowToolTip hides it before showing another. It is
    /// never cleared.
    /// </summary>
    private Button                   _lastToolTipButton;

    protected Button _openBtn;
    protected Button _infoBtn;
    protected Button _major;
    protected Button _super;
    protected Button _ultimate;
    protected Button _grand;
    protected Button _minor;
    protected TextSceneObject _majorPoolCoins;
    protected TextSceneObject _superPoolCoins;
    protected TextSceneObject _ultimatePoolCoins;
    protected TextSceneObject _grandPoolCoins;
    protected TextSceneObject _minorPoolCoins;
    protected MultilineTextSceneObject _majorTxtInfo;
    protected MultilineTextSceneObject _superTxtInfo;
    protected MultilineTextSceneObject _ultimateTxtInfo;
    protected MultilineTextSceneObject _grandTxtInfo;
    protected MultilineTextSceneObject _minorTxtInfo;
    protected SceneObject _majorwinner;
    protected SceneObject _superwinner;
    protected SceneObject _ultimatewinner;
    protected SceneObject _grandwinner;
    protected SceneObject _minorwinner;
    protected SceneObject _majoruser_name;
    protected SceneObject _superuser_name;
    protected SceneObject _ultimateuser_name;
    protected SceneObject _granduser_name;
    protected SceneObject _minoruser_name;
    protected TextSceneObject _majoruser_nameName;
    protected TextSceneObject _superuser_nameName;
    protected TextSceneObject _ultimateuser_nameName;
    protected TextSceneObject _granduser_nameName;
    protected TextSceneObject _minoruser_nameName;

    #endregion

    #region Properties

    /// <summary>
    /// Built in LoadInternalResources from SCENE_BUTTON_NAME; a click raises OnShowBtnPressed.
    /// </summary>
    public Button ShowButton { get; private set; }

    /// <summary>
    /// Raised when the info button found by id "InfoBtn" is clicked.
    /// </summary>
    public event Action OnInfoBtnPressed;
    #endregion

    #region Avoid iOS AOT

    /// <summary>
    /// Cached event names used by ShowToolTip and UpdateJackpotState. The per-pool methods further
    /// down build their FastStrings from string literals instead.
    /// </summary>
    private readonly FastString STATE_NAME_ACTIVE = FastString.Make("active");

    private readonly FastString STATE_NAME_INACTIVE = FastString.Make("inactive");

    private readonly FastString STATE_NAME_SHOW_WINNERS = FastString.Make("show_winners");

    private readonly FastString STATE_NAME_HIDE_TOOLTIP = FastString.Make("info_hide");

    private readonly FastString STATE_NAME_SHOW_TOOLTIP = FastString.Make("info_show");
    #endregion

    /// <summary>
    /// Filled in OnInitialized; until then ShowToolTip and UpdateJackpotState find no key and do
    /// nothing.
    /// </summary>
    private Dictionary<JackpotPoolName, Button> _jackpotObjects = new Dictionary<JackpotPoolName, Button>();

    /// <summary>
    /// Pools found missing or closed by the last UpdateJackpotInfo call that got past its
    /// empty-input check.
    /// </summary>
    private List<JackpotPoolName>  _closedJackpots = new List<JackpotPoolName>();
    /// <summary>
    /// Holds the first tooltip text seen for each pool; GetTultipInfoText uses it as the format
    /// string on every later call.
    /// </summary>
    private Dictionary<JackpotPoolName, string> _tooltipTemplates = new Dictionary<JackpotPoolName, string>();
    public event Action OnHideBtnPressed;
    public event Action OnShowBtnPressed;
        
    public JackpotTopPanel(IHierarchicContentManager contentManager, string sceneName)
      :base(SCENE_FOLDER, sceneName, contentManager)
    {
      
    }

    #region UIScene

    /// <summary>
    /// The base is disposed first. ContentManager is released whether disposing is true or false,
    /// but subscribers to the three events are dropped only when disposing is true.
    /// </summary>
    protected override void Dispose(bool disposing)
    {
      base.Dispose(disposing);

      ContentManager.DisposeIfNotNull();
      if (disposing)
      {
        OnInfoBtnPressed = OnHideBtnPressed = OnShowBtnPressed = null;
      }
    }
    
    /// <summary>
    /// Uses the scene builder that the Screen base provides, so this must run after the base has
    /// set up _sceneBuilder.
    /// </summary>
    private void LoadInternalResources()
    {
      _resourceHelper = new ResourceHelper(ContentManager, _sceneBuilder);

      ShowButton = 
        _resourceHelper.LoadButton(SCENE_BUTTON_NAME);
      ShowButton.Clicked += () => OnShowBtnPressed.SafeInvoke();
    }
    
    /// <summary>
    /// Dictionary.Add throws on a duplicate key, so this must run only once per instance. It also
    /// reads the button fields, so InitializeComponents must have set them first.
    /// </summary>
    protected override void OnInitialized()
    {
      LoadInternalResources();

      _jackpotObjects.Add(JackpotPoolName.Ultimate, _ultimate);
      _jackpotObjects.Add(JackpotPoolName.Super, _super);
      _jackpotObjects.Add(JackpotPoolName.Grand, _grand);
      _jackpotObjects.Add(JackpotPoolName.Major, _major);
      _jackpotObjects.Add(JackpotPoolName.Minor, _minor);

      _infoBtn.Clicked += InfoBtnPressed;

      // Each pool button opens its own tooltip. The lambdas capture fixed pool names, so the
      // mapping does not depend on _jackpotObjects.
      _ultimate.Clicked += () => ShowToolTip(JackpotPoolName.Ultimate);
      _super.Clicked += () => ShowToolTip(JackpotPoolName.Super);
      _grand.Clicked += () => ShowToolTip(JackpotPoolName.Grand);
      _major.Clicked += () => ShowToolTip(JackpotPoolName.Major);
      _minor.Clicked += () => ShowToolTip(JackpotPoolName.Minor);

      // The button found by id "OpenBtn" raises OnHideBtnPressed, not OnShowBtnPressed.
      _openBtn.Clicked += () => OnHideBtnPressed.SafeInvoke();
    }

    /// <summary>
    /// Hides the previous tooltip, then shows the requested one and remembers it. Example: after
    /// clicking Major and then Super, Major gets info_hide and Super gets info_show. Clicking Major
    /// twice posts info_hide and then info_show to Major.
    /// </summary>
    private void ShowToolTip(JackpotPoolName name)
    {
      if (_lastToolTipButton != null)
      {
        _lastToolTipButton.StateMachine.PostEvent(new ParamEvent<FastString>(STATE_NAME_HIDE_TOOLTIP));
      }
      if (_jackpotObjects.ContainsKey(name))
      {
        _jackpotObjects[name].StateMachine.PostEvent(new ParamEvent<FastString>(STATE_NAME_SHOW_TOOLTIP));
        _lastToolTipButton = _jackpotObjects[name];
      }
    }

    private void InfoBtnPressed()
    {
      OnInfoBtnPressed.SafeInvoke();
    }

    /// <summary>
    /// If either collection is empty, the method returns before changing any text, so
    /// _closedJackpots keeps its earlier contents. Otherwise bets must hold an entry for all five
    /// pools, because GetTultipInfoText indexes it directly and a missing key throws.
    /// </summary>
    public void UpdateJackpotInfo(List<JackpotPoolInfo> jpPools, Dictionary<JackpotPoolName, long> bets)
    {
      if (jpPools.Count == 0 || bets.Count == 0)
        return;
      // Cleared here so that the GetPoolValue calls below rebuild the closed set from this update
      // alone.
      _closedJackpots.Clear();

      _ultimatePoolCoins.Text = GetPoolValue(jpPools, JackpotPoolName.Ultimate);
      _superPoolCoins.Text = GetPoolValue(jpPools, JackpotPoolName.Super);
      _grandPoolCoins.Text = GetPoolValue(jpPools, JackpotPoolName.Grand);
      _majorPoolCoins.Text = GetPoolValue(jpPools, JackpotPoolName.Major);
      _minorPoolCoins.Text = GetPoolValue(jpPools, JackpotPoolName.Minor);

      // The first tooltip text seen for each pool is kept as its format string, so every call
      // replaces "{0}" with the current bet. A bet of 1500 gives
      // "1,500" in place of {0}.
      _ultimateTxtInfo.Text = GetTultipInfoText(bets, JackpotPoolName.Ultimate, _ultimateTxtInfo.Text);
      _superTxtInfo.Text = GetTultipInfoText(bets, JackpotPoolName.Super, _superTxtInfo.Text);
      _grandTxtInfo.Text = GetTultipInfoText(bets, JackpotPoolName.Grand, _grandTxtInfo.Text);
      _majorTxtInfo.Text = GetTultipInfoText(bets, JackpotPoolName.Major, _majorTxtInfo.Text);
      _minorTxtInfo.Text = GetTultipInfoText(bets, JackpotPoolName.Minor, _minorTxtInfo.Text);
    }

    /// <summary>
    /// The infoText argument matters only on the first call for a pool. After that, the widget's
    /// own text (already formatted) is passed in and ignored. string.Format throws if the stored
    /// template has unbalanced braces.
    /// </summary>
    private string GetTultipInfoText(Dictionary<JackpotPoolName, long> bets, JackpotPoolName name, string infoText)
    {
      if (!_tooltipTemplates.ContainsKey(name))
        _tooltipTemplates[name] = infoText;
      return string.Format(_tooltipTemplates[name], bets[name].ToCommaSeparatedString());
    }

    /// <summary>
    /// Takes the first entry whose Name matches, so later duplicates are ignored. Example: a
    /// missing Minor entry, or one with Status Closed, adds Minor to _closedJackpots and returns
    /// "CLOSED"; an open pool returns its Prize formatted by ToCommaSeparatedString.
    /// </summary>
    private string GetPoolValue(List<JackpotPoolInfo> jpPools, JackpotPoolName poolName)
    {
      JackpotPoolInfo poolInfo = jpPools.FirstOrDefault(pool => pool.Name == poolName);

      if (poolInfo == null || poolInfo.Status == PoolStatus.Closed)
      {
        _closedJackpots.Add(poolName);
        return CLOSED_JACKPOT_TEXT;
      }

      return poolInfo.Prize.ToCommaSeparatedString();
    }

    /// <summary>
    /// A pool marked closed by the last UpdateJackpotInfo always gets "inactive", even when active
    /// is true. Example: Grand closed and active true gives inactive. Names not in _jackpotObjects
    /// are ignored.
    /// </summary>
    public void UpdateJackpotState(JackpotPoolName jackpotName, bool active)
    {
      if (_jackpotObjects.ContainsKey(jackpotName))
      {
        if (_closedJackpots.Contains(jackpotName))
        {
          _jackpotObjects[jackpotName].StateMachine.PostEvent(new ParamEvent<FastString>(STATE_NAME_INACTIVE));
          return;
        }

        _jackpotObjects[jackpotName].StateMachine.PostEvent(active
            ? new ParamEvent<FastString>(STATE_NAME_ACTIVE)
            : new ParamEvent<FastString>(STATE_NAME_INACTIVE));
      }
    }

    /// <summary>
    /// Posts to the panel's root scene object rather than to a pool button; HideFire below posts
    /// the matching "on_fire_off".
    /// </summary>
    public void ShowFire()
    {
      _sceneObject.StateMachine.PostEvent(new ParamEvent<FastString>("on_fire_on"));
    }

    public void HideFire()
    {
      _sceneObject.StateMachine.PostEvent(new ParamEvent<FastString>("on_fire_off"));
    }
    /// <summary>
    /// The per-pool methods from here to the end of the list post literal event names straight to
    /// one button. They skip the _closedJackpots check, so Major_Active shows Major as active even
    /// after it was reported closed.
    /// </summary>
    public void Major_Active()
    {
      _major.StateMachine.PostEvent(new ParamEvent<FastString>("active"));
    }
    
    public void Major_Inactive()
    {
      _major.StateMachine.PostEvent(new ParamEvent<FastString>("inactive"));
    }
    
    public void Major_InfoShow()
    {
      _major.StateMachine.PostEvent(new ParamEvent<FastString>("info_show"));
    }
    
    public void Major_InfoHide()
    {
      _major.StateMachine.PostEvent(new ParamEvent<FastString>("info_hide"));
    }

    public void Major_ShowWinners()
    {
      _major.StateMachine.PostEvent(new ParamEvent<FastString>("show_winners"));
    }
    /// <summary>
    /// "init_winners" has no cached FastString field; each pool's InitWinners method builds it from
    /// a literal, like the methods around it.
    /// </summary>
    public void Major_InitWinners()
    {
      _major.StateMachine.PostEvent(new ParamEvent<FastString>("init_winners"));
    }
    /// <summary>
    /// Same set of six events as the Major methods, posted to the Super button.
    /// </summary>
    public void Super_Active()
    {
      _super.StateMachine.PostEvent(new ParamEvent<FastString>("active"));
    }
    
    public void Super_Inactive()
    {
      _super.StateMachine.PostEvent(new ParamEvent<FastString>("inactive"));
    }
    
    public void Super_InfoShow()
    {
      _super.StateMachine.PostEvent(new ParamEvent<FastString>("info_show"));
    }
    
    public void Super_InfoHide()
    {
      _super.StateMachine.PostEvent(new ParamEvent<FastString>("info_hide"));
    }

    public void Super_ShowWinners()
    {
      _super.StateMachine.PostEvent(new ParamEvent<FastString>("show_winners"));
    }
    public void Super_InitWinners()
    {
      _super.StateMachine.PostEvent(new ParamEvent<FastString>("init_winners"));
    }
    /// <summary>
    /// Same six events, posted to the Ultimate button.
    /// </summary>
    public void Ultimate_Active()
    {
      _ultimate.StateMachine.PostEvent(new ParamEvent<FastString>("active"));
    }
    
    public void Ultimate_Inactive()
    {
      _ultimate.StateMachine.PostEvent(new ParamEvent<FastString>("inactive"));
    }
    
    public void Ultimate_InfoShow()
    {
      _ultimate.StateMachine.PostEvent(new ParamEvent<FastString>("info_show"));
    }
    
    public void Ultimate_InfoHide()
    {
      _ultimate.StateMachine.PostEvent(new ParamEvent<FastString>("info_hide"));
    }

    public void Ultimate_ShowWinners()
    {
      _ultimate.StateMachine.PostEvent(new ParamEvent<FastString>("show_winners"));
    }
    public void Ultimate_InitWinners()
    {
      _ultimate.StateMachine.PostEvent(new ParamEvent<FastString>("init_winners"));
    }
    /// <summary>
    /// Same six events, posted to the Grand button.
    /// </summary>
    public void Grand_Active()
    {
      _grand.StateMachine.PostEvent(new ParamEvent<FastString>("active"));
    }
    
    public void Grand_Inactive()
    {
      _grand.StateMachine.PostEvent(new ParamEvent<FastString>("inactive"));
    }
    
    public void Grand_InfoShow()
    {
      _grand.StateMachine.PostEvent(new ParamEvent<FastString>("info_show"));
    }
    
    public void Grand_InfoHide()
    {
      _grand.StateMachine.PostEvent(new ParamEvent<FastString>("info_hide"));
    }

    public void Grand_ShowWinners()
    {
      _grand.StateMachine.PostEvent(new ParamEvent<FastString>("show_winners"));
    }
    public void Grand_InitWinners()
    {
      _grand.StateMachine.PostEvent(new ParamEvent<FastString>("init_winners"));
    }
    /// <summary>
    /// Same six events, posted to the Minor button.
    /// </summary>
    public void Minor_Active()
    {
      _minor.StateMachine.PostEvent(new ParamEvent<FastString>("active"));
    }
    
    public void Minor_Inactive()
    {
      _minor.StateMachine.PostEvent(new ParamEvent<FastString>("inactive"));
    }
    
    public void Minor_InfoShow()
    {
      _minor.StateMachine.PostEvent(new ParamEvent<FastString>("info_show"));
    }
    
    public void Minor_InfoHide()
    {
      _minor.StateMachine.PostEvent(new ParamEvent<FastString>("info_hide"));
    }

    public void Minor_ShowWinners()
    {
      _minor.StateMachine.PostEvent(new ParamEvent<FastString>("show_winners"));
    }
    public void Minor_InitWinners()
    {
      _minor.StateMachine.PostEvent(new ParamEvent<FastString>("init_winners"));
    }
    /// <summary>
    /// The pool buttons are found in the root scene. Their children are then looked up inside each
    /// button, because ids such as "TxtInfo", "winner" and "user_name" repeat across buttons.
    /// "Name" is looked up inside each user_name object, so that object must be found first. The
    /// base runs last, after these fields are set.
    /// </summary>
    protected override void InitializeComponents()
    {
      _openBtn = _sceneObject.FindById<Button>("OpenBtn");
      _infoBtn = _sceneObject.FindById<Button>("InfoBtn");
      _major = _sceneObject.FindById<Button>("Major");
      _super = _sceneObject.FindById<Button>("Super");
      _ultimate = _sceneObject.FindById<Button>("Ultimate");
      _grand = _sceneObject.FindById<Button>("Grand");
      _minor = _sceneObject.FindById<Button>("Minor");
      _majorPoolCoins = _major.FindById<TextSceneObject>("MajorPoolCoins");
      _superPoolCoins = _super.FindById<TextSceneObject>("SuperPoolCoins");
      _ultimatePoolCoins = _ultimate.FindById<TextSceneObject>("UltimatePoolCoins");
      _grandPoolCoins = _grand.FindById<TextSceneObject>("GrandPoolCoins");
      _minorPoolCoins = _minor.FindById<TextSceneObject>("MinorPoolCoins");
      _majorTxtInfo = _major.FindById<MultilineTextSceneObject>("TxtInfo");
      _superTxtInfo = _super.FindById<MultilineTextSceneObject>("TxtInfo");
      _ultimateTxtInfo = _ultimate.FindById<MultilineTextSceneObject>("TxtInfo");
      _grandTxtInfo = _grand.FindById<MultilineTextSceneObject>("TxtInfo");
      _minorTxtInfo = _minor.FindById<MultilineTextSceneObject>("TxtInfo");
      _majorwinner = _major.FindById<SceneObject>("winner");
      _superwinner = _super.FindById<SceneObject>("winner");
      _ultimatewinner = _ultimate.FindById<SceneObject>("winner");
      _grandwinner = _grand.FindById<SceneObject>("winner");
      _minorwinner = _minor.FindById<SceneObject>("winner");
      _majoruser_name = _major.FindById<SceneObject>("user_name");
      _superuser_name = _super.FindById<SceneObject>("user_name");
      _ultimateuser_name = _ultimate.FindById<SceneObject>("user_name");
      _granduser_name = _grand.FindById<SceneObject>("user_name");
      _minoruser_name = _minor.FindById<SceneObject>("user_name");
      _majoruser_nameName = _majoruser_name.FindById<TextSceneObject>("Name");
      _superuser_nameName = _superuser_name.FindById<TextSceneObject>("Name");
      _ultimateuser_nameName = _ultimateuser_name.FindById<TextSceneObject>("Name");
      _granduser_nameName = _granduser_name.FindById<TextSceneObject>("Name");
      _minoruser_nameName = _minoruser_name.FindById<TextSceneObject>("Name");
      base.InitializeComponents();
    }
    #endregion
  }
  
  #region Components
  
  #region ResourceHelper
  
  /// <summary>
  /// Loads a SceneResource by name through the content manager and builds an object from it with
  /// the id "root".
  /// </summary>
  internal class ResourceHelper
  {
    private IContentManager _contentManager;
    private SceneBuilder    _sceneBuilder;
    
    public ResourceHelper(IContentManager contentManager, SceneBuilder sceneBuilder)
    {
      _contentManager = contentManager;
      _sceneBuilder = sceneBuilder;
    }
    
    /// <summary>
    /// Builds the loaded resource as a Button; JackpotTopPanel uses this for ShowButton.
    /// </summary>
    public Button LoadButton(string resourceName)
    {
      SceneResource sceneResource = _contentManager.Load<SceneResource>(resourceName);
      return _sceneBuilder.BuildSceneObject<Button>("root", sceneResource);
    }
    
    /// <summary>
    /// Same load as LoadButton, but builds a plain SceneObject.
    /// </summary>
    public SceneObject LoadScene(string resourceName)
    {
      SceneResource sceneResource = _contentManager.Load<SceneResource>(resourceName);
      return _sceneBuilder.BuildSceneObject<SceneObject>("root", sceneResource);
    }
  }
  #endregion
  
  #endregion
}
