/*
 * Builds the pick-a-box bonus scene from a scene resource, wires its back button to OnEnded and
 * its numbered box buttons to OnSelection, and plays the bonus sequences through a queue messenger
 * configured from an executor file. Create must run before Start or ShowResults, because both send
 * messages through the messenger that Create builds. Start sends the opening message with the base
 * win; ShowResults sends the win message with the chosen box, the dimmed boxes and all
 * multipliers. Dispose tears down the buttons, the messenger, the fade layer, the events and the
 * scene.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ReelsEngine.BaseGame.ReelNetAPI;
using Evtero;
using Evtero.Content;
using Evtero.Scene;
using Evtero.SceneV2;
using Evtero.SceneV2.Resource;
using Evtero.SceneV2.Widgets;
using MinigameEngine.Core.Messaging;
using Plugin.VideoSlot;
using Slots.Common.Utils;

namespace Plugin.Common.Slot.Slot
{
	public class ProgressiveGame : IDisposable
	{
		private TextSceneObject _totalWin;

		private const int INCREASE_COINS_TIME = 1500;

		private double _baseWin;

		private readonly int _prizesQuantity;

		protected QueueExecuterMessager _queueExecuterMessager;

		private FadeSceneObject _sceneFade;

		public SceneObject Scene { get; set; }

		/// <summary>
		/// Empty default handlers allow raising the events without null checks until Dispose clears
		/// them.
		/// </summary>
		public event Action<int> OnSelection = (int i) => {};

		public event Action OnEnded = () => {};

		private readonly List<AbstractButton> _buttons = new List<AbstractButton>();

		public ProgressiveGame(int prizesQuantity)
		{
			_prizesQuantity = prizesQuantity;
		}

		public virtual void Create(SceneBuilder sceneBuilder, IContentManager contentManager, string nameScene, double baseWin)
		{
			SceneResource resource = contentManager.Load<SceneResource>(nameScene);
			Scene = sceneBuilder.BuildSceneObject<SceneObject>("root", resource);

			// Adds a fade layer as a child of the bonus scene; Dispose later removes and disposes
			// it through the scene.
			_sceneFade = new FadeSceneObject(Scene.Game, Scene.ContentManager, 0.8f);
			Scene.AddChild(_sceneFade);

			_totalWin = Scene.FindById<TextSceneObject>("totalwin");
			var backBtn = Scene.FindById<AbstractButton>("back_btn");
			// Pressing back raises OnEnded, which the owning component uses to close the popup and
			// pay the win.
			backBtn.Clicked += () => {
				OnEnded();
			};
			_baseWin = baseWin;

			// The total-win text is optional; without it the base win is only passed on in the
			// Start message.
			if (_totalWin != null)
			{
				_totalWin.Text = baseWin.ToString();
			}

			// Needs scene objects named box0 to boxN-1; a missing box makes the subscription below
			// throw.
			for (int i = 0; i < _prizesQuantity; i++)
			{
				AbstractButton btn = Scene.FindById<AbstractButton>("box" + i);
				_buttons.Add(btn);
				// The first click locks all boxes, so only one selection is reported.
				btn.Clicked += () => {
					int selectedIndex = 0;
					for (int j = 0; j < _buttons.Count; j++)
					{
						_buttons[j].IsTouchable = false;
						// Maps the clicked button back to its index in the list.
						if (_buttons[j].Equals(btn))
						{
							selectedIndex = j;
						}
					}
					OnSelection(selectedIndex);
				};
			}

			// Built last, after every button is wired; Start and ShowResults both depend on it.
			_queueExecuterMessager = new QueueExecuterMessager(contentManager, "slot/progressiveExecutor.xml", Scene);
		}

		public virtual void Start()
		{
			RoundMessage message = new RoundMessage();
			// The opening message carries the base win under the key "baseWin" for the starting
			// sequence.
			message.Name = "Any";
			message.SetValue("baseWin", _baseWin);
			_queueExecuterMessager.Proceed(message, false);
		}

		/// <summary>
		/// Every index except the selected one is dimmed; the selection must be a valid index in
		/// the scatter infos.
		/// </summary>
		public virtual void ShowResults(ScatterResponse scatterResponse, int selection)
		{
			if (scatterResponse == null || scatterResponse.ScatterInfos == null)
			{
				return;
			}

			RoundMessage message = new RoundMessage();
			message.Name = "Win";
			List<ScatterInfo> scatterInfos = scatterResponse.ScatterInfos;
			List<double> multipliers = new List<double>();
			List<int> itemIndexes = new List<int>();
			List<int> dimmedIndexes = new List<int>();
			// Example: with three infos and selection 1, the item indexes are 0, 1, 2, the dimmed
			// indexes are 0, 2, and MultiplierWin is the second multiplier.
			for (int i = 0; i < scatterInfos.Count; i++)
			{
				multipliers.Add(scatterInfos[i].ProgressiveMultiplier);
				if (i != selection)
				{
					dimmedIndexes.Add(i);
				}
				itemIndexes.Add(i);
			}

			message.SetValue("SelectedIndex", selection);
			message.SetValue("ItemIndexes", itemIndexes);
			message.SetValue("DimmedIndexes", dimmedIndexes);
			message.SetValue("TotalWin", scatterResponse.ProgressivePrize);
			message.SetValue("MultiplierWin", multipliers[selection]);
			message.AllValues = multipliers.Cast<object>();

			_queueExecuterMessager.Proceed(message, true);
		}

		public void Dispose()
		{

			if (_buttons != null)
			{
				_buttons.Clear();
			}
			if (_queueExecuterMessager != null)
			{
				_queueExecuterMessager.Destroy();
			}
			if (_sceneFade != null)
			{
				if (Scene != null)
				{
					Scene.RemoveChild(_sceneFade, ComponentRemoveMode.Dispose);
				}
				_sceneFade = null;
			}
			// Once these are null, raising either event throws, because the empty default handlers
			// are gone.
			OnSelection = null;
			OnEnded = null;
			if (Scene != null)
			{
				// Disposed last, after its fade child has been removed.
				Scene.Dispose();
			}
		}
	}
}
