using System.Collections.Generic;
using System.Linq;
using Evtero;
using Evtero.Scene;
using Evtero.States;
using State = Evtero.States.State;

namespace SMEditor.App.AutoGenerate
{
  /// <summary>
  /// Расширения на сцену для поиска элементов.
  /// </summary>
  public static class SceneExtensions
  {
    /// <summary>
    /// Нахождение элементов с указанным состоянием.
    /// </summary>
    /// <param name="scene">Сцена для поиска.</param>
    /// <param name="stateId">Состояние для поиска.</param>
    /// <returns>Список объектов, у которых есть такое состояние.</returns>
    public static IEnumerable<SceneObject> FindElementsByStateId(this SceneObject scene, string stateId)
    {
      // Only objects that have a state machine are checked; the result is lazy and is re-evaluated
      // on each enumeration.
      return scene.FindByType<SceneObject>().Where(x => x.StateMachine != null && x.StateMachine.FindStateById(stateId) != null);
    }

    /// <summary>
    /// Получение уникального пути к объекту.
    /// </summary>
    /// <param name="element">Элемент для определения пути.</param>
    /// <param name="rootScene">Сцена.</param>
    /// <returns>Уникальный путь к элементу.</returns>
    public static string GetUniqueId(this SceneObject element, SceneObject rootScene)
    {
      if (element.Id == null)
      {
        return null;
      }
      string result = element.Id.String;

      // Parent ids are prefixed until the path is unique from the root, so "label" under "reel1"
      // becomes "reel1.label". Parents without an id are skipped.
      for (ComplexGameComponent parent = element.Parent; !rootScene.IsIdUnique(result) && parent != null; parent = parent.Parent)
      {
        if (parent.Id != null)
        {
          result = CombineToUniqueId(parent.Id.String, result);
        }
      }

      return result;
    }

    /// <summary>
    /// Нахождение объекта по уникальному пути.
    /// </summary>
    /// <param name="scene">Сцена объекта поиска.</param>
    /// <param name="uniqueId">Уникальнй путь.</param>
    /// <param name="separator">Разделитель элементов.</param>
    /// <returns>Найденный элемент, иначе = null.</returns>
    public static SceneObject FindByUniqueId(this SceneObject scene, string uniqueId, char separator = '.')
    {
      // Each segment is searched inside the result of the previous one. "a.b" finds b within a.
      string[] ids = uniqueId.Split(separator);
      SceneObject result = scene;
      foreach (var id in ids)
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
    /// Нахождение всех объектов у которых есть такой уникальный путь.
    /// </summary>
    /// <param name="scene">Сцена для поиска.</param>
    /// <param name="uniqueId">Уникальный путь.</param>
    /// <param name="separator">Разделитель элементов.</param>
    /// <returns>Все объекты с таким путём.</returns>
    public static IEnumerable<SceneObject> FindAllByUniqueId(this SceneObject scene, string uniqueId, char separator = '.')
    {
      string[] ids = uniqueId.Split(separator);
      IEnumerable<SceneObject> current = new List<SceneObject> { scene };
      // Every segment fans out to all matches, so "a.b" returns every b found under every a.
      return ids.Aggregate(current, (collect, id) => collect.SelectMany(x => x.FindAllById<SceneObject>(id)));
    }

    /// <summary>
    /// Определение уникальности пути сцены.
    /// </summary>
    /// <param name="scene">Сцена.</param>
    /// <param name="uniqueId">Уникальный путь.</param>
    /// <param name="separator">Разделитель элементов.</param>
    /// <returns>Уникалино ли.</returns>
    public static bool IsIdUnique(this SceneObject scene, string uniqueId, char separator = '.')
    {
      string[] ids = uniqueId.Split(separator);
      SceneObject result = scene;
      foreach (var id in ids)
      {
        var collection = result.FindAllById<SceneObject>(id);
        // No match or more than one at any level means the path names no single object.
        if (collection.Count() != 1)
        {
          return false;
        }
        result = collection.Single();
      }
      return true;
    }

    /// <summary>
    /// Комбинирование двух идентификаторов в уникальный путь.
    /// </summary>
    /// <param name="firstId">Первый идентификатор.</param>
    /// <param name="secondId">Второй идентификатор.</param>
    /// <param name="separator">Разделитель идентификаторов.</param>
    /// <returns>Уникальнй путь.</returns>
    public static string CombineToUniqueId(string firstId, string secondId, char separator = '.')
    {
      // For example, "reel1" and "label" give "reel1.label".
      return string.Join(separator.ToString(), firstId, secondId);
    }
  }
}
