/*
 * Runs an action supplied at run time by the round message, looked up by the name read from
 * markup.
 */
using System.Collections.Generic;
using Evtero;
using MinigameEngine.Infrastructure.Executor.Extensions;
using MinigameEngine.Infrastructure.Executor.Message;
using MinigameEngine.Infrastructure.Executor.OnceExecute;
using Evtero.Scene;

namespace MinigameEngine.Infrastructure.Executor.Container
{
    class DynamicExecuteContainer : BaseExecuteContainer
    {
        private const string ActionNameAttribute = "name";

        protected string ActionName;

        public DynamicExecuteContainer()
            : base(ExecuteType.DynamicAction)
        {
        }

        protected override IEnumerable<IOnceExecute> GetExecutorCore(SceneObject scene, MessageContext context)
        {
            // Yields nothing when the message carries no dynamic actions or none under this name,
            // so a missing action is simply skipped.
            if (context.Message.DynamicActions != null && context.Message.DynamicActions.ContainsKey(ActionName))
            {
                var action = context.Message.DynamicActions[ActionName];
                yield return new ActionOnceExecute(action, scene, IsInitial);
            }
        }

        public override void Load(XmlNode element)
        {
            // Reads only the name attribute; the base loop attribute is not read for this
            // container.
            ActionName = element.GetAttributeAsString(ActionNameAttribute);
        }
    }
}
