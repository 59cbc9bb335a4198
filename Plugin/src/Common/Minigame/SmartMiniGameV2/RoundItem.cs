/*
 * Wraps a scene object as a selectable round item. It gathers the object's buttons, text labels
 * and state machines, raises ItemSelected for touch-ups that end inside a button, and sets text,
 * visibility, touchability and states. SetState posts the key to every collected machine. A key
 * that is not a state is split on commas and spaces and played as a sequence, where
 * SequenceActionWrapper waits for each enter action before posting the next key. When
 * OnStateEntered has subscribers, it is raised once the final state's enter action finishes.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Evtero;
using Evtero.Actions;
using Evtero.Events;
using Evtero.Input;
using Evtero.SceneV2.Widgets;
using Evtero.States;
using Evtero.Scene;

namespace Plugin.Common.Minigame.SmartMiniGameV2
{
	/// <summary>
	/// Links one step of a state sequence. When the given enter action reports Done, the wrapper
	/// unhooks itself and raises its own Done, carrying the machine and the next key to post.
	/// </summary>
	public class SequenceActionWrapper
	{
		private readonly AbstractAction _action;
		private readonly StateMachine _sm;
		private readonly string _nextAction;

		public StateMachine SM
		{
			get { return _sm; }
		}

		public string NextAction
		{
			get { return _nextAction; }
		}

		public event EventHandler Done;

		protected virtual void OnDone()
		{
			// Unhooked first so each wrapper advances the sequence only once.
			_action.Done -= OnDone;
			var handler = Done;
			if (handler != null)
			{
				handler(this, EventArgs.Empty);
			}
		}

		public SequenceActionWrapper(AbstractAction action, StateMachine sm, string nextAction)
		{
			_action = action;
			_action.Done += OnDone;

			_sm = sm;
			_nextAction = nextAction;
		}
	}

	public class RoundItem : IDisposable
	{
		public event EventHandler OnStateEntered;
		public event EventHandler<TouchEventArgs> ItemSelected;

		public int Index { get; set; }
		/// <summary>
		/// Last key posted or scheduled. SequenceState leaves it at the final key before playback
		/// gets there, and WrapperOnDone moves it as each step actually starts.
		/// </summary>
		public string CurrentState;

		public SceneObject FirstButtonContainer { get; private set; }
		protected IEnumerable<AbstractButton> Buttons;
		protected IEnumerable<TextSceneObject> TextObjects;
		/// <summary>
		/// The state whose enter action raises OnStateEntered. It is shared by all calls, so a
		/// later SetState replaces what EnterActionOnDone checks.
		/// </summary>
		private State m_nextState;
		public SceneObject Container;
		private List<StateMachine> m_stateMachines;

		private bool isTouchable;

		public bool IsTouchable
		{
			get
			{
				return isTouchable;
			}
			set
			{
				isTouchable = value;
				foreach (var abstractButton in Buttons)
				{
					// Clearing Down keeps a button held at this moment from staying pressed.
					abstractButton.Down = false;
					abstractButton.IsTouchable = value;
				}
			}
		}

		public RoundItem(SceneObject itemContainer) : this(itemContainer, string.Empty)
		{
		}

		public RoundItem(SceneObject itemContainer, string textId)
		{
			// A container that is itself a button becomes the only button. Otherwise Buttons stays
			// empty and Initialize uses the container's own state machine.
			var baseButton = itemContainer as AbstractButton;

			var buttons = new List<AbstractButton>();
			if (baseButton != null)
			{
				buttons.Add(baseButton);
			}

			Buttons = buttons;

			Initialize(itemContainer, textId);
			// Only this constructor enables the item; the btnId constructor leaves Enable false.
			Enable = true;
		}

		private void Initialize(SceneObject itemContainer, string textId)
		{
			Container = itemContainer;

			m_stateMachines = new List<StateMachine>();
			if (Buttons != null && Buttons.Any())
			{
				var textObjects = new List<TextSceneObject>();
				foreach (var button in Buttons)
				{
					if (FirstButtonContainer == null)
					{
						FirstButtonContainer = button;
					}
					// Labels come from the textId child of each button. With no such child, the
					// button adds no text.
					var foundText = button.FindById<SceneObject>(textId);
					if (foundText != null)
					{
						var textLabels = foundText.FindByType<TextSceneObject>();
						if (textLabels != null)
						{
							textObjects.AddRange(textLabels);
						}
					}

					m_stateMachines.Add(button.StateMachine);

					button.TouchUp += AbstractButtonOnTouchUp;
				}

				TextObjects = textObjects;
			}
			else
			{
				if (Container != null)
				{
					var foundText = Container.FindById<SceneObject>(textId);
					m_stateMachines.Add(Container.StateMachine);
					FirstButtonContainer = Container;
					if (foundText != null)
					{
						TextObjects = foundText.FindByType<TextSceneObject>();
					}
				}
			}
		}

		private void AbstractButtonOnTouchUp(SceneObject sceneObject, Touch touch, Touch upTouch)
		{
			// A touch released outside the object is a cancelled press and selects nothing.
			if (!sceneObject.IsInPoint(upTouch.Location))
			{
				return;
			}

			if (ItemSelected != null)
			{
				ItemSelected(this, new TouchEventArgs(touch));
			}
		}

		public RoundItem(SceneObject itemContainer, string textId, string btnId)
		{
			// Collects every descendant button with btnId.
			Buttons = itemContainer.FindAllById<AbstractButton>(btnId);
			Initialize(itemContainer, textId);
		}

		public Vector2D ContainerWorldPosion
		{
			get
			{
				return Container == null ? Vector2D.Zero : Container.Model.WorldPosition;
			}
		}

		public Vector2D ButtonWorldPosion
		{
			get
			{
				// Defined only for exactly one button; zero or several give Vector2D.Zero.
				return Buttons == null || Buttons.Count() != 1 ? Vector2D.Zero : Buttons.First().Model.WorldPosition;
			}
		}

		public string Text
		{
			set
			{
				if (TextObjects != null)
				{
					foreach (var textObject in TextObjects)
					{
						textObject.Text = value;
						Utils.FixTextScale(textObject);
					}
				}
			}
		}

		public double NumberText
		{
			set
			{
				if (TextObjects == null)
				{
					return;
				}
				foreach (var textObject in TextObjects)
				{
					textObject.Text = StringFormater.StringSeparatedByCommaFromNumber(value);
					Utils.FixTextScale(textObject);
				}
			}
		}

		public bool Enable { get; set; }

		public bool Visible
		{
			set
			{
				if (Container != null)
				{
					Container.Visible = value;
				}

				if (Buttons != null)
				{
					foreach (var abstractButton in Buttons)
					{
						if (abstractButton != null)
						{
							abstractButton.Visible = value;
						}
					}
				}

				if (TextObjects != null)
				{
					foreach (var textObject in TextObjects)
					{
						if (textObject != null)
						{
							textObject.Visible = value;
						}
					}
				}
			}
		}

		/// <summary>
		/// Unhooks touch-ups and disables the buttons. Subscribers of this item's own events stay
		/// attached.
		/// </summary>
		public void Dispose()
		{
			if (Buttons != null)
			{
				foreach (var abstractButton in Buttons)
				{
					abstractButton.TouchUp -= AbstractButtonOnTouchUp;
					abstractButton.IsTouchable = false;
				}
			}
		}

		public void SetState(string stateKey)
		{
			if (m_stateMachines != null)
			{
				var paramEvent = new ParamEvent<FastString>(stateKey);
				foreach (var stateMachine in m_stateMachines)
				{
					m_nextState = stateMachine.FindStateById<State>(stateKey);
					if (m_nextState != null)
					{
						if (OnStateEntered != null && m_nextState.EnterAction != null)
						{
							// Subscribed before the event is posted, so a completion triggered by
							// the post itself is not missed.
							m_nextState.EnterAction.Done += EnterActionOnDone;
						}
						stateMachine.PostEvent(paramEvent);
						CurrentState = stateKey;
					}
					else
					{
						// For example, "open, idle" becomes ["open", "idle"]: "open" is posted now
						// and "idle" once open's enter action is done.
						var keys = stateKey.Split(new[] { ',', ' ' }, StringSplitOptions.RemoveEmptyEntries);
						SequenceState(keys, stateMachine);
					}
				}
			}
		}

		public void SequenceState(params string[] stateKeys)
		{
			// A single key is no sequence; SetState handles that case.
			if (stateKeys == null || stateKeys.Length < 2)
			{
				return;
			}

			var sm = Container.StateMachine;
			SequenceState(stateKeys, sm);
		}

		private void SequenceState(string[] stateKeys, StateMachine sm)
		{
			State prevState = null;
			if (sm == null)
			{
				return;
			}
			// Each found state with an enter action gets a wrapper that posts the following key
			// when it finishes. A missing state, or one without an enter action, ends the chain
			// there.
			foreach (var stateKey in stateKeys)
			{
				if (prevState != null && prevState.EnterAction != null)
				{
					var nextState = stateKey;
					var wrapper = new SequenceActionWrapper(prevState.EnterAction, sm, nextState);
					wrapper.Done += WrapperOnDone;
				}
				prevState = sm.FindStateById<State>(stateKey);
				CurrentState = stateKey;
			}
			if (OnStateEntered != null)
			{
				// Only the last key's enter action raises OnStateEntered.
				m_nextState = sm.FindStateById<State>(stateKeys.Last());
				if (m_nextState != null && m_nextState.EnterAction != null)
				{
					m_nextState.EnterAction.Done += EnterActionOnDone;
				}
			}

			sm.PostEvent(new ParamEvent<FastString>(stateKeys[0]));
		}

		private void WrapperOnDone(object sender, EventArgs eventArgs)
		{
			var wrapper = sender as SequenceActionWrapper;
			wrapper.Done -= WrapperOnDone;
			wrapper.SM.PostEvent(new ParamEvent<FastString>(wrapper.NextAction));
			CurrentState = wrapper.NextAction;
		}

		/// <summary>
		/// Unhooks from m_nextState and from the CurrentState state of every machine, since
		/// SetState may have hooked several, then raises OnStateEntered.
		/// </summary>
		private void EnterActionOnDone()
		{
			if (m_nextState != null && m_nextState.EnterAction != null)
			{
				m_nextState.EnterAction.Done -= EnterActionOnDone;
				foreach (var stateMachine in m_stateMachines)
				{
					var state = stateMachine.FindStateById<State>(CurrentState);
					if (state != null && state.EnterAction != null)
					{
						state.EnterAction.Done -= EnterActionOnDone;
					}
				}
				if (OnStateEntered != null)
				{
					OnStateEntered(this, EventArgs.Empty);
				}
			}
		}
	}
}
