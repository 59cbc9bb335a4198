/*
 * Presents the scatter wheel popup. Load builds the scene and a new completion source, and Init
 * has to follow it to look up the parts and wire the spin button and wheel controller.
 * WaitForResult starts the music and opens a one-time wait for the spin press. ShowResult stops
 * the wheel on the chosen sector, plays the reveal, and completes PopupCompletionSource with true.
 * After each await, the code checks whether that task was canceled, and a cancel ends the sequence
 * at that point.
 */
using Slots.Common.Exceptions;
using Slots.Common.Navigation;
using BrivaRix.Common.Utils;
using Evtero;
using Evtero.Content;
using Evtero.Input;
using Evtero.Scene;
using Evtero.SceneV2;
using Evtero.SceneV2.Resource;
using Evtero.SceneV2.Widgets;
using System;
using System.Threading.Tasks;

namespace Plugin.Common.Slot.Slot.Slot106
{
	internal class RobinHoodScatterPopup : ISceneObjectHolder, IDisplayable
	{
		/// <summary>
		/// Ten wheel sectors, used both by the controller and to map a result index to a sector.
		/// </summary>
		private const int SECTORS = 10;

		/// <summary>
		/// An angular offset in degrees, which the controller turns into 0.4 of a turn.
		/// </summary>
		private const int OFFSET = 144;

		private readonly string _scenePath;

		private readonly IContentManager _contentManager;

		private readonly SceneBuilder _sceneBuilder;

		private SceneObject _wheelBg;

		private SceneObject _buttonBg;

		private SceneObject _wheel;

		private SceneObject _music;

		private SceneObject _voice;

		private SceneObject _click0;

		private SceneObject _click1;

		private SceneObject _stars;

		private SceneObject _glow;

		private SceneObject _winSound;

		private Button _wheelButtom;

		private TaskCompletionSource<int> _buttonTaskSource;

		private RobinHoodWheelController _wheelController;

		public TaskCompletionSource<bool> PopupCompletionSource
		{
			get;
			private set;
		}

		public SceneObject SceneObject
		{
			get;
			private set;
		}

		public RobinHoodScatterPopup(IContentManager contentManager, SceneBuilder sceneBuilder, string scenePath)
		{
			_contentManager = contentManager;
			_sceneBuilder = sceneBuilder;
			_scenePath = scenePath;
		}

		public void Load()
		{
			SceneResource sceneResource = _contentManager.Load<SceneResource>(_scenePath);
			if (sceneResource == null)
			{
				throw new ResourceException(string.Format("Resource '{0}' couldn't be loaded", _scenePath));
			}
			SceneObject = _sceneBuilder.BuildSceneObject<SceneObject>((FastString)"root", sceneResource);
			PopupCompletionSource = new TaskCompletionSource<bool>();
		}

		public void Init()
		{
			InitializeComponents();
			_wheelButtom.TouchUp += WheelButtomOnTouchUp;
			_wheelController = new RobinHoodWheelController(_wheel, SECTORS, OFFSET);
			_wheelController.SectorChanged += WheelControllerOnSector;
		}

		private void WheelControllerOnSector(int sector)
		{
			// Odd sectors use the second click sound and even sectors the first. Posting default
			// before click restarts the click each time.
			SceneObject sceneObject = ((sector % 2 != 0) ? _click1 : _click0);
			sceneObject.PostStateMachineEvent("default");
			sceneObject.PostStateMachineEvent("click");
		}

		private void WheelButtomOnTouchUp(SceneObject sceneObject, Touch touch, Touch upTouch)
		{
			// Presses are ignored before WaitForResult creates the source and after the first
			// press completes it. The handler also unsubscribes itself, so the wheel starts only
			// once.
			if (_buttonTaskSource != null && !_buttonTaskSource.Task.IsCompleted)
			{
				_buttonTaskSource.SetResult(0);
				_wheelButtom.TouchUp -= WheelButtomOnTouchUp;
				_wheelButtom.PostStateMachineEvent("press");
				_glow.PostStateMachineEvent("show");
				// RotatoinSystem divides the frequency of 1 by 1000 to get turns per time unit,
				// and 2500 is the length of its start-up ramp.
				_wheelController.Start(2500, 1f);
			}
		}

		public Task<int> WaitForResult()
		{
			_music.PostStateMachineEvent("play_music");
			_stars.PostStateMachineEvent("show");
			return (_buttonTaskSource = new TaskCompletionSource<int>()).Task;
		}

		public async Task ShowResult(int index, bool isBonus)
		{
			Task<bool> completion = PopupCompletionSource.Task;
			if (!completion.IsCanceled)
			{
				int interval;
				// The index is mirrored onto the wheel: index 0 stops on sector 0, and index 3
				// stops on (10 - 3) % 10 = 7.
				_wheelController.Stop((SECTORS - index) % SECTORS, 5000, out interval);
				// interval covers the remaining spin plus the 5000 braking time, so the reveal
				// starts once the wheel is at rest.
				await GameTimer.Wait(interval);
				if (!completion.IsCanceled)
				{
					_winSound.PostStateMachineEvent("play");
					await _buttonBg.PostStateMachineEventAsync("win");
					if (!completion.IsCanceled)
					{
						_voice.PostStateMachineEvent(isBonus ? "bullseye_bonus" : "free_spins");
						_buttonBg.PostStateMachineEvent("hide");
						_wheelBg.PostStateMachineEvent("hide");
						_wheelButtom.PostStateMachineEvent("hide");
						await _wheel.PostStateMachineEventAsync("hide");
						if (!completion.IsCanceled)
						{
							PopupCompletionSource.SetResult(true);
						}
					}
				}
			}
		}

		public void InitializeComponents()
		{
			_wheelButtom = SceneObject.FindById<Button>(FastString.Make("btn_spin"));
			_buttonBg = SceneObject.FindById<SceneObject>(FastString.Make("btn_bg"));
			_wheelBg = SceneObject.FindById<SceneObject>(FastString.Make("wheel_bg"));
			_wheel = SceneObject.FindById<SceneObject>(FastString.Make("wheel"));
			_music = SceneObject.FindById<SceneObject>(FastString.Make("music"));
			_voice = SceneObject.FindById<SceneObject>(FastString.Make("voices"));
			_click0 = SceneObject.FindById<SceneObject>(FastString.Make("click_sound"));
			_click1 = SceneObject.FindById<SceneObject>(FastString.Make("click_sound2"));
			_stars = SceneObject.FindById<SceneObject>(FastString.Make("stars"));
			_glow = SceneObject.FindById<SceneObject>(FastString.Make("glow"));
			_winSound = SceneObject.FindById<SceneObject>(FastString.Make("win_sound"));
		}
	}
}
