using Evtero.Content;
using Evtero.Scene;
using Evtero.SceneV2.Widgets;

namespace BrivaRix.Common.Screens.Popups.ServerSelection
{
	/// <summary>
	/// Row scene shared through the common content manager; it must contain the TextItem and
	/// CheckboxItem ids.
	/// </summary>
	[SceneResource("Popups/sceneServerSelectionItem.object", ScreenConstructor.SharedCM)]
	public class ServerSelectionItem : ScrollSceneItem
	{
		#region Components
		
        /// <summary>
        /// Text component.
        /// </summary>
        protected TextSceneObject _textItem;

        /// <summary>
        /// Null until InitializeComponents has run.
        /// </summary>
        public TextSceneObject Text
		{
			get { return _textItem; }
		}

        /// <summary>
        /// Check box component.
        /// </summary>
        protected CheckBox _checkboxItem;

        /// <summary>
        /// Null until InitializeComponents has run; the binding sets its pressed state from
        /// IsSelected.
        /// </summary>
        public CheckBox Checkbox
		{
			get { return _checkboxItem; }
		}

		#endregion

        #region Constructors

        /// <summary>
        /// Initialize a new <see cref="ServerSelectionItem"/> instance.
        /// </summary>
        /// <param name="contentManager">Content manager to create scene with.</param>
        public ServerSelectionItem(IContentManager contentManager) : base(contentManager, "sceneServerSelectionItem.object") { }

        #endregion

        #region Private Methods

        /// <summary>
        /// Retrieve references to scene components
        /// </summary>
		protected override void InitializeComponents()
		{
            // Fields are assigned before the base call so they are ready when base setup runs.
            _textItem = _sceneObject.FindById<TextSceneObject>("TextItem");
            _checkboxItem = _sceneObject.FindById<CheckBox>("CheckboxItem");

			base.InitializeComponents();
		}

        #endregion
	}
}
