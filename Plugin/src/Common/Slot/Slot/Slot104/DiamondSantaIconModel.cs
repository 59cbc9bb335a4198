/*
 * Extends the icon model with the graphics and sounds for the expanding wild and the big expanding
 * wild, found by fixed ids in the icon and sound scenes. Each set registers a static icon and a
 * looping animation under the icon's own id, extra animations under ids just above it, and an
 * optional sound under that same id. The base constructor runs first, so these entries are added
 * after the standard icons.
 */
using System;
using Evtero;
using Evtero.Scene;
using Evtero.SceneV2;
using ReelsEngine;
using ReelsEngine.BaseGame;
using IDisposable = System.IDisposable;

namespace Plugin.Common.Slot.Slot.Slot104
{
    internal class DiamondSantaIconModel : RightIconModel
    {
        public DiamondSantaIconModel(SceneObject iconsScene, SceneObject soundsScene, IIconNameConvention nameConvention, DiamondSantaSlotParameters slotParams, params FastString[] animationNames)
            : base(iconsScene, soundsScene, nameConvention, animationNames)
        {
            CreateExpandingWildIcons( iconsScene, soundsScene, slotParams, animationNames );
            CreatrBigWildIcons( iconsScene, soundsScene, slotParams, animationNames );
        }

        private void CreateExpandingWildIcons(SceneObject iconsScene, SceneObject soundsScene, DiamondSantaSlotParameters slotParams, FastString[] animationNames)
        {
            var wildScene = WrapIcon( iconsScene.FindById<SceneObject>( "icon_expanding" ) );
            _staticIcons.Add( slotParams.ExpandengWildIcon, wildScene );

            var loopScene = WrapIcon( iconsScene.FindById<SceneObject>( "loop_expanding" ) );
            CollectActions( loopScene, animationNames );
            _animIcons.Add( slotParams.ExpandengWildIcon, loopScene );

            // One extra animation per row, keyed ExpandengWildIcon + row + 1; with 3 rows and
            // ExpandengWildIcon 20, the keys are 21 to 23. A row whose scene object is missing is
            // skipped, leaving a gap in the keys.
            for( int i = 0; i < slotParams.SlotRows; i++ )
            {
                var animScene = iconsScene.FindById<SceneObject>( string.Format( "anim_expanding_{0}", i ) );
                if (animScene == null)
                    continue;

                var animIcon = WrapIcon( animScene );
                CollectActions( animIcon, animationNames );
                _animIcons.Add( slotParams.ExpandengWildIcon + i + 1, animIcon );
            }

            // Only the first component of the sound object is used; if it is not a
            // BaseSoundSceneObject, the cast gives null and no sound is registered.
            var sound = soundsScene.FindById<SceneObject>( "expanding_sound" ).Components.All[0] as BaseSoundSceneObject;
            if (sound != null)
                _sounds.Add( slotParams.ExpandengWildIcon, sound );
        }

        private void CreatrBigWildIcons(SceneObject iconsScene, SceneObject soundsScene, DiamondSantaSlotParameters slotParams, FastString[] animationNames)
        {
            var wildScene = WrapIcon( iconsScene.FindById<SceneObject>( "icon_big_expanding" ) );
            _staticIcons.Add( slotParams.ExpandengWildBigIcon, wildScene );

            var loopScene = WrapIcon( iconsScene.FindById<SceneObject>( "loop_big_expanding" ) );
            CollectActions( loopScene, animationNames );
            _animIcons.Add( slotParams.ExpandengWildBigIcon, loopScene );

            var animScene = WrapIcon(iconsScene.FindById<SceneObject>( "anim_big_expanding" ) );
            CollectActions( animScene, animationNames );
            // The big wild has a single extra animation, stored one above ExpandengWildBigIcon.
            _animIcons.Add( slotParams.ExpandengWildBigIcon + 1, animScene );

            var sound = soundsScene.FindById<SceneObject>("big_expanding_sound").Components.All[0] as BaseSoundSceneObject;
            if (sound != null)
                _sounds.Add( slotParams.ExpandengWildBigIcon, sound );
        }
    }
}
