using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Evtero;
using Evtero.Actions;
using Evtero.Scene;
using Evtero.States;

namespace SMEditor.App.AutoGenerate
{
  /// <summary>
  /// Результат выполнения одной ячейки.
  /// </summary>
  public class ExecuteContainer
  {
    /// <summary>
    /// Конструктор. 
    /// </summary>
    /// <param name="type">Тип ячейки выполняющей действия.</param>
    public ExecuteContainer(ExecuteType type)
    {
      Type = type;
    }

    /// <summary>
    /// Тип выполнения ячейки.
    /// </summary>
    public ExecuteType Type { get; set; }

    /// <summary>
    /// Продолжительность действия (актуально только для пустых действий).
    /// </summary>
    public int ActionDuration { get; set; }


    /// <summary>
    /// Имя выполняющегося действия.
    /// </summary>
    public string ActionName { get; set; }

    /// <summary>
    /// Id выполняющего действие элемента.
    /// </summary>
    public string ElementId { get; set; }

    /// <summary>
    /// Id эвента состояния для выполнения.
    /// </summary>
    public string EventId { get; set; }


    /// <summary>
    /// Значение цикличности состояния.
    /// </summary>
    public bool Loop { get; set; }


    /// <summary>
    /// Находимся ли мы в инициализирующих действий.
    /// </summary>
    public bool IsInitial { get; set; }

    /// <summary>
    /// Id выполняющего действие элемента инициализации.
    /// </summary>
    public string InitialElementId { get; set; }

    /// <summary>
    /// Id выполняющего действие состояния инициализации.
    /// </summary>
    public string InitialStateName { get; set; }

    /// <summary>
    /// Название свойства для изменения.
    /// </summary>
    public string PropertyName { get; set; }

    /// <summary>
    /// Название свойства для инициализации.
    /// </summary>
    public string InitialPropertyName { get; set; }

    /// <summary>
    /// Значение свойства.
    /// </summary>
    public string PropertyValue { get; set; }


    /// <summary>
    /// Получение состояний и действий выполняемых ячейкой.
    /// </summary>
    /// <param name="scene">Сцена для работы с состояниями.</param>
    /// <param name="parameters">Параметры выполнения данного действия.</param>
    /// <param name="dActions">Динамические действия.</param>
    /// <returns>Состояния и действя для выполнения.</returns>
    public IEnumerable<IOnceExecute> GetExecuter(SceneObject scene, object[] parameters, Dictionary<string, AbstractAction> dActions)
    {
      // Выполнение динамических действий
      if (Type == ExecuteType.DynamicAction)
      {
        // Because this is an iterator, the missing-action exception is thrown when the sequence is
        // enumerated, not when GetExecuter is called.
        if (dActions != null && dActions.ContainsKey(ActionName))
        {
          yield return CreateActionExecuter(dActions[ActionName], scene);
          
          yield break;
        }
        else
        {
          throw new KeyNotFoundException(@"There are no avaiable actions.");
        }
      }
      // Выполнение пустых действий
      if (Type == ExecuteType.EmptyAction)
      {
        // An empty action only waits for ActionDuration; it is the way to insert a pause.
        yield return CreateActionExecuter(new EmptyAction { Duration = ActionDuration }, scene);
        yield break;
      }
      // Выполнение действий с текстовым полем
      if (Type == ExecuteType.PropertyAction)
      {
        // The id and property name are format strings. The value is taken as a whole parameter, so
        // it keeps its type for the later conversion.
        yield return TextPropertyExecuter(scene, ApplyParams(ElementId, parameters), 
          ApplyParams(PropertyName, parameters), GetParam(PropertyValue, parameters));
        yield break;
      }

      // Выполнение состояний
      if (Type != ExecuteType.State)
      {
        throw new NotSupportedException();
      }

      // Выполнение состояний, инициализированных набором параметров
      IEnumerable<object[]> paramsSet = new List<object[]> { parameters };

      // This is the index of the first placeholder in ElementId, for example 0 for "reel{0}".
      // ElementId must not be null, and when a placeholder exists, parameters must be non-null.
      int counter = GetFirstFormatIndex(ElementId);
      if (counter >= 0)
      {
        string strFormat = parameters[counter] as string;
        // A string holding a comma is split on commas and spaces, so "1, 2,3" gives three ids and
        // three executers. A string without a comma is not expanded. Any other IEnumerable yields
        // one executer per item. Strings are handled separately so they are never split into
        // characters.
        var enumerable = strFormat == null
          ? parameters[counter] as IEnumerable
          : strFormat.Contains(',')
            ? strFormat.Split(new[] { ',', ' ' }, StringSplitOptions.RemoveEmptyEntries)
            : null;

        if (enumerable != null)
        {
          var collection = new List<object[]>();
          foreach (var str in enumerable)
          {
            // Each set is a clone that differs from the original parameters only at the
            // placeholder index.
            var value = (object[])parameters.Clone();
            value[counter] = str;
            collection.Add(value);
          }
          paramsSet = collection;
        }
      }

      foreach (var pSet in paramsSet)
      {
        // EventId is formatted with the original parameters, so every expanded element gets the
        // same state id.
        yield return CreateStateExecuter(scene, ApplyParams(ElementId, pSet), ApplyParams(EventId, parameters), Loop);
      }
    }

    /// <summary>
    /// Создание исполнителя действий для изменения свойств объектов.
    /// </summary>
    /// <param name="scene">Сцена.</param>
    /// <param name="elementId">Id элементов.</param>
    /// <param name="propertyName">Имя свойства.</param>
    /// <param name="value">Новое значение.</param>
    /// <exception cref="ArgumentException">Нет элемента или действия с указанными идентификаторами.</exception>
    /// <returns>Исполнитель действия.</returns>
    private PropertyChangeOnceExecute TextPropertyExecuter(SceneObject scene, string elementId, string propertyName, object value)
    {
      var actual =
        scene.FindAllByUniqueId(elementId)
          .OfType<TextSceneObject>()
          .ToList();

      if (!actual.Any())
      {
        throw new ArgumentException(string.Format("There are no elements with id: {0}.", elementId));
      }
      // Found objects without the property are dropped. The PropertyInfo is taken from the first
      // target and reused for all of them.
      var targets = actual.Where(x => x.GetType().GetProperty(propertyName) != null).ToList();

      if (!targets.Any())
      {
        throw new ArgumentException(string.Format("There are no property \"{0}\" in object with id {1}", propertyName, elementId));
      }

      var property = targets.First().GetType().GetProperty(propertyName);
      // Convert.ChangeType needs an IConvertible value; for example "5" becomes 5 for an int
      // property.
      object convertedValue = Convert.ChangeType(value, property.PropertyType);
      return new PropertyChangeOnceExecute(targets, property, convertedValue, IsInitial);
    }

    /// <summary>
    /// Создание исполнителя для состояния или действия.
    /// </summary>
    /// <param name="scene">Сцена.</param>
    /// <param name="elementId">Идентификатор элемента.</param>
    /// <param name="eventId">Идентификатор события.</param>
    /// <param name="loop">Циклическое ли действие.</param>
    /// <returns>Исполнитель состояния или действия.</returns>
    /// <exception cref="ArgumentException">Нет элемента или действия с указанными id.</exception>
    private StateOnceExecute CreateStateExecuter(SceneObject scene, string elementId, string eventId, bool loop)
    {
      // When the path does not resolve, the first scene object that has a state with this id is
      // used instead.
      var element = scene.FindByUniqueId(elementId)
                    ?? scene.FindElementsByStateId(eventId).FirstOrDefault();
      
      if (element == null)
      {
        throw new ArgumentException(string.Format("Can't to find element: {0} with state: {1}", elementId, eventId));
      }

      State state = element.StateMachine.FindStateById<State>(eventId);

      if (state == null)
      {
        throw new ArgumentException(string.Format("The state machine does not contains state with id: {0}.", eventId));
      }

      return new StateOnceExecute(element.StateMachine, state, loop, IsInitial);
    }

    /// <summary>
    /// Создание исполнителя для действия.
    /// </summary>
    /// <param name="mAction">Абстрактное действие.</param>
    /// <param name="scene">Сцена.</param>
    /// <returns>Исполнитель действия</returns>
    private ActionOnceExecute CreateActionExecuter(AbstractAction mAction, SceneObject scene)
    {
      return new ActionOnceExecute(mAction, scene, IsInitial);
    }

    /// <summary>
    /// Заполнение параметров в строке.
    /// </summary>
    /// <param name="value">Строка</param>
    /// <param name="parameters">Параметры.</param>
    /// <returns>Заполненная строка.</returns>
    private string ApplyParams(string value, object[] parameters)
    {
      // With null or empty parameters the string is returned unformatted, so any placeholders stay
      // literal.
      if (parameters != null && parameters.Any() && !string.IsNullOrEmpty(value))
      {
        return string.Format(value, parameters);
      }
      return value;
    }

    /// <summary>
    /// Поиск индекса первого формата.
    /// </summary>
    /// <param name="value">Строка для поиска.</param>
    /// <returns>Индекс параметра первого формата, иначе -1.</returns>
    private static int GetFirstFormatIndex(string value)
    {
      // For "a{1}b", finishIndex is 2 and length is 1, giving 1. "{}" gives length 0 and so -1.
      // Non-numeric text between the braces throws FormatException.
      int finishIndex = value.IndexOf('{') + 1;
      int length = value.IndexOf('}') - finishIndex;

      return finishIndex > 0 && length > 0 ? int.Parse(value.Substring(finishIndex, length)) : -1;
    }

    /// <summary>
    /// Поиск параметра по формату.
    /// </summary>
    /// <param name="formatCounter">Строка-формат.</param>
    /// <param name="parameters">Параметры.</param>
    /// <returns>Взятый параметр.</returns>
    private object GetParam(string formatCounter, object[] parameters)
    {
      // For "{2}" the first non-empty piece is "2", which selects parameters[2]. A string made
      // only of braces returns itself.
      string indexValue = formatCounter.Split(new[] { '{', '}' }).FirstOrDefault(x => !string.IsNullOrEmpty(x));
      if (string.IsNullOrEmpty(indexValue) || !formatCounter.Contains('{'))
      {
        return formatCounter;
      }
      int index = Convert.ToInt32(indexValue);

      // parameters must be non-null here when a piece was found.
      if (parameters.Count() > index)
      {
        return parameters[index];
      }
      throw new IndexOutOfRangeException("There are no avaiable parameter.");
    }
  }
}
