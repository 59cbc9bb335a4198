/*
 * One special icon found on the stopped reels: its id, position and entity.
 */
namespace Plugin.Common.Slot.Slot.Slot88
{
    internal class IconData
    {
        public int Id;
        public int Reel;
        public int Line;
        public Evtero.Entities.Entity Entity;
    }
}
