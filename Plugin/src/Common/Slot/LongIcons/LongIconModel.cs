/*
 * Builds the icon lookup tables for a slot whose icon set includes long icons. Each icon's static
 * and animated scene objects are found by the name convention, wrapped in a reference model that
 * takes the icon's place in the scene tree, and stored under index - 1. When that icon is listed
 * as long, its long variants are looked up by a size suffix and stored under keys of the form
 * (index - 1) * 100 + segment. The list of long lengths is filled on the first long icon and
 * reused by every later lookup.
 */
using System.Collections.Generic;
using System.Linq;
using Evtero;
using Evtero.Scene;
using ReelsEngine;

namespace Plugin.Common.Slot.LongIcons
{
    // класс не отличается от дефолтного, только переопределен метод CreateIcons
    // реализуется поиск ресурсов для лонг иконки.
    internal class LongIconModel : DefaultIconModel
    {
        /// <summary>
        /// Distinct Length values of all long icons, in first-seen order; FindLongIconScene tries
        /// the suffixes in this order.
        /// </summary>
        private readonly List<int> _longLengthes = new List<int>();

        /// <summary>
        /// Suffix appended to the icon name for a long variant; length 3 yields "_3x1".
        /// </summary>
        private const string LONG_END_PATTERN = "_{0}x1";

        public LongIconModel(SceneObject icons,
                             SceneObject soundsScene,
                             IIconNameConvention nameConvention,
                             List<IconDescr> longIcons,
                             params FastString[] animationNames)
            : base(icons, soundsScene, nameConvention, longIcons, animationNames)
        {
        }

        protected override void CreateIcons(int index,
                                            SceneObject icons,
                                            SceneObject soundsScene,
                                            IIconNameConvention nameConvention,
                                            FastString[] animationNames)
        {
            var icon = icons.FindById<SceneObject>(nameConvention.GetName(index));
            var animIcon = icons.FindById<SceneObject>(nameConvention.GetName(index, true));

            if (icon != null)
            {
                var model = CreateReferenceModel(icon);
                staticIcons.Add(index - 1, model);
            }

            if (animIcon != null)
            {
                var animReferenceModel = CreateReferenceModel(animIcon);

                foreach (var animationName in animationNames)
                {
                    CollectActions(animReferenceModel, animationName);
                }

                animIcons.Add(index - 1, animReferenceModel);
            }

            // создание лонг иконок
            if (_longIcons.Any(longIcon => longIcon.IconIndex == index - 1))
                CreateLongIcons(index, icons, nameConvention, animationNames);
        }

        /// <summary>
        /// Moves the icon under a new reference model that sits in the icon's old parent, then
        /// copies the icon's DrawOrder so the wrapper draws at the same depth.
        /// </summary>
        private static ReferenceModelSceneObject CreateReferenceModel(SceneObject icon)
        {
            var model = new ReferenceModelSceneObject(icon.Game, null);

            var parent = icon.Parent as SceneObject;

            // The icon is detached first so it has a single parent when it is added to the model.
            parent.RemoveChild(icon);

            // переносим иконку в рефмодель
            model.AddChild(icon);

            // возвращаем рефмодель в родительскую систему
            parent.AddChild(model);

            model.DrawOrder = icon.DrawOrder;

            return model;
        }

        private void CreateLongIcons(int index, SceneObject icons, IIconNameConvention nameConvention, FastString[] animationNames)
        {
            // Collects the lengths of all long icons, not only this one, so a scene of any
            // configured size can be matched.
            foreach (var icon in _longIcons.Where(icon => !_longLengthes.Contains(icon.Length)))
            {
                _longLengthes.Add(icon.Length);
            }

            // Longest long icon, which sets how many segment keys the animated model is stored
            // under.
            var max = _longIcons.Max(longIcon => longIcon.Length);

            // в дальнейшем не привязываемся а конкретным лонг иконкам.
            var stIcon = FindLongIconScene(index, icons, nameConvention, false);

            if (stIcon != null)
            {
                // Same formula as LongIconLineUtils.GetLongIconIndex applied to the zero-based
                // icon: index 5 gives 401.
                var iconIndex = (index - 1) * 100 + 1;

                if (!longStaticIcons.ContainsKey(iconIndex))
                {
                    var model = CreateReferenceModel(stIcon);
                    longStaticIcons.Add(iconIndex, model);
                }
            }

            var anIcon = FindLongIconScene(index, icons, nameConvention, true);

            if (anIcon != null)
            {
                var animReferenceModel = CreateReferenceModel(anIcon);

                foreach (var animationName in animationNames)
                {
                    CollectActions(animReferenceModel, animationName);
                }

                // One animated model is shared by every segment key: with index 4 and max 3 the
                // keys are 301, 302 and 303.
                for (var i = 1; i <= max; i++)
                {
                    var iconIndex = (index - 1) * 100 + i;
                    longAnimIcons.Add(iconIndex, animReferenceModel);
                }
            }
        }

        /// <summary>
        /// Returns the first scene whose id is the conventional name plus a size suffix, trying
        /// lengths in _longLengthes order, or null when none matches or the list is empty.
        /// </summary>
        private SceneObject FindLongIconScene(int index, SceneObject icons, IIconNameConvention nameConvention, bool isAnim)
        {
            SceneObject icon = null;

            foreach (var endLength in _longLengthes)
            {
                icon = icons.FindById<SceneObject>(nameConvention.GetName(index, isAnim) + string.Format(LONG_END_PATTERN, endLength));

                if (icon != null) break;
            }

            return icon;
        }
    }
}
