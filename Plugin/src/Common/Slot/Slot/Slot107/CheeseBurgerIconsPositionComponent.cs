/*
 * At Initialize, places the icons of the 3x3 animation engine over the icons of the three one-row
 * engines. For engine i and column j, the stopped icon in row 0 of engine i is paired with the
 * anim engine's cell at column j, row i. The icon's position is shifted into the anim holder's
 * space and written to that cell. Engines 0 and 2 are offset by their own icons holder; engine 1
 * instead uses the first texture object's position less the X and Y of the rtSource coordinate
 * system.
 */
using System.Linq;
using Evtero;
using Evtero.Entities;
using Evtero.Scene;
using Plugin.Common.Slot.Components;
using Plugin.Common.Slot.MultiEngine;
using ReelsEngine;
using ReelsEngine.Components;

namespace Plugin.Common.Slot.Slot.Slot107
{
    internal class CheeseBurgerIconsPositionComponent : SlotComponent
    {
        private const int RENDER_TARGET_ICONS_ENGINE = 1;

        public override void Initialize()
        {
            Index position = MachineEnvironment.ReelEngine.EntitiesEngine.GetComponentIndex(ComponentNames.Position);

            var multiEnviroment = (MultiEngineMachineEnvironment)MachineEnvironment;
            ReelEngine renderTargetEngine = multiEnviroment.MultiReelEngines.ReelEngines[CheeseBurgerConstants.AnimEngineIndex];
            var renderTargetHolder = MachineEnvironment.SlotScene.BFSearch<SceneObject>(string.Format("icons_holder_{0}", CheeseBurgerConstants.AnimEngineIndex));
            var animationHolderPosition = renderTargetHolder.Model.Position;

            var renderTargetCoordinateSystem = MachineEnvironment.SlotScene.BFSearch<RenderTargetSceneObject>("rtSource").CoordinateSystem;
            var slotRenderTargetSceneObject = MachineEnvironment.SlotScene.FindByType<TextureSceneObject>().First();
            var slotRenderTargetPosition = slotRenderTargetSceneObject.Model.Position;

            var centerOfScreenPosition = new Vector2D(renderTargetCoordinateSystem.X, renderTargetCoordinateSystem.Y);

            // Covers engines 0 to 2, those below AnimEngineIndex, so each one maps to one row of
            // the anim engine.
            for (int i = 0; i < CheeseBurgerConstants.AnimEngineIndex; i++)
            {
                ReelEngine currentEngine = multiEnviroment.MultiReelEngines.ReelEngines[i];
                var parentRenderTargetHolder = MachineEnvironment.SlotScene.BFSearch<SceneObject>(string.Format("icons_holder_{0}", i));

                for (int j = 0; j < multiEnviroment.MultiSlotParams.Params[i].SlotColumns; j++)
                {
                    Entity stoppedEntity = currentEngine.GetStopedEntity(j, 0);
                    // Row i of the anim engine mirrors engine i, matching the row placement in
                    // CheeseBurgerSlotParams.DefineMapReels.
                    Entity renderTargetEntity = renderTargetEngine.GetStopedEntity(j, i);
                    // If either side has no stopped entity, that anim cell keeps its position.
                    if (stoppedEntity != null && renderTargetEntity != null)
                    {
                        var stoppedIconPosition = stoppedEntity.Get<Vector2D>(position);
                        Vector2D targetIconPosition;
                        if (i == RENDER_TARGET_ICONS_ENGINE)
                        {
                            // Example: texture at (500,300), coordinate system at (400,200), anim
                            // holder at (50,20) and icon at (10,0) give (500-400-50+10,
                            // 300-200-20+0) = (60,80).
                            targetIconPosition = slotRenderTargetPosition - centerOfScreenPosition - animationHolderPosition + stoppedIconPosition;
                        }
                        else
                        {
                            // Example: holder at (100,40), anim holder at (50,20) and icon at
                            // (10,0) give (60,20).
                            targetIconPosition = parentRenderTargetHolder.Model.Position - animationHolderPosition + stoppedIconPosition;
                        }

                        renderTargetEntity.Set(position, targetIconPosition);
                    }
                }
            }
        }
    }
}
