/*
 * Orders icons for drawing so that icons whose id is in the upper list sort after all others;
 * within each group icons are ordered by X position, then by Y.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ReelsEngine.BaseGame;
using ReelsEngine.BaseGame.Config;
using ReelsEngine.BaseGame.ReelNetAPI;
using Evtero;
using ReelsEngine.BaseGame.GameStateMachine;
using ReelsEngine.ReelsSceneObjects;



namespace Plugin.Common.Slot.Slot
{
	class DefaultIconsComparer : IComparer<IconsInfo> {
        protected readonly List<int> _upperDrawOrderIcons;

        public DefaultIconsComparer(List<int> upperDrawOrderIcons) {
            _upperDrawOrderIcons = upperDrawOrderIcons;
        }

        /// <summary>
        /// Group membership decides first: an upper icon compared with a non-upper one returns 1,
        /// so it compares greater regardless of position. Two icons in the same group fall through
        /// to the position check, e.g. (1,3) before (2,0), and (2,0) before (2,1).
        /// </summary>
        public virtual int Compare(IconsInfo a, IconsInfo b) {
            bool aIsUpperIcon = _upperDrawOrderIcons.Contains(a.Id);
            bool bIsUpperIcon = _upperDrawOrderIcons.Contains(b.Id);

            if (aIsUpperIcon == bIsUpperIcon) {
                return CompareTo(a, b);
            }
            else {
                return aIsUpperIcon ? 1 : -1;
            }
        }

        protected static int CompareTo(IconsInfo a, IconsInfo b) {
            int res = a.Position.X.CompareTo(b.Position.X);
            if (res == 0) return a.Position.Y.CompareTo(b.Position.Y);
            else return res;
        }
    }
}
