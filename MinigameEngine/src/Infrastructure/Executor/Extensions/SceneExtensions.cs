using System.Collections.Generic;
using System.Linq;
using Evtero.Scene;

namespace MinigameEngine.Infrastructure.Executor.Extensions
{
	/// <summary>
	/// Finds scene objects by dotted paths of ids ("reel1.label") and by the states they own.
	/// </summary>
	public static class SceneExtensions
	{
		/// <summary>
		/// Scene objects whose state machine holds a state of that id.
		/// </summary>
		public static IEnumerable<SceneObject> FindElementsByStateId(this SceneObject scene, string stateId)
		{
			return scene.FindByType<SceneObject>().Where(x => x.StateMachine != null && x.StateMachine.FindStateById(stateId) != null);
		}

		/// <summary>
		/// Each segment is searched inside the result of the previous one; null when one is missing.
		/// </summary>
		public static SceneObject FindByUniqueId(this SceneObject scene, string uniqueId, char separator = '.')
		{
			if (string.IsNullOrEmpty(uniqueId))
			{
				return null;
			}

			SceneObject result = scene;
			foreach (var id in uniqueId.Split(separator))
			{
				result = result.FindById<SceneObject>(id);
				if (result == null)
				{
					return null;
				}
			}
			return result;
		}

		/// <summary>
		/// Every object on that path: each segment fans out to all matches.
		/// </summary>
		public static IEnumerable<SceneObject> FindAllByUniqueId(this SceneObject scene, string uniqueId, char separator = '.')
		{
			if (string.IsNullOrEmpty(uniqueId))
			{
				return Enumerable.Empty<SceneObject>();
			}

			IEnumerable<SceneObject> current = new List<SceneObject> { scene };
			return uniqueId.Split(separator).Aggregate(current, (collect, id) => collect.SelectMany(x => x.FindAllById<SceneObject>(id)).ToList());
		}

		/// <summary>
		/// The shortest dotted path from the root that names only this object.
		/// </summary>
		public static string GetUniqueId(this SceneObject element, SceneObject rootScene)
		{
			if (element.Id == null)
			{
				return null;
			}

			string result = element.Id.String;
			for (var parent = element.Parent; rootScene.FindAllByUniqueId(result).Count() > 1 && parent != null; parent = parent.Parent)
			{
				if (parent.Id != null)
				{
					result = string.Join(".", parent.Id.String, result);
				}
			}
			return result;
		}
	}
}
