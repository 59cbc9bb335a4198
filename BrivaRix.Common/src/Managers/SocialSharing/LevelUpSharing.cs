using Slots.Common.Authentication.SocialNetwork;

namespace BrivaRix.Common.Managers.SocialSharing
{
    /// <summary>
    /// Sharing for reaching a new level; Level picks the level-up image.
    /// </summary>
    public class LevelUpSharing : SharingBase
    {
        public LevelUpSharing(int level)
        {
            Level = level;
        }

        public override SharingEvent Event => SharingEvent.LevelUp;

        public override string Title => "Level up";

        public int Level { get; private set; }
    }
}
