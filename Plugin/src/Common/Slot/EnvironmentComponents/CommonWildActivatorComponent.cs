/*
 * Builds the wild-overlay activator for the reels. The constructors fix how many wild objects each
 * reel gets and which reels get them. CreateWildActivator then loads the wild scene once, builds
 * that many copies for each listed reel, places them at the reel's column offset from the icon
 * render object and parents them to the animation icon holder. It hands the per-reel arrays to an
 * activator chosen by the overridable second CreateWildActivator.
 */
using System.Collections.Generic;
using System.Linq;
using Evtero.Content;
using Evtero.Scene;
using Evtero.SceneV2;
using Evtero.SceneV2.Resource;
using ReelsEngine;
using ReelsEngine.BaseGame;

namespace Plugin.Common.Slot.EnvironmentComponents
{
    public class CommonWildActivatorComponent : SimpleWildActivatorComponent
    {
        protected readonly IEnumerable<IconDescr> _wildIndexes;
        protected int _maxWildsPerReel;
        protected List<int> _wildReels;


        public CommonWildActivatorComponent(int slotColumns, IResourceNameConvention resourceConvention, int maxWildsPerReel = 2, List<int> wildReelsIndexes = null) : base(slotColumns, resourceConvention)
        {
            SetWildsOnReels(maxWildsPerReel, wildReelsIndexes);
        }

        public CommonWildActivatorComponent(int slotColumns, IEnumerable<IconDescr> wildIndexes, int maxWildsPerReel = 2, List<int> wildReelsIndexes = null) : base(slotColumns)
        {
            _wildIndexes = wildIndexes ?? new List<IconDescr>();
            SetWildsOnReels(maxWildsPerReel, wildReelsIndexes);
        }

        /// <param name="maxWildsPerReel">количество одновременно показываемых wild-иконок на одном барабане</param>
        /// <param name="wildReelsIndexes">индексы барабанов на которых могут падать wild-иконки когда они бросаются</param>
        public void SetWildsOnReels(int maxWildsPerReel, List<int> wildReelsIndexes)
        {
            // Null means every column, so with 5 columns the list becomes 0, 1, 2, 3, 4. The
            // indexes are used directly as slots of the wilds array, so one at or above
            // _slotColumns throws there.
            _wildReels = wildReelsIndexes ?? Enumerable.Range(0, _slotColumns).ToList();
            _maxWildsPerReel = maxWildsPerReel;
        }

        protected override IReelAnimationActivator CreateWildActivator(SceneObject scene, IContentManager contentManager, GameEnvironment gameEnvironment, SceneBuilder sceneBuilder)
        {
            var wildResource = contentManager.Load<SceneResource>("slot/wild.object");
            // Columns not listed in _wildReels keep a null entry in this jagged array.
            var wilds = new SceneObject[_slotColumns][];
            var animIconHolder = scene.BFSearch<SceneObject>(_resourceConvention.AnimIconHolderName);
            foreach (var wildIndex in _wildReels)
            {
                var results = new List<SceneObject>();
                for (var i = 0; i < _maxWildsPerReel; i++)
                {
                    var resourceSceneObject = sceneBuilder.BuildSceneObject<SceneObject>(_resourceConvention.RootSceneObjectName, wildResource);
                    // The offset is one symbol width per column from the icon render object: a
                    // symbol width of 200 on reel 3 adds 600 on X. That position is then stored
                    // negated in Origin, and Position is reset to zero.
                    resourceSceneObject.Model.Position = ((SceneObject)gameEnvironment.IconRenderObject).Model.Position + new Evtero.Vector2D(gameEnvironment.ReelConfig.SymbolSize.X * wildIndex, 0);
                    resourceSceneObject.Model.Origin = new Evtero.Vector2D(-resourceSceneObject.Model.Position.X, -resourceSceneObject.Model.Position.Y);
                    resourceSceneObject.Model.Position = Evtero.Vector2D.Zero;
                    results.Add(resourceSceneObject);
                    animIconHolder.AddChild(resourceSceneObject);
                }
                wilds[wildIndex] = results.ToArray();
            }

            return CreateWildActivator(gameEnvironment, wilds, animIconHolder);
        }

        protected virtual IReelAnimationActivator CreateWildActivator(
            GameEnvironment gameEnvironment, 
            SceneObject[][] wilds, 
            SceneObject animIconHolder, 
            IReelAnimationNameConvention nameConvention = null)
        {
            return new AdvancedWildActivator(wilds, gameEnvironment.ReelConfig.SymbolSize, animIconHolder, _wildIndexes, nameConvention);
        }
    }
}
