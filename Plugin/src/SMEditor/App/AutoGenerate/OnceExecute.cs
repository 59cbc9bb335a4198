using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Evtero;
using Evtero.Actions;
using Evtero.Events;
using Evtero.Scene;
using Evtero.States;
using State = Evtero.States.State;

namespace SMEditor.App.AutoGenerate
{
  /// <summary>
  /// Однократно выполняющийся запуск состояния или действия у объекта.
  /// </summary>
  internal abstract class BaseOnceExecute : IOnceExecute
  {
    /// <summary>
    /// Конструктор.
    /// </summary>
    /// <param name="isInitial">Должно ли выполняться как инициализирующее.</param>
    protected BaseOnceExecute(bool isInitial)
    {
      IsInitial = isInitial;
    }

    /// <summary>
    /// Завершение выполнения ячеек.
    /// </summary>
    public event EventHandler Done;

    /// <summary>
    /// Должно ли выполняться как инициализирующее действие.
    /// </summary>
    public bool IsInitial { get; private set; }

    /// <summary>
    /// Выполнение действия.
    /// </summary>
    public abstract void Start();

    /// <summary>
    /// Высвобождение ресурсов.
    /// </summary>
    public abstract void Dispose();

    /// <summary>
    /// Вызов события завершения состояния.
    /// </summary>
    protected void RaiseDoneEvent()
    {
      if (Done != null)
      {
        Done(this, EventArgs.Empty);
      }
    }
  }

  /// <summary>
  /// Выполнение единичного состояния.
  /// </summary>
  internal class StateOnceExecute : BaseOnceExecute
  {
    /// <summary>
    /// Состояния.
    /// </summary>
    private readonly State _state;

    /// <summary>
    /// Машина состояний.
    /// </summary>
    private readonly StateMachine _machine;

    /// <summary>
    /// Цикличность.
    /// </summary>
    private readonly bool _isLoop;

    /// <summary>
    /// Конструктор.
    /// </summary>
    /// <param name="machine">Машина состояний.</param>
    /// <param name="state">Состояние.</param>
    /// <param name="loop">Цикличность состояния.</param>
    /// <param name="isInitial">Должно ли выполняться как инициализирующее состояние.</param>
    public StateOnceExecute(StateMachine machine, State state, bool loop, bool isInitial)
      : base(isInitial)
    {
      _isLoop = loop;
      _machine = machine;
      _state = state;
    }

    /// <summary>
    /// Обработка окончания действия состояния.
    /// </summary>
    private void StateEnded()
    {
      // The handler is detached before Done is raised, so a later Start can subscribe again
      // without a duplicate handler.
      Unsubscribe(_state);
      RaiseDoneEvent();

      // A looping state is sent back to the initial state after reporting Done.
      if (_isLoop)
      {
        ReturnToInitial();
      }
    }

    /// <summary>
    /// Подписка на окончание действия состояния.
    /// </summary>
    /// <param name="state">Состояние.</param>
    private void Subscribe(State state)
    {
      if (state.EnterAction != null)
      {
        // Подписка на Done действия при входе в состояние.
        state.EnterAction.Done += StateEnded;
      }
      else
      {
        // Подписка на входной эвент состояния, сработает при полном завершении состояния (при простых состояниях).
        state.Finished += StateEnded;
      }
    }

    /// <summary>
    /// Отписка от окончания действия состояния.
    /// </summary>
    /// <param name="state">Состояние.</param>
    private void Unsubscribe(State state)
    {
      if (state.EnterAction != null)
      {
        // Отписка на Done действия при входе в состояние.
        state.EnterAction.Done -= StateEnded;
      }
      else
      {
        // Отписка от эвента завершения состояния.
        state.Finished -= StateEnded;
      }
    }

    /// <summary>
    /// Переход в начальное состояние.
    /// </summary>
    private void ReturnToInitial()
    {
      // This posts the initial state's id as an event, so transitions must be keyed by target
      // state id.
      _machine.PostEvent(new ParamEvent<FastString>(_machine.InitialState.Id));
    }

    /// <summary>
    /// Старт однократного действия над объектом.
    /// </summary>
    public override void Start()
    {
      // A state that is neither initial nor looping never subscribes and never raises Done. As the
      // first executer of a step, it would stall the sequence.
      if (IsInitial || _isLoop)
      {
        // Для первого состояния необходимо подписаться заранее, если зацикленно и/или является инициализирующим.
        Subscribe(_state);
      }
      // An already active state is not re-entered, so no end would arrive. Done is raised
      // synchronously inside Start instead.
      if (_machine.ActiveStates.Contains(_state))
      {
        // Если состояние было запущено ранее, то окончание данного состояния не вызовется. Необходимо закончить его сразу.
        StateEnded();
      }
      else
      {
        _machine.PostEvent(new ParamEvent<FastString>(_state.Id));
      }
    }

    /// <summary>
    /// Высвобождение ресурсов.
    /// </summary>
    public override void Dispose()
    {
      Unsubscribe(_state);
    }
  }

  /// <summary>
  /// Выполнение однократно действия.
  /// </summary>
  internal class ActionOnceExecute : BaseOnceExecute
  {
    /// <summary>
    /// Активатор действия для запуска.
    /// </summary>
    private readonly ActionActivator _activator;

    /// <summary>
    /// Запускаемое абстрактное действие.
    /// </summary>
    private readonly AbstractAction _msAction;

    /// <summary>
    /// Конструктор.
    /// </summary>
    /// <param name="msAction">Абстрактное действие, переданное для запуска.</param>
    /// <param name="scene">Сцена, над которой совершается действие.</param>
    /// <param name="isInitial">Должно ли выполняться как инициализирующее действие.</param>
    public ActionOnceExecute(AbstractAction msAction, SceneObject scene, bool isInitial)
      : base(isInitial)
    {
      _msAction = msAction;
      _activator = new ActionActivator(scene.Game, msAction);
    }

    /// <summary>
    /// Обработка события завершения действия.
    /// </summary>
    private void ActionDone()
    {
      // One-shot: the handler is removed before notifying, so a reused action does not report
      // twice.
      _msAction.Done -= ActionDone;
      RaiseDoneEvent();
    }

    /// <summary>
    /// Запуск действия.
    /// </summary>
    public override void Start()
    {
      // Если действие инициализирующее, необходима заранее подписать на окончание действия события окончания выполнения.
      if (IsInitial)
      {
        // A non-initial action never reports Done.
        _msAction.Done += ActionDone;
      }
      _activator.Start();
    }

    /// <summary>
    /// Высвобождение ресурсов.
    /// </summary>
    public override void Dispose()
    {
      if (_msAction != null)
      {
        _msAction.Done -= ActionDone;
      }
      if (_activator != null)
      {
        // End stops the activator, so disposing cancels an action still running.
        _activator.End();
      }
    }
  }

  /// <summary>
  /// Выполнение единичного действия по изменению состояния текстового поля.
  /// </summary>
  internal class PropertyChangeOnceExecute : BaseOnceExecute
  {
    /// <summary>
    /// Целевые объекты, у которых проходит изменение.
    /// </summary>
    private readonly IEnumerable<object> _targetObjects;

    /// <summary>
    /// Новое значение для изменения свойства.
    /// </summary>
    private object _newValue;

    /// <summary>
    /// Свойство у целевых объектов для изменения.
    /// </summary>
    private PropertyInfo _property;

    /// <summary>
    /// Конструктор.
    /// </summary>
    /// <param name="targets">Целевые объекты.</param>
    /// <param name="property">Свойство для изменения.</param>
    /// <param name="value">Новое значение для изменения.</param>
    /// <param name="isInitial">Выполнять ли действие, как инициализирующее.</param>
    public PropertyChangeOnceExecute(IEnumerable<object> targets, PropertyInfo property, object value, bool isInitial)
      : base(isInitial)
    {
      _newValue = value;
      _targetObjects = targets;
      _property = property;
    }

    /// <summary>
    /// Старт действия изменения свойства объекта.
    /// </summary>
    public override void Start()
    {
      foreach (var target in _targetObjects)
      {
        _property.SetValue(target, _newValue);
      }

      // Не имеет продолжительности выполнения. Мгновенное изменение свойства. 
      // Необходимо сразу же вызвать конец действия для продолжения выполнения.
      if (IsInitial)
      {
        // Only initial changes report Done; a non-initial change as the first executer would never
        // advance its step.
        RaiseDoneEvent();
      }
    }

    /// <summary>
    /// Высвобождение ресурсов.
    /// </summary>
    public override void Dispose()
    {
      _newValue = null;
      _property = null;
    }
  }

  /// <summary>
  /// Вызов внешнего метода из текущего выполнения.
  /// </summary>
  internal class LinkedStateExecute : BaseOnceExecute
  {
    /// <summary>
    /// Машина состояний для запуска.
    /// </summary>
    private readonly StateMachineExecute _machine;

    /// <summary>
    /// Сцена для запуска состояний.
    /// </summary>
    private readonly SceneObject _scene;

    /// <summary>
    /// Параметры для запуска.
    /// </summary>
    private readonly object[] _parameters;

    /// <summary>
    /// Имя состояния для запуска.
    /// </summary>
    private readonly string _name;

    /// <summary>
    /// Конструктор.
    /// </summary>
    /// <param name="machine">Машина состояний для запуска.</param>
    /// <param name="scene">Сцена для работы состояния.</param>
    /// <param name="parameters">Параметры для выполнения.</param>
    /// <param name="name">Имя состояния для вызова.</param>
    /// <param name="isInitial">Инициализирущее ли выполнение новой машины состояний.</param>
    public LinkedStateExecute(StateMachineExecute machine, SceneObject scene, object[] parameters, string name, bool isInitial)
      : base(isInitial)
    {
      _machine = machine;
      _scene = scene;
      _parameters = parameters;
      _name = name;
    }

    /// <summary>
    /// Старт внешнего состояния.
    /// </summary>
    public override void Start()
    {
      _machine.Execute(_scene, _name, _parameters, null, null);
      // The handler stays attached, so Done is raised on every later end of this machine, not only
      // the current one.
      _machine.OnExecuteEnded += (sender, args) =>
      {
        RaiseDoneEvent();
      };
    }

    /// <summary>
    /// Высвобождение ресурсов.
    /// </summary>
    public override void Dispose()
    {
      // This disposes the linked machine itself, clearing its scenario table.
      _machine.Dispose();
    }
  }
}
