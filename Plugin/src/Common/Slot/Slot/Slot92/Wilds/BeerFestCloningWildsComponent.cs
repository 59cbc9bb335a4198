/*
 * Plays the Cloning free-spins wild feature. First the found wilds transform, with the "ingrid"
 * sound. Then every other stopped icon with an index above 15, except the random wild, is switched
 * to icon 2 and animated for that icon's own duration. Cancellation is checked between the stages,
 * so a cancel stops the sequence at the next stage boundary.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using Evtero;
using Plugin.Common.Slot.Slot.Slot92;
using ReelsEngine.BaseGame.ReelNetAPI;
using BrivaRix.Common.Utils;
using Evtero.Entities;
using Evtero.Scene;
using Plugin.Common.Slot.Components;
using Plugin.Common.Slot.LongIcons;
using Slots.Common.Utils;

namespace Plugin.Common.Slot.Slot.Slot92.Wilds
{
    internal class BeerFestCloningWildsComponent : BeerFestBaseWildsComponent
    {
        /// <summary>
        /// Milliseconds of icon 2's default action, read in Initialize after base.Initialize has
        /// filled _gameEnvironment.
        /// </summary>
        private int _wildsTransformationDuration;
        /// <summary>
        /// This value is used both as the icon-model index for the duration and as the raw draw
        /// index set on entities, not through GetLongIconIndex.
        /// </summary>
        private const int TRANSFORMATION_TO_WILD_INDEX = 2;

        protected override int WildIndex => BeerFestConstants.CLONING_WILD_ICONS.Item2;
        protected override int OrdinaryIconIndex => BeerFestConstants.CLONING_WILD_ICONS.Item1;
        protected override BeerFestFreeSpinsType FreeSpinsType => BeerFestFreeSpinsType.Cloning;

        public override void Initialize()
        {
            base.Initialize();
            _wildsTransformationDuration = (int)_gameEnvironment.IconModel.Icon(TRANSFORMATION_TO_WILD_INDEX).Actions[string.Empty].Duration;
            
            // Takes the first component of the "ingrid" sound scene object as the sound that
            // starts the feature.
            _additionalSound = _sounds.BFSearch<SceneObject>("ingrid").Components.All[0] as BaseSoundSceneObject;
        }

        protected override async Task FeatureAnimation(List<Entity> entities, SpinResponse response)
        {
            var cancellationToken = _cancellationTokenSource.Token;
            if (cancellationToken.IsCancellationRequested)
                return;
            
            _additionalSound.Play();
            
            // The wild transformation finishes completely, including its _duration wait, before
            // any icon is cloned.
            await TransformationIcon(entities);

            cancellationToken = _cancellationTokenSource.Token;
            if (cancellationToken.IsCancellationRequested)
                return;
            
            // The targets are computed from the response's view reels rather than from the
            // entities passed in, so they can differ from the wilds found by Run.
            var entitiesToWild = FindEntitiesToWilds(response);

            foreach (var entity in entitiesToWild)
            {
                entity.Set(_drawIdx, TRANSFORMATION_TO_WILD_INDEX);
                _reelEngine.StartAnimation(entity, string.Empty);
            }
            
            cancellationToken = _cancellationTokenSource.Token;
            if (cancellationToken.IsCancellationRequested)
                return;
            
            await GameTimer.Wait(_wildsTransformationDuration);

            // Only the animations stop here. The entities keep draw index 2.
            foreach (var entity in entitiesToWild)
            {
                _reelEngine.StopAnimation(entity, string.Empty);
            }
            
        }

        /// <summary>
        /// Collects one entity for each qualifying cell, with no duplicate check. For example, a
        /// column [3, 17, 17] adds the entities at rows 1 and 2 separately if both are non-null.
        /// </summary>
        private List<Entity> FindEntitiesToWilds(SpinResponse spinResponse)
        {
            var viewReels = spinResponse.ViewReels;
            var entities = new List<Entity>();
            for (var i = 0; i < viewReels.Count; i++)
            {
                for (var j = 0; j < viewReels[i].Count; j++)
                {
                    var currentIcon = viewReels[i][j];
                    if ((currentIcon > 15)
                        && (currentIcon != BeerFestConstants.RANDOM_WILD_ICONS.Item2))
                    {
                        var entity = _reelEngine.GetStopedEntity(i, j);
                        if (entity != null)
                        {
                            entities.Add(entity);
                        }
                    }
                }
            }
            return entities;
        }
    }
}
