/*
 * Moves reel symbol entities between lines by setting their components through indices cached once
 * from the engine. HideEntity parks an entity above the reels' offset with no line. MoveEntityTo
 * assigns a line and records the starting position and velocity for braking.
 */
using Evtero;
using Evtero.Entities;
using ReelsEngine.Components;

namespace ReelsEngine
{
	internal class EntityHelper
	{
		private readonly InternalReelsConfig _config;
		
		private readonly Index _lineIndex;
		private readonly Index _positionIndex;

		public EntityHelper (Engine engine, InternalReelsConfig config)
		{
			_config = config;
			_lineIndex = engine.GetComponentIndex (ComponentNames.LineIndex);
			_positionIndex = engine.GetComponentIndex (ComponentNames.Position);
		}
		
		public void HideEntity (Entity entity)
		{
			if (entity == null) return;
			
			entity.AddComponent<Vector2D> (ComponentNames.Velocity, Vector2D.Zero);
			entity.AddComponent<int> (ComponentNames.RelocatedFlag, 1);

			var position = entity.Get<Vector2D> (_positionIndex);
			// Places the entity one symbol height above the configured offset.
			position.Y = _config.Offset.Y - _config.SymbolSize.Y;
			entity.Set<Vector2D> (_positionIndex, position);
			
			// Line -1 marks the entity as belonging to no line.
			entity.Set<int> (_lineIndex, -1);
		}
		
		public void MoveEntityTo (Entity entity, int toLine, Vector2D velocity)
		{
			if (entity == null) return;

			var position = entity.Get<Vector2D> (_positionIndex);

			entity.AddComponent<Vector2D> (ComponentNames.MaxVelocity, velocity);
			entity.AddComponent<Vector2D> (ComponentNames.Velocity, Vector2D.Zero);
			
			entity.Set<int> (_lineIndex, toLine);

			entity.AddComponent<BrakingCalculationInfo> (ComponentNames.BrakingCalculationInfo,
			                                             new BrakingCalculationInfo
			                                             {
															Position = position,
															Velocity = velocity
														 });
		}
	}
}
