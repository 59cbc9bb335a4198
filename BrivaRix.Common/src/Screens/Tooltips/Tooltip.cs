/*
 * Base tooltip. Show marks it shown and adds a touchable hook covering the whole screen to the
 * parent scene's parent, and any tap on that hook hides the tooltip. Hide removes the hook and
 * sends a TooltipDisabledEvent. Dispose sets _isCanceled so that derived classes can skip pending
 * work.
 */
using Evtero;
using Evtero.Events;
using Evtero.Scene;
using Slots.Common;
using static Slots.Common.Events.TooltipEvents;
using BrivaRix.Common.Managers;

namespace BrivaRix.Common.Screens.Tooltips
{
	public class Tooltip : ITooltip
	{
		public bool IsShown { get; protected set; }
		public TooltipType TooltipType { get; private set; }

		protected SceneObject _sceneObject;
		protected SceneObject _parentScene;
		protected SceneObject _touchHook;
		protected IEventAggregator _eventAggregator;

		protected bool _isCanceled;

		public Tooltip(TooltipType type, IEventAggregator eventAggregator, SceneObject sceneObject, SceneObject parentScene)
		{
			TooltipType = type;
			_sceneObject = sceneObject;
			_parentScene = parentScene;
			_eventAggregator = eventAggregator;
		}

		public virtual void Show()
		{
			IsShown = true;
			AddTouchHook();
		}
		public virtual void Hide()
		{
			IsShown = false;
			RemoveTouchHook();
			_eventAggregator.SendMessageAsync(new TooltipDisabledEvent());
		}

		public virtual void Update()
		{
		}

		public virtual void Initialize()
		{
		}

		protected virtual void AddTouchHook()
		{
			// The hook is built once and reused, and it is added again whenever it has no parent.
			if (_touchHook == null)
			{
				_touchHook = new SceneObject(_parentScene.Game, _parentScene.ContentManager);
				_touchHook.TouchableArea = _parentScene.Game.Platform.GraphicsDevice.CoordinateSystem;
				_touchHook.IsTouchable = true;
				_touchHook.DrawOrder = _parentScene.DrawOrder - 1;
				_touchHook.TouchEvent += TouchHookOnTouch;
			}

			if (_touchHook.Parent == null)
			{
				_parentScene.SceneParent.AddChild(_touchHook);
			}
		}

		private void TouchHookOnTouch(SceneObject sceneObject, AbstractTouchEvent touchEvent)
		{
			// Move events are ignored, so only other touch events close the tooltip. The touch is
			// accepted only while the tooltip is shown, but Hide runs either way.
			if (touchEvent is MoveEvent)
			{
				return;
			}

			if (IsShown)
			{
				touchEvent.Accept();
			}
			Hide();
		}

		protected virtual void RemoveTouchHook()
		{
			if (_touchHook != null && _touchHook.Parent != null)
			{
				_parentScene.SceneParent.RemoveChild(_touchHook, ComponentRemoveMode.Deinitialize);
			}
		}

		public void Dispose()
		{
			_touchHook.DisposeIfNotNull();
			_isCanceled = true;
		}
	}
}
