/*
 * Extension methods that switch a scene object between its built-in avatars and a custom sprite. A
 * built-in avatar is chosen by posting its index as a state machine event. The first two
 * components are treated as the built-in pieces and everything after them as attached sprites,
 * which ClearState removes.
 */
using System;
using System.Globalization;
using System.Linq;

using Evtero.Scene;

namespace BrivaRix.Common.Utils
{
    public static class BultinAvatarLoader
    {
        public static void AssingBultinAvatar(this SceneObject container, Int32 avatarIndex, Boolean clearState = true)
        {
            if (clearState)
            {
                ClearState(container, false);
            }
            if (avatarIndex < 0)
            {
                avatarIndex = 0;
            }
            // Negative indices become 0 and anything above 6 is wrapped modulo 6, so 7 gives 1 and
            // 12 gives 0 while 6 itself is kept; the posted event is always 0 through 6.
            if (avatarIndex > 6)
            {
                avatarIndex %= 6;
            }
            container.PostStateMachineEvent(avatarIndex.ToString(CultureInfo.InvariantCulture));
        }

        public static void AssingBultinAvatar(this SceneObject sceneObject, String avatarIndex, Boolean clearState = true)
        {
            Int32 res = 0;
            // Null, blank or non-numeric text falls back to avatar 0.
            if (String.IsNullOrWhiteSpace(avatarIndex) || !Int32.TryParse(avatarIndex, out res))
            {
                res = 0;
            }
            AssingBultinAvatar(sceneObject, res, clearState);
        }

        public static void AssignSprite(this SceneObject container, SceneObject sprite)
        {
            ClearState(container, true);
            if (sprite != null)
            {
                container.AddChild(sprite);
            }
        }

        #region Helpers

        private static void ClearState(SceneObject container, Boolean hideBuiltin)
        {
            container.Components.All[0].Hidden = hideBuiltin;
            container.Components.All[1].Hidden = hideBuiltin;

            foreach (var c in container.Components.All.Skip(2).ToArray())
            {
                container.RemoveChild(c);
            }
        }

        #endregion
    }
}
