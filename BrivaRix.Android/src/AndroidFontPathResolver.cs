/*
 * Gives the shared path resolver one bundled font entry, "$DroidSans.ttf".
 */
using Slots.Common.Content;

namespace BrivaRix.Android
{
    public class AndroidFontPathResolver : PathResolverBase
    {
        public override string[] Fonts { get { return new[] { "$DroidSans.ttf" }; } }
    }
}
