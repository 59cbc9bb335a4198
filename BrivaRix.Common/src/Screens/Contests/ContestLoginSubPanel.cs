/*
 * Login sub-panel built from sceneContestFB.object with a SceneBuilder supplied by the caller,
 * whose button with id FbButton sends clicks straight to the handler's OnLogin. Init first runs
 * the base class's Init, then picks the button state from the contest's FacebookRewardBonus,
 * writing the amount into the last CoinsText only when it is positive.
 */
using System.Linq;
using BrivaRix.Common.Screens.Contests.Data;
using Evtero;
using Evtero.Content;
using Evtero.Scene;
using Evtero.SceneV2;
using Evtero.SceneV2.Resource;
using Evtero.SceneV2.Widgets;
using BrivaRix.Common.Utils;
using Slots.Common.Helpers;
using Slots.Common.Utils;

namespace BrivaRix.Common.Screens.Contests
{
  internal class ContestLoginSubPanel : ContestSubPanel
  {

    private enum FConnectButtonState
    {
      [Value("up3")]
      Normal,

      [Value("up2")]
      WithBonus
    }

    private enum TitleState
    {
      [Value("contest_now")]
      Join,

      [Value("enter_from_level")]
      EnterFromLevel
    }

    private readonly IContestPanelEventHandler _eventHandler;
    private readonly Evtero.Scene.SceneObject _sceneObject;
    private readonly Button _login;
    private readonly SceneObject _title;
    public override SceneObject SceneObject { get { return _sceneObject; } }

    public ContestLoginSubPanel(SceneBuilder sceneBuilder, IContentManager contentManager, IContestPanelEventHandler eventHandler)
    {
      _eventHandler = eventHandler;
      var resource = contentManager.Load<SceneResource>("sceneContestFB.object");
      _sceneObject = sceneBuilder.BuildSceneObject<Evtero.Scene.SceneObject>("root", resource);
      _login = _sceneObject.FindById<Button>("FbButton");
      // The method group binds to the handler passed in, not to a field, so that handler stays the
      // click target for the panel's lifetime.
      _login.Clicked += eventHandler.OnLogin;
      _title = _sceneObject.FindById<SceneObject>("Title");
      _soundManager.Subscribe(_login);
    }

		public override void Init(ContestInfo contest)
    {
      base.Init(contest);
	    // A zero or negative bonus leaves CoinsText untouched and posts Normal.
	    if (contest.FacebookRewardBonus > 0)
	    {
		    _sceneObject.FindAllById<TextSceneObject>("CoinsText").Last().Text = string.Format("${0}", contest.FacebookRewardBonus.ToCommaSeparatedString());
		    _login.PostStateMachineEvent(FConnectButtonState.WithBonus);
	    }
	    else
				_login.PostStateMachineEvent(FConnectButtonState.Normal);
    }
  }
}
