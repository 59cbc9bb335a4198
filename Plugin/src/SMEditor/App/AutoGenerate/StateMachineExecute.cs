using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Evtero;
using Evtero.Actions;
using Evtero.Events;
using Evtero.Scene;
using Evtero.States;
using State = Evtero.States.State;

namespace SMEditor.App.AutoGenerate
{
  /// <summary>
  /// Выполнение состояний цельной машины состояний.
  /// </summary>
  public class StateMachineExecute : IDisposable
  {
    /// <summary>
    /// Данные выполнения, хранящиеся в описании Xml 
    /// </summary>
    private readonly Dictionary<string, List<ExecuteContainerList>> _data;

    /// <summary>
    /// Текущие выполняющиеся состояния и действия.
    /// </summary>
    private List<List<IOnceExecute>> _currentExecution;

    /// <summary>
    /// Конструктор.
    /// </summary>
    /// <param name="stream">Поток с информацией о Xml.</param>
    public StateMachineExecute(Stream stream)
    {
      // The XML document is disposed once parsing ends, so _data must hold everything needed to
      // build executers later.
      using (var xml = Evtero.Xml.Load(stream))
      {
        _data = StmConfigParser.Load(xml.Root);
      }
    }

    #region ExecuteEnded

    /// <summary>
    /// Событие окончания выполнения действий.
    /// </summary>
    public event EventHandler<ExecuteArgs> OnExecuteEnded;

    /// <summary>
    /// Метод начала выполнения внешних действий.
    /// </summary>
    /// <param name="scene">Сцена, с которой работает таблица Xml</param>
    /// <param name="methodName">Имя выполняемого действия</param>
    public void Execute(SceneObject scene, string methodName)
    {
      Execute(scene, methodName, null, null, null);
    }

    /// <summary>
    /// Метод начала выполнения внешних действий.
    /// </summary>
    /// <param name="scene">Сцена, с которой ведётся работа.</param>
    /// <param name="methodName">Имя выполняемого действия.</param>
    /// <param name="parameters">Параметры выполняемого действия.</param>
    /// <param name="dynamicActions">Словарь динамических действий.</param>
    /// <param name="element">Элемент, вызвавший выполнение (опционально).</param>
    public void Execute(SceneObject scene, string methodName, object[] parameters, Dictionary<string, AbstractAction> dynamicActions = null, object element = null)
    {
      // Executers from a previous run are disposed first so their Done handlers detach. A new call
      // replaces a run still in progress and never raises its end event.
      CleanUp();
      // An unknown name or a null scene starts nothing, and OnExecuteEnded is not raised.
      if (_data.ContainsKey(methodName) && scene != null)
      {
        // ToList builds each step's executers once, so the objects started are the same ones
        // CleanUp later disposes.
        _currentExecution =
          _data[methodName]
            .Select(list => list.Executers(this, scene, parameters, dynamicActions))
            .ToList();
        // Handlers receive the triggering element, or the method name when no element is given.
        ExecuteComplex(_currentExecution, element ?? methodName);
      }
    }

    /// <summary>
    /// Выполнение сложных наборов действий.
    /// </summary>
    /// <param name="sequenceStates">Набор состояний и действий.</param>
    /// <param name="argument">Аргумент для завершения.</param>
    private void ExecuteComplex(IEnumerable<IEnumerable<IOnceExecute>> sequenceStates, object argument)
    {
      // An empty sequence ends at once. Each finished step recurses here with one step fewer, so
      // this is also the normal end of a run.
      if (!sequenceStates.Any())
      {
        InvokeEndEvent(argument);
        return;
      }

      var playingStates = sequenceStates.First();
      // Only the first executer of a step decides when the next step begins; the others run
      // alongside but are not awaited. First throws on an empty step.
      var first = playingStates.First();

      // The handler is attached before Start because some executers raise Done synchronously
      // inside Start. Such a Done waits until the whole step is started, so the run cannot end
      // and dispose executers of this step before they are started.
      var starting = true;
      var doneWhileStarting = false;
      first.Done += (sender, e) =>
      {
        if (starting)
        {
          doneWhileStarting = true;
          return;
        }
        // Skip is lazy, so step n is reached through n nested Skip wrappers over the same list.
        ExecuteComplex(sequenceStates.Skip(1), argument);
      };

      ExecuteParallel(playingStates);
      starting = false;
      if (doneWhileStarting)
      {
        ExecuteComplex(sequenceStates.Skip(1), argument);
      }
    }

    /// <summary>
    /// Выполнение действий параллельное.
    /// </summary>
    /// <param name="states">Набор состояний и действий.</param>
    private static void ExecuteParallel(IEnumerable<IOnceExecute> states)
    {
      foreach (var executer in states)
      {
        executer.Start();
      }
    }
    
    /// <summary>
    /// Очистка полей.
    /// </summary>
    private void CleanUp()
    {
      if (_currentExecution != null && _currentExecution.Any())
      {
        foreach (var stateExecuter in _currentExecution.SelectMany(list => list))
        {
          stateExecuter.Dispose();
        }
        _currentExecution.Clear();
        _currentExecution = null;
      }
    }

    /// <summary>
    /// Уведомление об окончании выполнения событий.
    /// </summary>
    /// <param name="argument">Аргумент для завершения.</param>
    private void InvokeEndEvent(object argument)
    {
      // Cleanup happens before the event so that a handler can call Execute again on a fresh
      // state.
      CleanUp();
      if (OnExecuteEnded != null)
      {
        OnExecuteEnded(this, new ExecuteArgs(argument));
      }
    }

    #endregion

    #region Clone

    /// <summary>
    /// Копирование объекта.
    /// </summary>
    /// <param name="withCurrentExecution">Необходимо ли копирование выполняющихся действий.</param>
    /// <returns>Копия объекта.</returns>
    public StateMachineExecute Copy(bool withCurrentExecution = true)
    {
      return new StateMachineExecute(this, withCurrentExecution);
    }

    /// <summary>
    /// Конструктор копирования.
    /// </summary>
    /// <param name="stateMachineExecute">Копируемый объект.</param>
    /// <param name="withCurrentExecution">Необходимо ли копирование выполняющихся действий.</param>
    private StateMachineExecute(StateMachineExecute stateMachineExecute, bool withCurrentExecution)
    {
      // Only the dictionary is copied; the step lists and containers are shared with the source.
      _data = new Dictionary<string, List<ExecuteContainerList>>(stateMachineExecute._data);

      if (withCurrentExecution && stateMachineExecute._currentExecution != null)
      {
        // The outer list is copied but the inner lists and executers are shared, so disposing
        // either instance detaches the other's handlers.
        _currentExecution = new List<List<IOnceExecute>>(stateMachineExecute._currentExecution);
      }
    }
    #endregion

    #region Dispose

    /// <summary>
    /// Освобождение ресурсов.
    /// </summary>
    public void Dispose()
    {
      CleanUp();
      _data.Clear();
    }

    #endregion
  }

  /// <summary>
  /// Аргументы завершения действий.
  /// </summary>
  public class ExecuteArgs : EventArgs
  {
    /// <summary>
    /// Конструктор.
    /// </summary>
    /// <param name="element">Элемент, вызвавший внешнее действие</param>
    public ExecuteArgs(object element)
    {
      Element = element;
    }

    /// <summary>
    /// Элемент, вызвавший внешнее действие.<remarks>Элементом может быть объект типа <see cref="string"/> и <see cref="Monosyne.Scene.SceneObject"/></remarks>
    /// </summary>
    public object Element { get; private set; }
  }
}
