/*
 * Message holding the level number, fixed when constructed; no range is checked.
 */
namespace Slots.Common.Events
{
    public class LevelUpEvent
    {
        public LevelUpEvent(int level)
        {
            Level = level;
        }

        public int Level { get; private set; }
    }
}
