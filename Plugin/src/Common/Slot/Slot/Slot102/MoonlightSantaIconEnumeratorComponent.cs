/*
 * Changes the initial reels shown before any spin so that only icons listed in LowIcons appear.
 * Every position whose icon is not in that list is replaced with a random icon from it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ReelsEngine;

namespace Plugin.Common.Slot.Slot.Slot102
{
    internal class MoonlightSantaIconEnumeratorComponent : GameConfigIconEnumeratorComponent
    {
        private readonly MoonlightSantaSlotParameters _parameters;

        public MoonlightSantaIconEnumeratorComponent(MoonlightSantaSlotParameters parameters)
        {
            _parameters = parameters;
        }

        protected override List<List<int>> GetInitialReels
        {
            get
            {
                // A new Random is created on every read, so each access of the property can give a
                // different layout.
                Random random = new Random();
                List<List<int>> reels = base.GetInitialReels;

                for (int reel = 0; reel < reels.Count; reel++)
                {
                    for (int line = 0; line < reels[reel].Count; line++)
                    {
                        // Icons already in LowIcons are kept. LowIcons must not be empty when any
                        // other icon is present, since Next(0) returns 0 and that index would not
                        // exist.
                        if(!_parameters.LowIcons.Contains(reels[reel][line]))
                            reels[reel][line] = _parameters.LowIcons[random.Next(_parameters.LowIcons.Count)];
                    }
                }
                
                return reels;
            }
        }
    }
}
