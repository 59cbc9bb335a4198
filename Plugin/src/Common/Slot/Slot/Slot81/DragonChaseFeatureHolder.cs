/*
 * Places feature scene objects on the game scene so they line up with a placeholder object.
 * Initialise must be called with the placeholder before AddChild, ApplyPosition, Position or Scale
 * is used, because all of them read it. Each added child gets the placeholder's world position and
 * its scale accumulated up the tree.
 */
using Evtero;
using Evtero.Scene;

namespace Plugin.Common.Slot.Slot.Slot81
{
	internal class DragonChaseFeatureHolder
	{
		#region Fields

		private readonly SceneObject _gameScene;
		private SceneObject _placeholder;
		
		#endregion

		#region Members

		public DragonChaseFeatureHolder(SceneObject gameScene)
		{
			_gameScene = gameScene;
		}

		public void Initialise(SceneObject placeholder)
		{
			_placeholder = placeholder;
		}

		public void AddChild(SceneObject child, int? drawOrder = null)
		{
			// The draw order is only overwritten when one is passed; otherwise the child keeps its
			// own.
			if (drawOrder.HasValue)
			{
				child.DrawOrder = drawOrder.Value;
			}
			ApplyPosition(child);
			_gameScene.AddChild(child);
		}

		public void RemoveChild(GameComponent child, ComponentRemoveMode mode)
		{
			_gameScene.RemoveChild(child, mode);
		}

		public void ApplyPosition(SceneObject child)
		{
			child.Model.Position = Position;
			child.Model.Scale = Scale;
		}
		
		public Vector2D Position
		{
			get { return _placeholder.Model.WorldPosition; }
		}

		public Vector2D Scale
		{
			get
			{
				// Multiplies the placeholder's own scale by each ancestor's scale. The walk stops
				// when a parent is null or is not a SceneObject. For example, 0.5 under a 2.0
				// parent gives 1.0.
				var scale = _placeholder.Model.Scale;
				var parent = _placeholder.SceneParent;
				while (parent != null)
				{
					scale = scale * parent.Model.Scale;
					parent = parent.Parent as SceneObject;
				}
				return scale;
			}
		}

		#endregion
	}
}
