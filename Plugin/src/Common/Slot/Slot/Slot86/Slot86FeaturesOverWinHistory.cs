/*
 * Declares two plain data types: IconInfo, which holds a reel index, line index and id, and
 * Slot86Events, whose nested ShowRunningElephants class carries a 2000 duration constant.
 */
using BrivaRix.Common.Utils;
using Evtero;
using Evtero.Actions;
using Evtero.Entities;
using Evtero.Scene;
using Plugin.Common.Slot.Footer;
using ReelsEngine;
using ReelsEngine.BaseGame;
using ReelsEngine.Components;
using Slots.Common;
using Slots.Common.Plugin.Model;
using XLog;
using Plugin.Common.Slot.EnvironmentComponents;

namespace Plugin.Common.Slot.Slot.Slot86
{
    class IconInfo
    {
        public int ReelIndex;
        public int LineIndex;
        public int Id;
    }

    class Slot86Events
    {
        public class ShowRunningElephants
        {
            public const int ANIMATION_DURATION = 2000;
        }
    }
}
