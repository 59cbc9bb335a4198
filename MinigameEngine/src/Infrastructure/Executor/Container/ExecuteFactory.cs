/*
 * Creates a new container instance for each execute type it knows, so a call never returns a
 * container shared with another caller.
 */
using System;

namespace MinigameEngine.Infrastructure.Executor.Container
{
	public static class ExecuteFactory
	{
		public static IExecuteContainer CreateContainer(ExecuteType type)
		{
			switch (type)
			{
				case ExecuteType.EmptyAction:
					return new EmptyActionExecuteContainer();
				case ExecuteType.ComponentAction:
					return new ComponentExecuteContainer();
				case ExecuteType.IncrementAction:
				// The increment and counter types share CounterTextExecuteContainer, whose Type
				// always reports IncrementAction.
				case ExecuteType.CounterAction:
					return new CounterTextExecuteContainer();
				case ExecuteType.MoveElementAction:
					return new MoveExecuteContainer();
				case ExecuteType.DynamicAction:
					return new DynamicExecuteContainer();
				case ExecuteType.Sound:
					return new SoundExecuteContainer();
				case ExecuteType.AddComponentAction:
					return new AddElementExecuteContainer();
				case ExecuteType.RemoveComponentAction:
					return new RemoveElementExecuteContainer();
				case ExecuteType.RotateElementAction:
					return new RotateExecuteContainer();
				case ExecuteType.ComponentTransition:
					return new ComponentTransitionExecuteContainer();
				default:
					// Any type without a case throws ArgumentOutOfRangeException naming the type
					// parameter.
					throw new ArgumentOutOfRangeException("type");
			}
		}
	}
}
