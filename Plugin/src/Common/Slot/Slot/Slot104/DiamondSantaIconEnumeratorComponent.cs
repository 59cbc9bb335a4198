/*
 * Supplies the reels shown at game start from the server's start-game response, with every
 * ExpandengWildId cell replaced by RandomLowIcon so no expanding wild appears on the first screen.
 */
using System.Collections.Generic;
using System.Linq;

namespace Plugin.Common.Slot.Slot.Slot104
{
    internal class DiamondSantaIconEnumeratorComponent : GameConfigIconEnumeratorComponent
    {
        private readonly DiamondSantaSlotParameters _parameters;
        
        public DiamondSantaIconEnumeratorComponent(DiamondSantaSlotParameters parameters)
        {
            _parameters = parameters;
        }

        protected override List<List<int>> GetInitialReels
        {
            get
            {
                // New lists are built for the result, so the response's own InitialReels stay
                // unchanged.
                return _responseWrapper.REStartGameResponse.InitialReels
                    .Select(line => line
                        .Select(icon => icon == _parameters.ExpandengWildId ? _parameters.RandomLowIcon : icon)
                        .ToList()
                    ).ToList();
            }
        }
    }
}
