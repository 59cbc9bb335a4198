/*
 * Shows the contest login panel: the constructor builds the scene from
 * sceneContestConnectToFacebook.object, wires the first Button to the handler's OnLogin and
 * registers it with the sound manager. ContestPanel creates it when entering State.Login and then
 * assigns FacebookRewardCoins, whose setter refreshes the button's text and state.
 */
using System;
using System.Linq;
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
  internal class ContestLoginPanel : ContestPanelState
  {
    private enum FConnectButtonState
    {
      [Value("up")]
      Normal,

      [Value("up2")]
      WithBonus
    }

    private readonly Evtero.Scene.SceneObject _sceneObject;
    private readonly Button _login;
    private long _facebookRewardCoins;

    public override SceneObject SceneObject
    {
      get { return _sceneObject; }
    }

    public long FacebookRewardCoins
    {
      get { return _facebookRewardCoins; }
      set
      {
        _facebookRewardCoins = value;
        // Every assignment re-runs the refresh, so the button always reflects the latest amount.
        UpdateFConnectBtn();
      }
    }

    private void UpdateFConnectBtn()
    {
      if (FacebookRewardCoins > 0)
      {
        // Last() throws if the scene has no CoinsText object; if there are several, only the final
        // one in search order gets the amount.
        _sceneObject.FindAllById<TextSceneObject>("CoinsText").Last().Text = string.Format("${0}", FacebookRewardCoins.ToCommaSeparatedString());
        _login.PostStateMachineEvent(FConnectButtonState.WithBonus);
      }
      else
        _login.PostStateMachineEvent(FConnectButtonState.Normal);
    }

    public ContestLoginPanel(IContentManager contentManager, IContestPanelEventHandler eventHandler)
      : base(eventHandler)
    {
      var sceneBuilder = new SceneBuilder(Static.Game, contentManager);
			var resource = contentManager.Load<SceneResource>("sceneContestConnectToFacebook.object");
      _sceneObject = sceneBuilder.BuildSceneObject<SceneObject>("root", resource);
      _login = _sceneObject.FindByType<Button>().First();
			// The lambda reads the EventHandler field when the click happens rather than capturing
			// the constructor argument.
			_login.Clicked += () => { EventHandler.OnLogin(); };
      _soundManager.Subscribe(_login);
    }
  }
}
