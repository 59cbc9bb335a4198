using Evtero;
using Evtero.Content;
using Evtero.MVC;
using Evtero.Scene;

namespace BrivaRix.Common.Screens.Popups.ServerSelection
{
    /// <summary>
    /// Simple scene item binding.
    /// </summary>
    public class ServerConfigurationBinding : SimpleDataViewBinding<ServerSelectionItem, ServerConfiguration>
    {
        #region Private Fields

        /// <summary>
        /// Content manager scene objects will be created from.
        /// </summary>
        private readonly IContentManager _contentManager;

        #endregion

        #region Constructor

        /// <summary>
        /// Initialize a new <see cref="ServerConfigurationBinding"/>.
        /// </summary>
        /// <param name="contentManager">Content manager to create child scene objects with.</param>
        public ServerConfigurationBinding(IContentManager contentManager)
        {
            // Kept so every list row is created from the same content manager.
            _contentManager = contentManager;
        }

        #endregion

        #region Protected Methods

        /// <summary>
        /// Bind a data item to the scene item.
        /// </summary>
        /// <param name="sceneItem">The scene item to bind data to.</param>
        /// <param name="data">The server configuration to show.</param>
        /// <param name="index">The index of data item to bind with scene item.</param>
        protected override void SetDataOverride(ServerSelectionItem sceneItem, ServerConfiguration data, Index index)
        {
            // Sets both the checkbox and the label on every bind, so a reused row never keeps the
            // previous item's state.
            sceneItem.Checkbox.Down = data.IsSelected;
            sceneItem.Text.Text = data.StageName;
        }

        /// <summary>
        /// Create a scene item with respect to the new data item has bean added.
        /// </summary>
        protected override ServerSelectionItem CreateSceneItem()
        {
            // Called when a new row is needed; its content is filled later by SetDataOverride.
            return new ServerSelectionItem(_contentManager);
        }

        #endregion
    }
}
