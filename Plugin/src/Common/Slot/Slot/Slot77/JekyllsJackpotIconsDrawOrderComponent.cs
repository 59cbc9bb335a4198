/*
 * A slot component that replaces the icon draw-order comparer on the icon render object.
 * Initialize uses the GameEnvironment captured in Load, so Load has to run first.
 */
using System;
using System.Collections.Generic;
using Evtero;
using Plugin.Common.Slot.Components;
using ReelsEngine.BaseGame;
using ReelsEngine.ReelsSceneObjects;

namespace Plugin.Common.Slot.Slot.Slot77 {
    internal class JekyllsJackpotIconsDrawOrderComponent : SlotComponent {
        private GameEnvironment _gameEnvironment;

        public override void Load(LoadContext context) {
            _gameEnvironment = context.GameEnvironment;
        }

        public override void Initialize() {
            _gameEnvironment.IconRenderObject.IconDrawOrderComparer = new JekyllsJackpotIconsComparer();
        }

        private class JekyllsJackpotIconsComparer : IComparer<IconsInfo> {
            /// <summary>
            /// Icons with the same id are sorted left to right by X. Only when their X values
            /// differ by less than 1.0 are they sorted by Y, so X 10 and 10.5 fall back to Y. Icons
            /// with different ids are sorted by their icon's DrawOrder.
            /// </summary>
            public int Compare(IconsInfo a, IconsInfo b) {
                if (a.Id == b.Id) {
                    if (!(Math.Abs(a.Position.X - b.Position.X) < 1.0f)) {
                        return a.Position.X.CompareTo(b.Position.X);
                    }

                    return a.Position.Y.CompareTo(b.Position.Y);
                }

                return a.Icon.DrawOrder.CompareTo(b.Icon.DrawOrder);
            }
        }
    }
}
