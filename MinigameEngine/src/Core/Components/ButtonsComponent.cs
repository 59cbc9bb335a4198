using System;
using System.Collections.Generic;
using System.Linq;
using Evtero.Scene;
using Evtero.SceneV2.Widgets;
using MinigameEngine.Infrastructure.Configuration;
using MinigameEngine.Infrastructure.Executor.Extensions;
using MinigameEngine.Infrastructure.Messaging;

namespace MinigameEngine.Core.Components
{
	/// <summary>
	/// The pickable buttons of a round. A touch raises OnTouch with the button's index; the pick
	/// is recorded when a round message brings it back (the server may answer another index), and
	/// the selection lists are then written onto the message for the round's script.
	/// </summary>
	public class ButtonsComponent : EventBaseEntity, IButtonsComponent
	{
		private readonly List<AbstractButton> _buttons;
		private readonly Dictionary<AbstractButton, Action> _handlers = new Dictionary<AbstractButton, Action>();
		private readonly SceneObject _scene;
		private readonly SelectionInfo _info;
		private int _picks;
		private bool _enable;

		public ButtonsComponent(List<AbstractButton> buttons, SceneObject rootScene)
		{
			_scene = rootScene;
			_buttons = buttons;
			foreach (var button in _buttons)
			{
				var clicked = button;
				_handlers[button] = () => OnButtonTouch(clicked);
				button.Clicked += _handlers[button];
			}
			Enable = false;
			_info = new SelectionInfo(Enumerable.Range(0, _buttons.Count), _buttons.Select(x => x.GetUniqueId(rootScene)));
		}

		public event EventHandler<SelectionEventArgs> OnTouch;

		public bool Enable
		{
			get { return _enable; }
			set
			{
				_enable = value;
				foreach (var button in _buttons)
				{
					button.IsTouchable = value && !_info.AllSelectedIndex.Contains(_buttons.IndexOf(button));
				}
			}
		}

		public SelectionInfo GetSelectionInfo()
		{
			return _info;
		}

		/// <summary>
		/// Restored picks come first, then the message's own pick; a null message is ignored.
		/// </summary>
		public void ProceedMessage(IRoundMessage message)
		{
			if (message == null)
			{
				return;
			}

			_picks = message.Picks;
			var restored = message.GetPropertyValue("SelectionInfo") as SelectionInfo;
			if (restored != null && restored.IsRestored && restored != _info)
			{
				_info.RestoreSelect(restored);
			}

			var args = message.SelectionArgs;
			if (args != null)
			{
				foreach (var index in args.RestoredIndex.Where(x => x != args.Index))
				{
					Select(index);
				}
				Select(args.Index);
			}

			message.SetValue("allId", _info.AllId);
			message.SetValue("allIndex", _info.AllIndex);
			message.SetValue("currentSelectedId", _info.CurrentSelectedId);
			message.SetValue("currentSelectedIndex", _info.CurrentSelectedIndex);
			message.SetValue("allSelectedId", _info.AllSelectedId);
			message.SetValue("allSelectedIndex", _info.AllSelectedIndex);
			message.SetValue("notSelectedId", _info.NotSelectedId);
			message.SetValue("notSelectedIndex", _info.NotSelectedIndex);
			message.SetValue("SelectionInfo", _info);
		}

		public void Dispose()
		{
			foreach (var button in _buttons)
			{
				button.Clicked -= _handlers[button];
			}
			_handlers.Clear();
			_buttons.Clear();
		}

		private void Select(int index)
		{
			if (index >= 0 && index < _buttons.Count)
			{
				_info.Select(index, _buttons[index].GetUniqueId(_scene));
				_buttons[index].IsTouchable = false;
			}
		}

		/// <summary>
		/// A touched button turns untouchable at once; with no picks left the whole group does. An
		/// untouchable button (picked, or its group disabled) raises nothing.
		/// </summary>
		private void OnButtonTouch(AbstractButton button)
		{
			if (!_enable || !button.IsTouchable)
			{
				return;
			}

			button.IsTouchable = false;
			if (_picks <= 0)
			{
				Enable = false;
			}
			RaiseEvent(OnTouch, new SelectionEventArgs(_buttons.IndexOf(button)));
		}
	}
}
