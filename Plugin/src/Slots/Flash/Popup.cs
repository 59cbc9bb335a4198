using System;
using Evtero;
using Evtero.Content;
using Evtero.Scene;
using Plugin;
using Slots.Common;
using SceneResourceV1 = Evtero.Scene.Resource.SceneResource;
using SceneResourceV2 = Evtero.SceneV2.Resource.SceneResource;

namespace Slots.Flash
{
	/// <summary>
	/// A popup shown over a slot: builds its scene from the config when created, wires the close
	/// control and tells its owner when it closes. The owner adds Scene to its own scene.
	/// </summary>
	public class Popup : DrawableGameComponent
	{
		protected readonly SceneObject m_scene;
		protected readonly bool m_isV2scene;
		private readonly PopupConfig m_config;
		private string m_nameSound = String.Empty;

		/// <summary>
		/// Raised with the reason when the close control is tapped, Back is called or the popup
		/// closes itself.
		/// </summary>
		public event Action<CloseReason> Close;

		/// <summary>
		/// The scene is loaded through the given content manager. The container is the owner's
		/// popups container; the owner adds Scene to its scene itself.
		/// </summary>
		public Popup(SlotsGame game, IContentManager commonContentManager, PopupConfig config, SceneObject container) :
			base(game)
		{
			m_config = config;
			m_isV2scene = config.IsV2Scene;
			m_scene = BuildScene(game, commonContentManager, config);
			if (m_scene != null)
			{
				WireCloseButton();
			}
		}

		public SceneObject Scene
		{
			get { return m_scene; }
		}

		public bool isV2scene()
		{
			return m_isV2scene;
		}

		public string GetNameSound()
		{
			return m_nameSound;
		}

		/// <summary>
		/// The sound the owner plays, looped, while the popup is shown.
		/// </summary>
		protected void SetNameSound(string nameSound)
		{
			m_nameSound = nameSound ?? String.Empty;
		}

		/// <summary>
		/// Called by the owner once Scene is in its scene.
		/// </summary>
		public virtual void SceneAdded()
		{
		}

		/// <summary>
		/// Called by the owner after SceneAdded for V2 scenes, to post their state events.
		/// </summary>
		public virtual void UpdateState()
		{
		}

		/// <summary>
		/// The device's back key closes the popup as its close control does.
		/// </summary>
		public void Back()
		{
			FireClose(CloseReason.ByBack);
		}

		protected void FireClose()
		{
			FireClose(CloseReason.Default);
		}

		protected void FireClose(CloseReason reason)
		{
			if (Close != null)
			{
				Close(reason);
			}
		}

		private static SceneObject BuildScene(SlotsGame game, IContentManager contentManager, PopupConfig config)
		{
			if (config.IsV2Scene)
			{
				SceneResourceV2 resourceV2 = contentManager.Load<SceneResourceV2>(config.SceneName);
				return resourceV2 == null ? null : new SceneBuilder(game, contentManager).BuildSceneObject<SceneObject>("root", resourceV2);
			}
			SceneResourceV1 resource = contentManager.Load<SceneResourceV1>(config.SceneName);
			return resource == null ? null : new SceneBuilder().BuildScene(game, contentManager, resource);
		}

		private void WireCloseButton()
		{
			if (String.IsNullOrEmpty(m_config.CloseButtonId))
			{
				return;
			}
			SceneObject closeButton = m_scene.FindById<SceneObject>(m_config.CloseButtonId);
			if (closeButton == null)
			{
				return;
			}
			var closeButtonV2 = closeButton as Evtero.SceneV2.Widgets.AbstractButton;
			if (closeButtonV2 != null)
			{
				closeButtonV2.Clicked += FireClose;
			}
			else
			{
				Plugin.Utils.BuildButton(closeButton, FireClose, false);
			}
			// Hidden after wiring, since wiring a plain object makes it touchable.
			if (m_config.HideCloseButton)
			{
				closeButton.IsTouchable = false;
				closeButton.Visible = false;
			}
		}
	}
}
