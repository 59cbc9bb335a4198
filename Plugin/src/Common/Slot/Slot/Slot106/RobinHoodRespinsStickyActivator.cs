using System.Collections.Generic;
using Evtero;
using Evtero.Entities;
using Evtero.Scene;
using Plugin.Common.Slot.ReelEngineExtentions;
using ReelsEngine;
using ReelsEngine.BaseGame;
using ReelsEngine.Components;

namespace Plugin.Common.Slot.Slot.Slot106
{
    /// <summary>
    /// Controls the sticky black icons feature
    /// </summary>
    internal class RobinHoodRespinsStickyActivator
    {
        /// <summary>
        /// Link to reels game
        /// </summary>
        private readonly BaseReelsGame _reelsGame;

        /// <summary>
        /// Construcotr
        /// </summary>
        /// <param name="reelsGame"> Reels game </param>
        public RobinHoodRespinsStickyActivator(BaseReelsGame reelsGame)
        {
            _reelsGame = reelsGame;
        }

        /// <summary>
        /// Put black icons over reels
        /// </summary>
        /// <param name="icons"> Coordinates of reel icons over which black icons should be placed </param>
        public void StickOnIcons(List<IconIndex> icons)
        {
            // Each sticky icon copies the position of the icon currently stopped on that cell, so
            // it lines up with the reel.
            var engine = _reelsGame.ReelEngine;
            var positionIndex = engine.EntitiesEngine.GetComponentIndex(ComponentNames.Position);
            
            // Cells with no stopped entity are skipped, and cells that already hold a sticky icon
            // are left alone, so a repeated index adds nothing.
            foreach (var icon in icons)
            {
                // avoid sticking in same place twice
                if (engine.GetStickyIconEntity(icon.Reel, icon.Line) == null)
                {
                    var entity = engine.GetStopedEntity(icon.Reel, icon.Line);
                    if (entity != null)
                    {
                        var position = entity.Get<Vector2D>(positionIndex);
                        CreateStickyEntity(engine, position, icon.Reel, icon.Line, icon.DrawableIndex);
                    }
                }
            }
        }

        /// <summary>
        /// Start black cons animation
        /// </summary>
        /// <param name="character"> Icon whose sound is played </param>
        public void StartStickyAnimation(int character)
        {
            // The icon sound is played only when at least one sticky entity exists and the icon
            // model returns a sound.
            var entities = _reelsGame.ReelEngine.EntitiesEngine.GetStickyEntities().Array;
            var icon = _reelsGame.ReelEngine.IconModel.GetIconSound(character);
            
            for (int i = 0; i < entities.Length; i++)
            {
                _reelsGame.ReelEngine.StartAnimation(entities[i], (FastString)string.Empty);
            }

            if (entities.Length > 0 && icon != null)
            {
                icon.Play();
            }
        }

        /// <summary>
        /// Stopy black cons animation
        /// </summary>
        /// <param name="character"> Icon whose sound is stopped </param>
        public void StopStickyAnimation(int character)
        {
            // Mirrors StartStickyAnimation: the sound is stopped only when sticky entities exist
            // and a sound was found.
            var entities = _reelsGame.ReelEngine.EntitiesEngine.GetStickyEntities().Array;
            var icon = _reelsGame.ReelEngine.IconModel.GetIconSound(character);
            
            for (int i = 0; i < entities.Length; i++)
            {
                _reelsGame.ReelEngine.StopAnimation(entities[i], (FastString)string.Empty);
            }

            if (entities.Length > 0 && icon != null)
            {
                icon.Stop();
            }
        }

        /// <summary>
        /// Destroy all sticky black icons
        /// </summary>
        public void ClearIcons()
        {
            _reelsGame.ReelEngine.EntitiesEngine.RemoveAllStickyIconEntities();
        }

        /// <summary>
        /// Creates black icon entity
        /// </summary>
        /// <param name="engine"> Reel engine </param>
        /// <param name="position"> Position </param>
        /// <param name="reel"> Reel position </param>
        /// <param name="line"> Line position </param>
        /// <param name="id"> Icon eldrawble id </param>
        /// <returns> New entity </returns>
        private static Entity CreateStickyEntity(ReelEngine engine, Vector2D position, int reel, int line, int id)
        {
            var entity = new Entity(engine.EntitiesEngine);

            entity.AddComponent(ComponentNames.Position, position);
            entity.AddComponent(ComponentNames.DrawableIndex, id);
            entity.AddComponent(ComponentNames.ReelIndex, reel);
            entity.AddComponent(ComponentNames.LineIndex, line);
            entity.AddComponent(ComponentNames.Visible, true);

            // This marker is what makes the entity count as a sticky icon for the engine's sticky
            // lookups.
            entity.AddComponent(StickyWildSystem.StickyWildMarker, true);

            // The entity only joins the engine after Register, once all its components are set.
            entity.Register();

            return entity;
        }
    }
}
