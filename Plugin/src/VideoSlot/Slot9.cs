/*
 * Slot that adds the bgspins.sprite background, hidden after Init and then shown or hidden
 * together with the base free-spins background.
 */
namespace Plugin.VideoSlot
{
    using Evtero.Content;
    using Slots.Common;
    using Evtero.Scene;
    
    public class Slot9 : Slot
    {
        #region Fields
        private SceneObject m_bgspins;
        #endregion Fields

        #region Constructors
        public Slot9(SlotsGame game, IContentManager commonContentManager) : base(game, commonContentManager)
        {
        }
        #endregion Constructors

        #region Methods
        public override void Init(string packageName, int gameSubTypeId)
        {
            base.Init(packageName, gameSubTypeId);

            // The sprite is looked up once per Init; FreeSpinsBgVisibility reuses this reference.
            m_bgspins = Scene.FindById<SceneObject>("bgspins.sprite");
            Utils.SetVisibility(m_bgspins, false);
        }

        public override void FreeSpinsBgVisibility(bool visible)
        {
            base.FreeSpinsBgVisibility(visible);

            Utils.SetVisibility(m_bgspins, visible);
        }
        #endregion Methods
    }
}
