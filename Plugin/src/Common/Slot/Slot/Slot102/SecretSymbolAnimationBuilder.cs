/*
 * Builds the reveal animation for secret symbols. Each given position's stopped entity plays the
 * secret icon animation, and partway through a substitute entity showing the revealed icon is
 * registered at the same position. At the end the secret entity is switched to the revealed icon
 * and the substitute entities are unregistered. The reel engine is read through the context passed
 * to Load, which must run before BuildAnimation.
 */
using System.Collections.Generic;
using Evtero;
using Evtero.Actions;
using Evtero.Entities;
using Evtero.Scene;
using Plugin.Common.Slot.ReelEngineExtentions;
using ReelsEngine.BaseGame;
using ReelsEngine.Components;
using System.Linq;

namespace Plugin.Common.Slot.Slot.Slot102
{
    internal class SecretSymbolAnimationBuilder
    {
        private readonly ISecretSymbolSlotParameters _secretParameters;
        private LoadContext _context;

        public SecretSymbolAnimationBuilder(ISecretSymbolSlotParameters secretParameters)
        {
            _secretParameters = secretParameters;
        }

        private ReelsEngine.ReelEngine ReelEngine { get { return _context.GameEnvironment.ReelEngine; } }

        public void Load(LoadContext context)
        {
            _context = context;
        }

        public AbstractIntervalAction BuildAnimation(List<IconIndex> icons)
        {
            var drawableIndex = ReelEngine.EntitiesEngine.GetComponentIndex(ComponentNames.DrawableIndex);
            var positionIndex = ReelEngine.EntitiesEngine.GetComponentIndex(ComponentNames.Position);
            var sound = ReelEngine.IconModel.GetIconSound(_secretParameters.SecretIconId);
            var duration = ReelEngine.IconModel.Icon(_secretParameters.SecretIconId).Actions[string.Empty].Duration;
            // Delay is the fraction of the animation at which substitutes appear. Example:
            // duration 2 and SubstituteDelay 0.5 give 0.25, so the two waits below last 0.5 and
            // 1.5; a zero duration makes both waits zero.
            var delay = duration > 0 ? _secretParameters.SubstituteDelay / duration : 0;

            // ToList builds the list once, so each icon keeps the same secret entity and the same
            // new, not yet registered substitute across all three steps.
            var data = icons.Select(icon => new
            {
                SecretIconEntity = ReelEngine.GetStopedEntity(icon.Reel, icon.Line),
                SubstituteEntity = new Entity(ReelEngine.EntitiesEngine),
                SecretIconIndex = _secretParameters.SecretIconId,
                SubstituteIndex = _secretParameters.SecretToIcon(icon.DrawableIndex)
            }).ToList();

            return new SequenceAction(new List<AbstractIntervalAction>
            {
                new FuncAction(() =>
                {
                    // The sound plays here and again when the substitutes appear, and is stopped
                    // once in the last step; a null sound is skipped each time.
                    if (sound != null)
                    {
                        sound.Play();
                    }

                    foreach (var value in data)
                    {
                        ReelEngine.StartAnimation(value.SecretIconEntity, string.Empty);
                    }
                }),
                new EmptyAction().WithDuration(delay * duration),
                new FuncAction(() =>
                {
                    if (sound != null)
                    {
                        sound.Play();
                    }

                    foreach (var value in data)
                    {
                        // The substitute copies the secret entity's current position and carries
                        // the marker component that the last step filters on.
                        value.SubstituteEntity.AddComponent<Vector2D>(ComponentNames.Position, value.SecretIconEntity.Get<Vector2D>(positionIndex));
                        value.SubstituteEntity.AddComponent<int>(ComponentNames.DrawableIndex, value.SubstituteIndex);
                        value.SubstituteEntity.AddComponent<bool>(ComponentNames.Visible, true);
                        value.SubstituteEntity.AddComponent<bool>(SubstituteSystem.SubstituteMarker, true);
                        value.SubstituteEntity.Register();
                    }
                }),
                new EmptyAction().WithDuration((1 - delay) * duration),
                new FuncAction(() =>
                {
                    foreach (var value in data)
                    {
                        ReelEngine.StopAnimation(value.SecretIconEntity, string.Empty);
                        // Setting the secret entity's drawable index keeps the revealed icon
                        // showing after the substitutes are unregistered.
                        value.SecretIconEntity.Set(drawableIndex, value.SubstituteIndex);
                    }

                    if (sound != null)
                    {
                        sound.Stop();
                    }

                    // Selection is by the marker filter, so every entity the engine returns for it
                    // is unregistered, not only the substitutes made by this call.
                    var substituteIndex = ReelEngine.EntitiesEngine.GetComponentIndex(SubstituteSystem.SubstituteMarker);
                    var filter = ReelEngine.EntitiesEngine.GetFilterByIndex(substituteIndex);
                    var entites = ReelEngine.EntitiesEngine.GetEntities(filter);
                    foreach (var entity in entites.Array)
                    {
                        entity.Unregister();
                    }
                })
            });
        }
    }
}
