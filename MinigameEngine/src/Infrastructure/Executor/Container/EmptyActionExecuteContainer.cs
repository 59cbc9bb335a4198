/*
 * Supplies the EmptyAction execute type, whose only product is one executor wrapping an
 * EmptyAction lasting ActionDuration, so a sequence waits without changing any element.
 */
using System.Collections.Generic;
using Evtero;
using MinigameEngine.Infrastructure.Executor.Extensions;
using MinigameEngine.Infrastructure.Executor.Message;
using MinigameEngine.Infrastructure.Executor.OnceExecute;
using Evtero.Scene;
using Evtero.Actions;

namespace MinigameEngine.Infrastructure.Executor.Container
{
    /// <summary>
    /// Produces a timed pause of ActionDuration that touches no element.
    /// </summary>
    public class EmptyActionExecuteContainer : ActionExecuteContainer
    {
        public EmptyActionExecuteContainer()
            : base(ExecuteType.EmptyAction)
        {
        }

        protected override IEnumerable<IOnceExecute> GetExecutorCore(SceneObject scene, List<string> elements, MessageContext context)
        {
            // The element list and message context are ignored, and each call yields exactly one
            // executor.
            yield return CreateActionExecutor(new EmptyAction { Duration = (float)ActionDuration }, scene);
        }
    }
}
