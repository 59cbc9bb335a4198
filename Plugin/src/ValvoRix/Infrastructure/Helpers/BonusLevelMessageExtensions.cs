/*
 * Maps a bonus level response to a BonusState. The restore flag is checked first, and the
 * bonusState text then decides between Open and Closed.
 */
using Slots.Common.Plugin.Model;

namespace ValvoRix.Infrastructure.Helpers
{
    public static class BonusLevelMessageExtensions
    {
        public static BonusState GetBonusState(this BonusLevelResponse source)
        {
            if (source.GetAdditionalValue(BonusGameConstants.Restore, false))
            {
                return BonusState.Restored;
            }

            // Missing or empty text counts as Open. Otherwise only an exact, case-sensitive OPEN
            // gives Open, so open or CLOSED give Closed.
            return !string.IsNullOrEmpty(source.bonusState) ? 
                source.bonusState == BonusGameConstants.OpenState ? BonusState.Open : BonusState.Closed 
                : BonusState.Open;
        }
    }
}
