/*
 * Shows the outcome of a free-spins round in a popup. The constructor records the win amount, the
 * number of spins and the initial share state. The base popup loads the package scene, using a
 * configuration value to choose the scene version. After the base loads the graphics, SetInfo
 * finds the widgets by id and fills them in. V2 scenes switch the page's state machine with a
 * "win" or "lose" event, while older scenes hide the opposite element group. IsSharingChecked
 * reads whichever share checkbox the active layout found.
 */
namespace Plugin.VideoSlot {
	using Evtero;
	using Evtero.Content;
	using Evtero.Events;
	using Evtero.Graphics;
	using Evtero.Scene;
	using Evtero.Scene.Widgets;
	using Evtero.SceneV2.Widgets;
	using Slots.Common;
	using Windows.Plugins.Plugin;
	using Plugin.Common;
	using Slots.Flash;

	/// <summary>
	/// Free spins popup.
	/// </summary>
	public class FreeSpinsResultsPopup : Popup {
		/// <summary>
		/// Checkbox.
		/// </summary>
		private Evtero.Scene.Widgets.CheckBox m_shareCheckbox;

		/// <summary>
		/// V2 counterpart of m_shareCheckbox. Only the checkbox matching the scene version is
		/// looked up, so the other one stays null.
		/// </summary>
		private Evtero.SceneV2.Widgets.AbstractButton m_shareCheckboxV2;
		

		private readonly long m_winAmount;

		/// <summary>
		/// Stored as a long, although the constructor only accepts an int count.
		/// </summary>
		private readonly long m_totalFreeSpins;

		/// <summary>
		/// True for any nonzero amount, negative values included, because the only test is
		/// inequality with 0.
		/// </summary>
		private readonly bool m_isWinning;

		/// <summary>
		/// Initial share state pushed into the found checkbox. IsSharingChecked reads the checkbox
		/// itself, not this field.
		/// </summary>
		private bool m_shareEnabled;

		/// <summary>
		/// Initializes a new instance of the <see cref="Plugin.VideoSlot.FreeSpinsResultsPopup"/> class.
		/// </summary>
		/// <param name="game">
		/// Game instance.
		/// </param>
		/// <param name="commonContentManager">
		/// Common content manager.
		/// </param>
		/// <param name="package">
		/// Package.
		/// </param>
		/// <param name="winAmount">
		/// Wins amount.
		/// </param>
		/// <param name="totalFreeSpins">
		/// Total free spins.
		/// </param>
		/// <param name="container">
		/// Popups container.
		/// </param>
		/// <param name="config">
		/// Plugin configuration.
		/// </param>
		public FreeSpinsResultsPopup(
				SlotsGame game,
				IContentManager commonContentManager,
				string package,
				long winAmount,
				int totalFreeSpins,
				SceneObject container,
    			PluginConfiguration config,
    			bool shareEnabled) :
			base(
				game,
				commonContentManager,
				new PopupConfig(
				    package,
				    "slot/popups/freespins/scene.object",
				    "back.button",
					config.GetValue(
						ConfigurationSectionType.FreespeenMap,
						"scene2.0"),
					false),
			    container) {
			// The outcome is fixed here: an amount of 0 selects the lose layout, and 1500 selects
			// the win layout.
			m_isWinning = winAmount != 0;
			m_winAmount = winAmount;
			m_totalFreeSpins = totalFreeSpins;
			m_shareEnabled = shareEnabled;
			SetNameSound("free_spins_result_bg");
		}

		/// <summary>
		/// Loads graphics content for the component.
		/// </summary>
		protected override void LoadComponentGfxContent() {
			// The base call must run first so that m_scene exists before SetInfo searches it.
			base.LoadComponentGfxContent();
			SetInfo();
		}

		/// <summary>
		/// Does nothing if the scene did not load. Otherwise it fills either the V2 layout (ids
		/// with underscores) or the older layout (ids with dots).
		/// </summary>
		private void SetInfo() {
			if (m_scene == null) {
				return;
			}
			
			if (m_isV2scene) {
				var shareCheckboxV2 = m_scene.FindById<Evtero.SceneV2.Widgets.AbstractButton>(
					new FastString("share_checkbox"));
				
				
				
			    m_shareCheckboxV2  = shareCheckboxV2;
				if (m_shareCheckboxV2 != null) {
					m_shareCheckboxV2.Down = m_shareEnabled;
				}
			
				if (shareCheckboxV2 != null) {
					shareCheckboxV2.Down = m_shareEnabled;
				}

				// Falls back to the whole scene when it has no "page" object, so the events and
				// searches below still have a target.
				var pageObj = m_scene.FindById<SceneObject>(
					new FastString("page")) ?? m_scene;
			
				if (m_isWinning) {
					pageObj.StateMachine.PostEvent(
							new ParamEvent<FastString>(new FastString("win")));
				
					var tWin = pageObj.FindById<TextSceneObject>(
							new FastString("totalwin_text"));
					// The amount is formatted with separators by StringFormater. FixTextScale is
					// called after the text changes.
					tWin.TextLineRenderer.Text = StringFormater.
							StringSeparatedByCommaFromNumber(
							m_winAmount);
					tWin.FixTextScale();
				
				} else {
					pageObj.StateMachine.PostEvent(
							new ParamEvent<FastString>(new FastString("lose")));
				}
			
				// The spin-count text id depends on the outcome, because the win and lose states
				// show the count in different objects.
				var textspins = pageObj.FindById<TextSceneObject>(
					m_isWinning ?
						new FastString("spinsWin_text") :    
						new FastString("spinsLose_text"));

				textspins.TextLineRenderer.Text = string.Concat(m_totalFreeSpins);
				textspins.FixTextScale();
		
				// Returning here keeps the older-layout code below from running against a V2
				// scene.
				return;
			}
			
			
			var shareCheckbox = m_scene.FindById<Evtero.Scene.Widgets.CheckBox>(
					new FastString("share.checkbox"));
				
			m_shareCheckbox = shareCheckbox;
			if (m_shareCheckbox != null) {
				m_shareCheckbox.Down = m_shareEnabled;
			}
				
			if (shareCheckbox != null) {
				shareCheckbox.Down = m_shareEnabled;
			}
			
			// The older layout has no state machine events. It shows an outcome by hiding the
			// element group of the other outcome.
			if (m_isWinning) {
				m_scene.FindById<SceneObject>(new FastString("loseElements")).SetVisibility(false);
				var textWin = m_scene.FindById<TextSceneObject>(
						new FastString("totalwin.text"));
				textWin.TextLineRenderer.Text =
						StringFormater.StringSeparatedByCommaFromNumber(
						m_winAmount);
				textWin.FixTextScale();
				var textWins = m_scene.FindById<TextSceneObject>(
						new FastString("spinsWin.text"));
				textWins.TextLineRenderer.Text = string.Concat(m_totalFreeSpins);
			} else {
				m_scene.FindById<SceneObject>(new FastString("winElements")).
						SetVisibility(false);
				m_scene.FindById<TextSceneObject>(
						new FastString("spinsLose.text")).
						TextLineRenderer.Text = "" + m_totalFreeSpins;
			}
		}

		/// <summary>
		/// Updates the state.
		/// </summary>
		public override void UpdateState() {
			// Only V2 scenes are refreshed; this method does nothing for older scenes. It re-posts
			// the outcome event, rewrites the total win and sets the checkbox back to
			// m_shareEnabled, but it does not rewrite the spin count.
			if (m_isV2scene) {
				var pageObj = m_scene.FindById<SceneObject>(
						new FastString("page")) ?? m_scene;
			
				if (m_isWinning) {
					pageObj.StateMachine.PostEvent(
							new ParamEvent<FastString>(new FastString("win")));
				
					var tWin = pageObj.FindById<TextSceneObject>(
							new FastString("totalwin_text"));
					tWin.TextLineRenderer.Text = StringFormater.
							StringSeparatedByCommaFromNumber(
							m_winAmount);
				
				} else {
					pageObj.StateMachine.PostEvent(
							new ParamEvent<FastString>(new FastString("lose")));
				}
				
				if(m_shareCheckboxV2 != null) {
					m_shareCheckboxV2.Down = m_shareEnabled;
				}
				return;
			}
		}

		/// <summary>
		/// Gets a value indicating whether this
		/// <see cref="Plugin.VideoSlot.FreeSpinsResultsPopup"/>
		/// is sharing checked.
		/// </summary>
		/// <value>
		/// <c>true</c> if is sharing checked; otherwise,
		/// <c>false</c>.
		/// </value>
		public bool IsSharingChecked {
			// Returns false when the active layout has no share checkbox.
			get {
				if (m_isV2scene) {
					return m_shareCheckboxV2 != null &&
						m_shareCheckboxV2.Down;
				}
			
			
				return m_shareCheckbox != null && m_shareCheckbox.Down;
			}
		}
	}
}
