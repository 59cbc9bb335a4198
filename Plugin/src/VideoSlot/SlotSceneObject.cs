/*
 * Scene object that republishes every touch it receives through its Touch event, so other code can
 * react without subclassing.
 */
namespace Plugin.VideoSlot
{
    using System;
    using Evtero.Content;
    using Evtero.Events;
    using Evtero.Scene;

    using Slots.Common;

    public class SlotSceneObject : SceneObject
    {
        #region Constructors

        public SlotSceneObject(SlotsGame game, IContentManager manager)
            : base(game, manager)
        {
        }
        #endregion Constructors

        #region Properties
        public event Action<AbstractTouchEvent> Touch;
        #endregion Properties

        #region Methods
        protected override void OnTouch(AbstractTouchEvent e)
        {
            // With no subscribers the touch is dropped.
            if (Touch != null)
            {
                Touch(e);
            }
        }
        #endregion Methods
    }
}
