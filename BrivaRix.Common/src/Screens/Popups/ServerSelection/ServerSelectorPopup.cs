/*
 * Lets the user pick one server configuration from a list and returns it as the popup result.
 * SetData stores the caller's list, wraps it in a list model and builds a table view inside the
 * "PlaceForItem" node. Tapping a row clears IsSelected on every entry, sets it on the tapped one
 * and refreshes the model. The OK button is visible only while some entry is selected, and
 * pressing it closes the popup with the first selected configuration. SetData must run before a
 * tap, OK or Dispose, because those use the list, model, scroll and binding it creates.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using BrivaRix.Common.Screens.Popups;
using BrivaRix.Common.Utils;
using Evtero;
using Evtero.Content;
using Evtero.Scene;
using Evtero.SceneV2.Widgets;

namespace BrivaRix.Common.Screens.Popups.ServerSelection
{
	[SceneResource("Popups/sceneServicePopup.object", ScreenConstructor.SharedCM)]
	public class ServerSelectorPopup : Popup<ServerSelectionPopupResult>
	{
		/// <summary>
		/// These four fields stay null until SetData runs.
		/// </summary>
		private ServerConfigurationBinding _binding;
		private List<ServerConfiguration> _list;
		private SimpleListModel<ServerConfiguration> _model;
		private TableView _scroll;

		protected CheckBox _paymentFailedCheckbox;
		protected SceneObject _placeForItem;
		protected CheckBox _logsCheckbox;
		protected TextSceneObject _str1Text;
		protected TextSceneObject _str0Text;
		protected TextSceneObject _titleText;
		protected Button _mainButton;
		protected Button _sendLogsBtn;
		protected Button _btn2;
		protected CheckBox _speedCheckbox3;
		protected CheckBox _speedCheckbox2;
		protected CheckBox _speedCheckbox1;
		protected CheckBox _speedCheckbox0;
		protected Button _closeBtn;
		protected TextSceneObject _mainButtonBtnName;
		protected TextSceneObject _sendLogsBtnBtnName;
		protected TextSceneObject _btn2BtnName;
		protected TextSceneObject _speedCheckbox3BtnName;
		protected TextSceneObject _speedCheckbox2BtnName;
		protected TextSceneObject _speedCheckbox1BtnName;
		protected TextSceneObject _speedCheckbox0BtnName;

		public ServerSelectorPopup(IContentManager contentManager) : base(contentManager, "sceneServicePopup.object") { }

		protected override void OnInitialized()
		{
			base.OnInitialized();

			// The shared scene is driven into its "server_selection" state before the OK button is
			// wired and labelled.
			_sceneObject.PostStateMachineEvent("server_selection");

			_mainButton.Clicked += OkBtnOnClicked;
			_mainButtonBtnName.Text = "OK";
		}

		private void OkBtnOnClicked()
		{
			// First would throw if no entry were selected, which is why UpdateOkButton hides the
			// button in that case. If the caller passed several selected entries, the earliest in
			// list order wins.
			DoClose(new ServerSelectionPopupResult { Server = _list.First(x => x.IsSelected) });
		}

		public void SetData(List<ServerConfiguration> list)
		{
			// The list is kept by reference, so selection changes write IsSelected on the caller's
			// own ServerConfiguration objects.
			_list = list;
			_model = new SimpleListModel<ServerConfiguration>(list);

			_binding = new ServerConfigurationBinding(_contentManager);
			// The table is sized to the placeholder's model size and is added as that node's child
			// below.
			_scroll = UIUtils.CreateList(_binding, _placeForItem.Model.Size, 1);
			_scroll.DataModel = _model;
			// The highest possible draw order value is given to the list within its parent.
			_scroll.DrawOrder = int.MaxValue;
			_scroll.IndexTouchUp += ScrollOnIndexTapped;

			_placeForItem.AddChild(_scroll);

			// The initial state reflects entries that were already selected, and with none
			// selected the OK button starts hidden.
			UpdateOkButton();
		}

		private void ScrollOnIndexTapped(Evtero.MVC.Index index)
		{
			// The row is used directly as an index into _list, so model rows must stay in list
			// order.
			var i = index.Row;

			foreach (var configuration in _list)
			{
				// Every flag is cleared first to keep the selection single. For example, with row
				// 0 selected and row 2 tapped, row 0 ends false and row 2 ends true.
				configuration.IsSelected = false;
			}

			_list[i].IsSelected = true;
			// The model is invalidated so the table redraws the rows with their new flags.
			_model.Invalidate(0);

			UpdateOkButton();
		}

		private void UpdateOkButton()
		{
			// An empty list gives false, which leaves the button hidden.
			_mainButton.Visible = _list.Any(x => x.IsSelected);
		}

		protected override void Dispose(bool disposing)
		{
			if (disposing)
			{
				// Both objects are created in SetData and owned by this popup, so they are
				// released only on an explicit dispose.
				_scroll.Dispose();
				_binding.Dispose();
			}

			base.Dispose(disposing);
		}

		protected override void InitializeComponents()
		{
			_paymentFailedCheckbox = _sceneObject.FindById<CheckBox>(FastString.Make("PaymentFailedCheckbox"));
			_placeForItem = _sceneObject.FindById<SceneObject>(FastString.Make("PlaceForItem"));
			_logsCheckbox = _sceneObject.FindById<CheckBox>(FastString.Make("LogsCheckbox"));
			_str1Text = _sceneObject.FindById<TextSceneObject>(FastString.Make("Str1Text"));
			_str0Text = _sceneObject.FindById<TextSceneObject>(FastString.Make("Str0Text"));
			_titleText = _sceneObject.FindById<TextSceneObject>(FastString.Make("TitleText"));
			_mainButton = _sceneObject.FindById<Button>(FastString.Make("MainButton"));
			_sendLogsBtn = _sceneObject.FindById<Button>(FastString.Make("SendLogsBtn"));
			_btn2 = _sceneObject.FindById<Button>(FastString.Make("Btn2"));
			_speedCheckbox3 = _sceneObject.FindById<CheckBox>(FastString.Make("SpeedCheckbox3"));
			_speedCheckbox2 = _sceneObject.FindById<CheckBox>(FastString.Make("SpeedCheckbox2"));
			_speedCheckbox1 = _sceneObject.FindById<CheckBox>(FastString.Make("SpeedCheckbox1"));
			_speedCheckbox0 = _sceneObject.FindById<CheckBox>(FastString.Make("SpeedCheckbox0"));
			_closeBtn = _sceneObject.FindById<Button>(FastString.Make("CloseBtn"));
			// Each "BtnName" label is searched inside its own button, because the same id repeats
			// under several controls.
			_mainButtonBtnName = _mainButton.FindById<TextSceneObject>(FastString.Make("BtnName"));
			_sendLogsBtnBtnName = _sendLogsBtn.FindById<TextSceneObject>(FastString.Make("BtnName"));
			_btn2BtnName = _btn2.FindById<TextSceneObject>(FastString.Make("BtnName"));
			_speedCheckbox3BtnName = _speedCheckbox3.FindById<TextSceneObject>(FastString.Make("BtnName"));
			_speedCheckbox2BtnName = _speedCheckbox2.FindById<TextSceneObject>(FastString.Make("BtnName"));
			_speedCheckbox1BtnName = _speedCheckbox1.FindById<TextSceneObject>(FastString.Make("BtnName"));
			_speedCheckbox0BtnName = _speedCheckbox0.FindById<TextSceneObject>(FastString.Make("BtnName"));
			base.InitializeComponents();
		}
	}

	/// <summary>
	/// The popup's result, which carries the configuration chosen when OK was pressed.
	/// </summary>
	public class ServerSelectionPopupResult
	{
		public ServerConfiguration Server { get; set;}
	}
}
