using BrivaRix.Common.Screens.Popups;
using Evtero.Content;
using Evtero.Events;
using Evtero.Scene;
using Evtero.SceneV2.Widgets;
using Evtero;
using SceneObject = Evtero.Scene.SceneObject;
using Button = Evtero.SceneV2.Widgets.Button;

namespace BrivaRix.Common.Screens.Jackpot
{
	public partial class JackpotMinigameScreen : Screen
	{
		public JackpotMinigameScreen(IContentManager contentManager) : base(contentManager, "scene.object")
		{
		}

		public void WinPopup_MajorHide()
		{
			_winPopup.StateMachine.PostEvent(new ParamEvent<FastString>("major_hide"));
		}

		public void WinPopup_GrandShow()
		{
			_winPopup.StateMachine.PostEvent(new ParamEvent<FastString>("grand_show"));
		}

		public void WinPopup_UltimateHide()
		{
			_winPopup.StateMachine.PostEvent(new ParamEvent<FastString>("ultimate_hide"));
		}

		public void WinPopup_UltimateShow()
		{
			_winPopup.StateMachine.PostEvent(new ParamEvent<FastString>("ultimate_show"));
		}

		public void WinPopup_MinorShow()
		{
			_winPopup.StateMachine.PostEvent(new ParamEvent<FastString>("minor_show"));
		}

		public void WinPopup_Init()
		{
			_winPopup.StateMachine.PostEvent(new ParamEvent<FastString>("init"));
		}

		public void WinPopup_GrandHide()
		{
			_winPopup.StateMachine.PostEvent(new ParamEvent<FastString>("grand_hide"));
		}

		public void WinPopup_MinorHide()
		{
			_winPopup.StateMachine.PostEvent(new ParamEvent<FastString>("minor_hide"));
		}

		public void WinPopup_MajorShow()
		{
			_winPopup.StateMachine.PostEvent(new ParamEvent<FastString>("major_show"));
		}

		public void WinPopup_SuperShow()
		{
			_winPopup.StateMachine.PostEvent(new ParamEvent<FastString>("super_show"));
		}

		public void WinPopup_SuperHide()
		{
			_winPopup.StateMachine.PostEvent(new ParamEvent<FastString>("super_hide"));
		}

		public void WinPopup_CloseWinPopup()
		{
			_winPopup.StateMachine.PostEvent(new ParamEvent<FastString>("close_win_popup"));
		}

		public void WinPopup_Hide()
		{
			_winPopup.StateMachine.PostEvent(new ParamEvent<FastString>("hide"));
		}

		public void WinPopup_Show()
		{
			_winPopup.StateMachine.PostEvent(new ParamEvent<FastString>("show"));
		}

		public void LightsWheel_Major()
		{
			_lightsWheel.StateMachine.PostEvent(new ParamEvent<FastString>("major"));
		}

		public void LightsWheel_Init()
		{
			_lightsWheel.StateMachine.PostEvent(new ParamEvent<FastString>("init"));
		}

		public void LightsWheel_Ultimate()
		{
			_lightsWheel.StateMachine.PostEvent(new ParamEvent<FastString>("ultimate"));
		}

		public void LightsWheel_Grand()
		{
			_lightsWheel.StateMachine.PostEvent(new ParamEvent<FastString>("grand"));
		}

		public void LightsWheel_WheelHide()
		{
			_lightsWheel.StateMachine.PostEvent(new ParamEvent<FastString>("wheel_hide"));
		}

		public void LightsWheel_Super()
		{
			_lightsWheel.StateMachine.PostEvent(new ParamEvent<FastString>("super"));
		}

		public void LightsWheel_Minor()
		{
			_lightsWheel.StateMachine.PostEvent(new ParamEvent<FastString>("minor"));
		}

		public void LightsWheel_Start()
		{
			_lightsWheel.StateMachine.PostEvent(new ParamEvent<FastString>("start"));
		}

		public void LightsWheel_WheelStop()
		{
			_lightsWheel.StateMachine.PostEvent(new ParamEvent<FastString>("wheel_stop"));
		}

		public void LightsWheel_WheelShine()
		{
			_lightsWheel.StateMachine.PostEvent(new ParamEvent<FastString>("wheel_shine"));
		}

		public void LightsWheel_WheelStart()
		{
			_lightsWheel.StateMachine.PostEvent(new ParamEvent<FastString>("wheel_start"));
		}

		public void Wheel_MajorWin()
		{
			_wheel.StateMachine.PostEvent(new ParamEvent<FastString>("major_win"));
		}

		public void Wheel_Init()
		{
			_wheel.StateMachine.PostEvent(new ParamEvent<FastString>("init"));
		}

		public void Wheel_MajorLose()
		{
			_wheel.StateMachine.PostEvent(new ParamEvent<FastString>("major_lose"));
		}

		public void Wheel_MinorLose()
		{
			_wheel.StateMachine.PostEvent(new ParamEvent<FastString>("minor_lose"));
		}

		public void Wheel_MinorWin()
		{
			_wheel.StateMachine.PostEvent(new ParamEvent<FastString>("minor_win"));
		}

		public void Wheel_X25Lose()
		{
			_wheel.StateMachine.PostEvent(new ParamEvent<FastString>("x25_lose"));
		}

		public void Wheel_X25Win()
		{
			_wheel.StateMachine.PostEvent(new ParamEvent<FastString>("x25_win"));
		}

		public void Wheel_GrandWin()
		{
			_wheel.StateMachine.PostEvent(new ParamEvent<FastString>("grand_win"));
		}

		public void Wheel_GrandLose()
		{
			_wheel.StateMachine.PostEvent(new ParamEvent<FastString>("grand_lose"));
		}

		public void Wheel_UltimateLose()
		{
			_wheel.StateMachine.PostEvent(new ParamEvent<FastString>("ultimate_lose"));
		}

		public void Wheel_UltimateWin()
		{
			_wheel.StateMachine.PostEvent(new ParamEvent<FastString>("ultimate_win"));
		}

		public void Wheel_SuperLose()
		{
			_wheel.StateMachine.PostEvent(new ParamEvent<FastString>("super_lose"));
		}

		public void Wheel_SuperWin()
		{
			_wheel.StateMachine.PostEvent(new ParamEvent<FastString>("super_win"));
		}

		public void Wheel_Start()
		{
			_wheel.StateMachine.PostEvent(new ParamEvent<FastString>("start"));
		}

		public void Wheel_WheelStop()
		{
			_wheel.StateMachine.PostEvent(new ParamEvent<FastString>("wheel_stop"));
		}

		public void Wheel_WheelHide()
		{
			_wheel.StateMachine.PostEvent(new ParamEvent<FastString>("wheel_hide"));
		}

		public void Wheel_WheelStart()
		{
			_wheel.StateMachine.PostEvent(new ParamEvent<FastString>("wheel_start"));
		}

		protected override void InitializeComponents()
		{
			_winPopup = _sceneObject.FindById<SceneObject>("winPopup");
			_lightsWheel = _sceneObject.FindById<SceneObject>("lightsWheel");
			_wheel = _sceneObject.FindById<SceneObject>("wheel");
			_jackpotAmount = _winPopup.FindById<TextSceneObject>("jackpotAmount");
			_collectBtn = _winPopup.FindById<Button>("CollectBtn");
			_minor = _wheel.FindById<SceneObject>("minor");
			_grand = _wheel.FindById<SceneObject>("grand");
			_super = _wheel.FindById<SceneObject>("super");
			_x25 = _wheel.FindById<SceneObject>("x25");
			_major = _wheel.FindById<SceneObject>("major");
			_ultimate = _wheel.FindById<SceneObject>("ultimate");
			base.InitializeComponents();
		}

		
		protected SceneObject _winPopup;
		protected SceneObject _lightsWheel;
		protected SceneObject _wheel;
		protected TextSceneObject _jackpotAmount;
		protected Button _collectBtn;
		protected SceneObject _minor;
		protected SceneObject _grand;
		protected SceneObject _super;
		protected SceneObject _x25;
		protected SceneObject _major;
		protected SceneObject _ultimate;
	}
}
