/*
 * Flattens a list of execute containers into one list of IOnceExecute objects. Linked-state
 * entries become a LinkedStateExecute over a copy of the given machine, with their action name and
 * initial flag; every other entry supplies its own executers.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Evtero;
using SMEditor.App.AutoGenerate;

namespace SMEditor.App.AutoGenerate
{
	public class ExecuteContainerList : List<ExecuteContainer>
	{
		public List<IOnceExecute> Executers(StateMachineExecute machine, Evtero.Scene.SceneObject scene, object[] parameters, Dictionary<string, Evtero.Actions.AbstractAction> dynamicActions)
		{

			return this.SelectMany(wrapper =>
				{
					if (wrapper.Type == ExecuteType.LinkedState)
					{
						return new List<IOnceExecute> {
								new LinkedStateExecute(
									machine.Copy (false),
									scene, 
									parameters, 
									wrapper.ActionName, 
									wrapper.IsInitial)};
					}
                    return wrapper.GetExecuter(scene, parameters, dynamicActions);
				}).ToList();
		}
	}
}
