/*
 * A paytable popup that moves through pages with previous and next buttons. Configuration picks
 * one of two modes: pages as states of one "page" object's state machine, or separate objects
 * page1, page2 and so on, shown one at a time. The constructor counts pages by probing names until
 * one is missing and then wires the buttons; SceneAdded shows the current page. Line entries
 * numbered above the maximum line count get lock markers.
 */
using Evtero;
using Evtero.Scene;
using Evtero.SceneV2.Widgets;
using Evtero.Content;
using Evtero.Input;
using Evtero.Events;
using Slots.Flash;
using Slots.Common;
using Evtero.States;
using Plugin.Windows.Plugins;
using Plugin;
using PluginConfiguration = Plugin.Windows.Plugins.Plugin.PluginConfiguration;
using ConfigurationSectionType = Plugin.Windows.Plugins.Plugin.ConfigurationSectionType;

namespace Plugin.VideoSlot {
	internal class Paytable : Popup {
		private readonly int m_pagesCount;
		private readonly int m_maxLinesCount;
		private int m_currentPage; // 0-based
        private bool m_linesInited = false;
        private readonly PluginConfiguration m_config;
		private SceneObject m_prevButton, m_nextButton;
		private readonly bool m_isV2withStates;
		private StateMachine m_pagesStateMachine;
		private readonly string m_pagesStateNamePattern;
		/// <summary>
		/// Added to the 0-based page index to build a state name.
		/// </summary>
		private readonly int m_pagesNumberingShift;

		public Paytable(SlotsGame game, IContentManager commonContentManager, string package, PluginConfiguration config, int maxLinesCount, SceneObject container) :
			base(game, commonContentManager,
				new PopupConfig(package,
					"slot/paytable/scene.object",
					config.GetValue(ConfigurationSectionType.PaytableMap, "closeButton"),
					config.GetValue(ConfigurationSectionType.PaytableMap, "scene2.0"),
					false
				),
				container) {
            this.m_pagesCount = 0;
			this.m_maxLinesCount = maxLinesCount;
			this.m_config = config;
			this.m_isV2withStates = !string.IsNullOrEmpty(config.GetValue(ConfigurationSectionType.PaytableMap, "scene2.0+states"));
			if (this.m_isV2withStates) {
				this.m_pagesStateNamePattern = config.GetValue(ConfigurationSectionType.PaytableMap, "pagesStateNamePattern") ?? "page{0}";
				this.m_pagesStateMachine = this.m_scene.FindById<SceneObject>("page").StateMachine;
				string paramPagesNumberingShift = config.GetValue(ConfigurationSectionType.PaytableMap, "pagesNumberingShift");
				// Without a usable configured shift, the shift becomes 1 when no state exists for
				// index 0. For example, pattern "page{0}" with states page1..page3 gives shift 1,
				// and the loop below then finds page1, page2 and page3 for a count of 3.
				if (string.IsNullOrEmpty(paramPagesNumberingShift) || !int.TryParse(paramPagesNumberingShift, out this.m_pagesNumberingShift))
					this.m_pagesNumberingShift = this.m_pagesStateMachine.FindStateById<State>(string.Format(this.m_pagesStateNamePattern, 0)) == null ? 1 : 0;
				while (this.m_pagesStateMachine.FindStateById<State>(string.Format(this.m_pagesStateNamePattern, this.m_pagesCount + this.m_pagesNumberingShift)) != null)
					this.m_pagesCount++;
			} else {
				// Counts consecutive objects from page1 upward; the first gap ends the count, and
				// pages after it are never shown.
				while (this.GetPage(this.m_pagesCount) != null)
					this.m_pagesCount++;
			}

			this.m_prevButton = this.m_scene.FindById<SceneObject>(m_config.GetValue(ConfigurationSectionType.PaytableMap, "prevButton"));
			this.m_prevButton.TouchUp += delegate(SceneObject b, Touch t1, Touch t2) {
				this.ShowPage(this.m_currentPage - 1);
			};
			this.m_nextButton = this.m_scene.FindById<SceneObject>(m_config.GetValue(ConfigurationSectionType.PaytableMap, "nextButton"));
			this.m_nextButton.TouchUp += delegate(SceneObject b, Touch t1, Touch t2) {
				this.ShowPage(this.m_currentPage + 1);
			};
			this.m_currentPage = 0;
		}

		/// <summary>
		/// Runs once the scene is attached; in states mode the locks go to the single "page" object
		/// here instead of page by page.
		/// </summary>
		public override void SceneAdded() {
			this.ShowPage(this.m_currentPage);
			if (this.m_isV2withStates)
				this.ShowLocks(this.m_scene.FindById<SceneObject>("page"));
		}

		private SceneObject GetPage(int i) {
			return this.m_scene.FindById<SceneObject>(string.Format("page{0}", i + 1));
		}

		/// <summary>
		/// Out-of-range requests, such as prev on the first page or next on the last, are ignored
		/// and leave the current page unchanged.
		/// </summary>
		private void ShowPage(int page) {
			if (page < 0 || page > this.m_pagesCount - 1)
				return;
			m_currentPage = page;
			if (this.m_isV2withStates)
				this.SwitchPagesState(page);
			else
				this.ShowPageObjects(page);
			if (this.m_isV2scene) {
				// Scenes name the disabled button state either "dis" or "disabled"; the code
				// checks for "dis" first.
				string disabledStateId = "dis";
				if (this.m_prevButton.StateMachine.FindStateById<State>("dis") == null)
					disabledStateId = "disabled";
				this.m_prevButton.StateMachine.PostEvent(new ParamEvent<FastString>(page > 0 ? "up" : disabledStateId));
				this.m_nextButton.StateMachine.PostEvent(new ParamEvent<FastString>(page < this.m_pagesCount - 1 ? "up" : disabledStateId));
				this.m_prevButton.IsTouchable = page > 0;
				this.m_nextButton.IsTouchable = page < this.m_pagesCount - 1;
			} else {
				((Evtero.Scene.Widgets.Button) this.m_prevButton).Enable = page > 0;
				((Evtero.Scene.Widgets.Button) this.m_nextButton).Enable = page < this.m_pagesCount - 1;
			}
		}

		private void SwitchPagesState(int page) {
			this.m_pagesStateMachine.PostEvent(new ParamEvent<FastString>(string.Format(this.m_pagesStateNamePattern, page + this.m_pagesNumberingShift)));
		}

		private void ShowPageObjects(int page) {
            for (int i = 0; i < this.m_pagesCount; i++) {
				if (i != page)
	                this.GetPage(i).Visible = false;
            }
            var p = this.GetPage(page);
            p.Visible = true;
            // m_linesInited turns true once any lock has been added, so after that no page gets
            // locks through this path.
            if (!m_linesInited)
            	this.ShowLocks(p);
		}

		private void ShowLocks(SceneObject locksContainer) {
			if (this.m_isV2withStates) {
				string namePattern = this.m_config.GetValue(ConfigurationSectionType.PaytableMap, "lockNamePattern") ?? "lock{0}";
				// Numbering starts just past the line limit: with 20 lines the loop probes lock21,
				// lock22 and so on until a name is not found.
				int i = this.m_maxLinesCount + 1;
				while (true) {
					var ev = new ParamEvent<FastString>("lock");
					var sceneObject = locksContainer.FindById<SceneObject>(string.Format(namePattern, i++));
					if (sceneObject == null)
						break;
					sceneObject.StateMachine.PostEvent(ev);
				}
			} else {
				string namePattern = this.m_config.GetValue(ConfigurationSectionType.PaytableMap, "lockPlaceholder");
				int i = this.m_maxLinesCount + 1;
				while (true) {
					var sceneObject = locksContainer.FindById<SceneObject>(string.Format(namePattern, i++));
					if (sceneObject == null)
						break;
					sceneObject.AddChild(new SpriteSceneObject(m_scene.Game, m_scene.ContentManager, "slot/paytable/_i_lock.spr"));
	                m_linesInited = true;
				}
			}
		}

		/// <summary>
		/// Posts both disabled event names so the previous button is disabled whichever name its
		/// scene uses.
		/// </summary>
		public override void UpdateState() {
			this.m_prevButton.StateMachine.PostEvent(new ParamEvent<FastString>("dis"));
            this.m_prevButton.StateMachine.PostEvent(new ParamEvent<FastString>("disabled"));
		}
	}
}
