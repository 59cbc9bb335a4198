/*
 * Writes one numeric value into every TextSceneObject found under an icon and under its animation
 * object. Values of one million or more are shortened to a count of thousands followed by "K".
 */
using System.Collections.Generic;
using Evtero;
using Evtero.Scene;
using Slots.Common.Utils;

namespace Plugin.Common.Slot.Slot.Slot77 {
    internal class JekyllsJackpotIconsValueProvider {
        private readonly List<TextSceneObject> _texts;
        const long K = 1000;
        const long M = K*K;
    
        public JekyllsJackpotIconsValueProvider(SceneObject icon, SceneObject anim) {
            _texts = new List<TextSceneObject>();
             _texts.AddRange(icon.FindByType<TextSceneObject>());
            _texts.AddRange(anim.FindByType<TextSceneObject>());
        }

        public void SetValue(long value) {
            foreach (var text in _texts) {
                text.Text = ToShortenedString(value);

            }
        }

        /// <summary>
        /// At or above M (1,000,000) the value is divided by K with integer division, so 2,500,000
        /// becomes 2500 and 1,234,567 becomes 1234, each shown with a "K" suffix. Smaller values
        /// are shown in full.
        /// </summary>
        private static string ToShortenedString(long value) {
            if (value >= M) {
                return (value/K).ToCommaSeparatedString() + "K";
            }
            return value.ToCommaSeparatedString();
        }
    }
}
