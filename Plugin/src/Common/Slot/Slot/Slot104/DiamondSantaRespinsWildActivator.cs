/*
 * Builds timed actions for the respin wilds. The expand actions swap drawable indices on stopped
 * reel entities, play an animation and the icon sound for that animation's length, then pin sticky
 * wild entities at row 0. ApplyWilds later writes each sticky entity's drawable index back onto
 * its reel and unregisters it. PlayWilds and StopWilds toggle the sticky entities' "repeated"
 * animation. The expand methods read the component index, duration and sound when called, but look
 * up entities only when the returned action runs.
 */
using System;
using System.Collections.Generic;
using Evtero;
using Evtero.Actions;
using Evtero.Entities;
using Evtero.Scene;
using Plugin.Common.Slot.ReelEngineExtentions;
using ReelsEngine;
using ReelsEngine.BaseGame;
using ReelsEngine.Components;

namespace Plugin.Common.Slot.Slot.Slot104
{
    internal class DiamondSantaRespinsWildActivator
    {
        private readonly ReelEngine _reelEngine;

        public DiamondSantaRespinsWildActivator(ReelEngine reelEngine)
        {
            _reelEngine = reelEngine;
        }

        public AbstractIntervalAction ExpandWilds(List<IconIndex> icons)
        {
            var drawableIndex = _reelEngine.EntitiesEngine
                .GetComponentIndex(ComponentNames.DrawableIndex);

            var duration = _reelEngine.IconModel.Icon(icons[0].DrawableIndex + 1, true, 0)
                               .Actions[(FastString)string.Empty].Duration;

            var sound = _reelEngine.IconModel.GetIconSound(icons[0].DrawableIndex);

            return new SequenceAction(
                new FuncAction(() =>
                {
                    foreach (var icon in icons)
                    {
                        var entity = _reelEngine.GetStopedEntity(icon.Reel, icon.Line);
                        if (entity != null)
                        {
                            entity.Set(drawableIndex, icon.DrawableIndex + icon.Line + 1);
                            _reelEngine.StartAnimation(entity, (FastString)string.Empty);
                        }
                    }

                    // The sound plays once for the whole batch, after every entity is switched,
                    // and is stopped in the last step just before the sticky wilds are created.
                    if (sound != null)
                    {
                        sound.Play();
                    }
                }),
                new EmptyAction(duration),
                new FuncAction(() =>
                {
                    if (sound != null)
                    {
                        sound.Stop();
                    }

                    StickOnWilds(icons);
                }));
        }

        /// <summary>
        /// Uses only the reel's row 0 entity and sets it to DrawableIndex + 1. Unlike ExpandWilds,
        /// the sound plays only when that entity exists, though Stop is still reached after the
        /// wait.
        /// </summary>
        public AbstractIntervalAction ExpandBigWild(IconIndex icon)
        {
            var drawableIndex = _reelEngine.EntitiesEngine
                .GetComponentIndex(ComponentNames.DrawableIndex);

            var duration = _reelEngine.IconModel.Icon(icon.DrawableIndex + 1, true, 0)
                .Actions[(FastString)string.Empty].Duration;

            var sound = _reelEngine.IconModel.GetIconSound(icon.DrawableIndex);

            return new SequenceAction(
                new FuncAction(() =>
                {
                    var entity = _reelEngine.GetStopedEntity(icon.Reel, 0);
                    if (entity != null)
                    {
                        entity.Set(drawableIndex, icon.DrawableIndex + 1);
                        _reelEngine.StartAnimation(entity, (FastString)string.Empty);

                        if (sound != null)
                        {
                            sound.Play();
                        }
                    }
                }),
                new EmptyAction(duration),
                new FuncAction(() =>
                {
                    if (sound != null)
                    {
                        sound.Stop();
                    }

                    StickOnBigWild(icon);
                }));
        }

        /// <summary>
        /// Drops every existing sticky entity first, so this reel's wild is the only sticky one
        /// left; it is created at row 0 with the unshifted DrawableIndex.
        /// </summary>
        public void StickOnBigWild(IconIndex icon)
        {
            _reelEngine.EntitiesEngine.RemoveAllStickyIconEntities();
            _reelEngine.CreateStickyWildIconEntity(icon.Reel, 0, icon.DrawableIndex);
        }

        /// <summary>
        /// Adds a sticky wild at row 0 of each icon's reel without clearing earlier sticky entities
        /// first.
        /// </summary>
        public void StickOnWilds(List<IconIndex> icons)
        {
            foreach (var index in icons)
            {
                _reelEngine.CreateStickyWildIconEntity(index.Reel, 0, index.DrawableIndex);
            }
        }

        /// <summary>
        /// For each sticky entity, its drawable index is copied onto the stopped row 0 entity of
        /// the same reel, so the reel keeps the wild once the sticky overlay is unregistered. The
        /// sticky entity is unregistered even when no stopped entity is found.
        /// </summary>
        public AbstractIntervalAction ApplyWilds()
        {
            return new FuncAction(() =>
            {
                var drawableIndex = _reelEngine.EntitiesEngine
                .GetComponentIndex(ComponentNames.DrawableIndex);

                var reelIndex = _reelEngine.EntitiesEngine
                .GetComponentIndex(ComponentNames.ReelIndex);

                foreach (var entity in _reelEngine.EntitiesEngine.GetStickyEntities().Array)
                {
                    var index = entity.Get<Int32>(drawableIndex);
                    var reel = entity.Get<Int32>(reelIndex);

                    var original = _reelEngine.GetStopedEntity(reel, 0);
                    if (original != null)
                    {
                        original.Set(drawableIndex, index);
                    }

                    entity.Unregister();
                }
            });
        }

        public AbstractIntervalAction PlayWilds()
        {
            return new FuncAction(() =>
            {
                foreach (var entity in _reelEngine.EntitiesEngine.GetStickyEntities().Array)
                {
                    _reelEngine.StartAnimation(entity, (FastString)"repeated");
                }
            });
        }

        public AbstractIntervalAction StopWilds()
        {
            return new FuncAction(() =>
            {
                foreach (var entity in _reelEngine.EntitiesEngine.GetStickyEntities().Array)
                {
                    _reelEngine.StopAnimation(entity, (FastString)"repeated");
                }
            });
        }
    }
}
