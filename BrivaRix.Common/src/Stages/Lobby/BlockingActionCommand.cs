/*
 * Wraps an asynchronous action with a command type, priority, uniqueness flag and local creation
 * time so that a caller can schedule it and run it later. Execute awaits the wrapped action and
 * then reads NeedToClearActionsEvent into NeedToClearActions, so that property only reflects the
 * event after Execute has finished. OnResult hands a completion status to whatever callback is
 * assigned to Result.
 */
namespace BrivaRix.Common.Stages.Lobby
{
    using System;
    using System.Threading.Tasks;
    using Evtero;

    public class BlockingActionCommand
    {
        /// <summary>
        /// Public delegate field rather than an event, so a caller can replace the callback by
        /// assigning to it.
        /// </summary>
        public Action<CompletedStatus> Result;

        public event Func<bool> NeedToClearActionsEvent;

        public BlockingActionCommandType CommandType { get; private set; }

        public bool NeedToClearActions { get; private set; }

        public BlockingActionPriorityType Priority { get; private set; }

        public bool IsUnique { get; private set; }

        private readonly Func<Task> _actionToExecute;

        /// <summary>
        /// Null unless the constructor is given a completion check, so callers must handle a
        /// missing delegate.
        /// </summary>
        public Func<bool> IsCompleted { get; private set; }

        /// <summary>
        /// BlockingActionCommand constructor
        /// </summary>
        public BlockingActionCommand(
            Func<Task> actionToExecute,
            BlockingActionCommandType commandType,
            Func<bool> isCompleted = null,
            BlockingActionPriorityType priority = BlockingActionPriorityType.Low,
            bool isUnique = true)
        {
            _actionToExecute = actionToExecute;
            IsCompleted = isCompleted;

            CommandType = commandType;
            Priority = priority;
            IsUnique = isUnique;

            // Taken from DateTime.Now, which is local time, when the command is constructed.
            TimeAdded = DateTime.Now;
        }

        public DateTime TimeAdded { get; private set; }

        public void OnResult(CompletedStatus status)
        {
            Result.SafeInvoke(status);
        }

        public async Task Execute()
        {
            await _actionToExecute.SafeInvoke();
            // This is read only after the awaited action completes, so the handlers see the state
            // the action left behind.
            NeedToClearActions = NeedToClearActionsEvent.SafeInvoke();
        }

        public override string ToString()
        {
            // Produces text such as "X, Low(added at …)", using the enum names and the default
            // DateTime format.
            return CommandType + ", " + Priority + "(added at " + TimeAdded + ")";
        }
    }
}
