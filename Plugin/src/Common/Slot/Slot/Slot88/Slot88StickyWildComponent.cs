/*
 * Adds sticky wild entities to the reels in two game transitions. Initialize appends a lazily
 * built step to the FreeSpinToMakeRequest animation and replaces the IdleToFreeSpinsRecovery
 * animation with a lazy CreateStickyWildAction. The appended step reads restoredIconsIndexes and
 * skips cells that already hold a marked sticky wild. At its start it creates marker entities that
 * play icon 0's anim and then switch to StickyWildId × 100.
 */
using System;
using System.Collections.Generic;
using Plugin.Common.Slot.Components;
using Slots.Common.Plugin.Model;
using ReelsEngine.BaseGame;
using Evtero;
using ReelsEngine;
using Evtero.Actions;
using System.Xml.Linq;
using Evtero.Entities;
using ReelsEngine.Components;
using Evtero.Scene;
using Plugin.Common.Slot.ReelEngineExtentions;

namespace Plugin.Common.Slot.Slot.Slot88
{
    class Slot88StickyWildComponent : StickyWildComponent
    {
        public Slot88StickyWildComponent(int stickyWildId) : base(stickyWildId)
        {}

        public override void Initialize()
        {
            // The existing animation is kept and runs first. Passing the factory instead of its
            // result means the restored icons are read when the lazy action builds, not at
            // Initialize.
            _reelsGame.GameLogic.FreeSpinToMakeRequest.Animation = new SequenceAction(
                _reelsGame.GameLogic.FreeSpinToMakeRequest.Animation,
                new LazyAction(CreateCustomStickyWildAction)
            );

            _reelsGame.GameLogic.IdleToFreeSpinsRecovery.Animation = new LazyAction(CreateStickyWildAction);
        }

        private AbstractIntervalAction CreateCustomStickyWildAction()
        {
        var emptyAction = new EmptyAction();
        var spinResult = _responseWrapper.SpinResult ?? _responseWrapper.GameResponse.lastSpinResult;
        var viewReels = spinResult.viewReels;
        var restoredIconsIndexes = spinResult.restoredIconsIndexes;
        if (restoredIconsIndexes == null)
        {
            // With no restored icons, the plain EmptyAction is returned and no entity is created.
            return emptyAction;
        }

            foreach (var iconIndex in restoredIconsIndexes)
        {
                int reelIndex = iconIndex % _slotParams.SlotColumns;
                int lineIndex = iconIndex / _slotParams.SlotColumns;
                var drawableId = StickyWildId;
                if(CheckStickyIcon(reelIndex, lineIndex, drawableId))
                {
                    // Each qualifying cell adds its own handler, so all of them run together when
                    // the action begins. Duration is overwritten with the same value each time.
                    emptyAction.Beginning += () => CreateStickyWildEntity(_reelsGame.ReelEngine, reelIndex, lineIndex, 0, StickyWildId, _reelsGame.ReelEngine.IconModel);
                    emptyAction.Duration = _reelsGame.ReelEngine.IconModel.Icon(StickyWildId, true).CollectParallelAction(string.Empty).Duration;
                }              
            }

            return emptyAction;
        }

        bool CheckStickyIcon(int reelIndex, int lineIndex, int drawableId)
        {
            var result = true;
            var markerIndex = _reelsGame.ReelEngine.EntitiesEngine.GetComponentIndex(StickyWildSystem.StickyWildMarker);
            var filter = _reelsGame.ReelEngine.EntitiesEngine.GetFilterByIndex(markerIndex, _reelsGame.ReelEngine.EntitiesEngine.GetComponentIndex(StickyWildSystem.StickyWildMarker));
            var lineIndexId = _reelsGame.ReelEngine.EntitiesEngine.GetComponentIndex(ComponentNames.LineIndex);
            var reelIndexId = _reelsGame.ReelEngine.EntitiesEngine.GetComponentIndex(ComponentNames.ReelIndex);
            var drawableIndexId = _reelsGame.ReelEngine.EntitiesEngine.GetComponentIndex(ComponentNames.DrawableIndex);
            var entities = _reelsGame.ReelEngine.EntitiesEngine.GetEntities(filter);
            // Scans the marked entities and stops at the first one on this cell whose drawable is
            // drawableId or drawableId × 100, the id set after the anim in CreateStickyWildEntity.
            for (int i = 0; i < entities.Array.Length && result; i++)
            {
                var reelIndeValue = entities.Array[i].Get<int>(reelIndexId);
                var lineIndexValue = entities.Array[i].Get<int>(lineIndexId);
                var drawableIndexValue = entities.Array[i].Get<int>(drawableIndexId);
                if(reelIndex == reelIndeValue && lineIndexValue == lineIndex)
                {
                    if (drawableIndexValue == drawableId || drawableIndexValue == (drawableId * 100))
                    {
                        result = false;
                    }
                }
            }

            return result;
        }

        private void CreateStickyWildEntity(
            ReelsEngine.ReelEngine engine, 
            int reelIndex, 
            int lineIndex, 
            int oldDrawbleId, 
            int newDrawableId,
            IIconModel iconModel)
        {
            SceneObject icon = iconModel.Icon(oldDrawbleId, true);
            // The entity starts with drawable oldDrawbleId, which is 0 when called from
            // CreateCustomStickyWildAction. It is registered before its animation starts.
            var wild = GetEntity(engine, reelIndex, lineIndex, oldDrawbleId, StickyWildSystem.StickyWildMarker);
            wild.Register();

            AbstractIntervalAction action;
            // If the old icon has no anim action, the swap never happens and the entity keeps its
            // old drawable.
            if (icon.Actions.TryGetValue("anim", out action))
            {
                action.Done += () =>
                {
                    // The four components are removed and added again with drawable newDrawableId
                    // × 100 (500 for id 5), and the entity's default animation then restarts.
                    wild.RemoveComponent(ComponentNames.DrawableIndex);
                    wild.RemoveComponent(ComponentNames.ReelIndex);
                    wild.RemoveComponent(ComponentNames.LineIndex);
                    wild.RemoveComponent(ComponentNames.Visible);

                    wild.AddComponent(ComponentNames.DrawableIndex, newDrawableId * 100);
                    wild.AddComponent(ComponentNames.ReelIndex, reelIndex);
                    wild.AddComponent(ComponentNames.LineIndex, lineIndex);
                    wild.AddComponent(ComponentNames.Visible, true);

                    engine.StartAnimation(wild, FastString.Empty);
                };
            }
                  

            engine.StartAnimation(wild, "anim");     
        }

        Entity GetEntity(
            ReelsEngine.ReelEngine engine, 
            int reelIndex, 
            int lineIndex, 
            int drawbleId, 
            FastString marker)
        {
            var entity = new Entity(engine.EntitiesEngine);
            entity.AddComponent(ComponentNames.Position, new Vector2D(engine.ReelConfig.SymbolSize.X * reelIndex, engine.ReelConfig.SymbolSize.Y * lineIndex));
            entity.AddComponent(ComponentNames.DrawableIndex, drawbleId);
            entity.AddComponent(ComponentNames.ReelIndex, reelIndex);
            entity.AddComponent(ComponentNames.LineIndex, lineIndex);
            entity.AddComponent(ComponentNames.Visible, true);
            entity.AddComponent(marker, true);

            // Returned unregistered; the caller registers it.
            return entity;
        }

        protected override EmptyAction InitStickyWildAction(List<int> restoredIconsIndexes, List<List<int>> viewReels, EmptyAction action)
        {
            foreach (var iconIndex in restoredIconsIndexes)
            {
                // Uses the same row-major mapping as CreateCustomStickyWildAction, but without its
                // existing-marker check.
                int reelIndex = iconIndex % _slotParams.SlotColumns;
                int lineIndex = iconIndex / _slotParams.SlotColumns;

                int iconIndexOnReel = viewReels[lineIndex][reelIndex];

                // Every cell's entity is created at the action's start. The duration is that of
                // the StickyWildId icon's collected action.
                action.Beginning += () => ReelEngineExtension.CreateStickyWildEntity(_reelsGame.ReelEngine, reelIndex, lineIndex, StickyWildId, _reelsGame.ReelEngine.IconModel);
                action.Duration = _reelsGame.ReelEngine.IconModel.Icon(StickyWildId, true).CollectParallelAction(string.Empty).Duration;
            }

            return action;
        }
    }
}
