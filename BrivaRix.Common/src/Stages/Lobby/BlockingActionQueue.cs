/*
 * Runs queued lobby commands one at a time, highest priority first, on the game's main thread.
 * AddAction stores a command under a list lock and then starts ExecuteCurrentAction, which drains
 * the list. One semaphore allows only one drain loop at a time, and a second allows only one
 * command to run at a time. Each command reports its outcome through OnResult as Completed,
 * Success, Cancel or Exception. A Force_ClearActions command cancels the shared completion source
 * that the running command races against, and a command with NeedToClearActions cancels and
 * empties the rest of the list once it finishes.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using BrivaRix.Common.Utils;
using Evtero;
using Evtero.Src.Utils;

namespace BrivaRix.Common.Stages.Lobby
{
    public class BlockingActionQueue
    {
        private static readonly XLog.Logger Log = XLog.LogManager.Default.GetLogger(nameof(BlockingActionQueue));

        /// <summary>
        /// Lazy uses its default thread-safe mode, so only one instance is ever created. The
        /// protected constructor stops outside code from making another, but derived classes still
        /// can.
        /// </summary>
        private static Lazy<BlockingActionQueue> _instance = new Lazy<BlockingActionQueue>(() => new BlockingActionQueue());
        public static BlockingActionQueue Instance
        {
            get { return _instance.Value; }
        }

        //It is used to wait for cancel of the current action (Force_ClearActions)
        private TaskCompletionSource<Unit> _taskCancelCurrentAction = new TaskCompletionSource<Unit>();

        //It is used to prevent concurrent action execution - only one action can be executed
        private SemaphoreSlim _semSlimExecuteCurrent = new SemaphoreSlim(1);

        //It is used to prevent concurrent execution of whole list - only one execution of whole list is allowed
        private SemaphoreSlim _semSlimExecuteAll = new SemaphoreSlim(1);

        private readonly object _lockList = new object();

        private List<BlockingActionCommand> _listBlockingActions = new List<BlockingActionCommand>();

        /// <summary>
        /// Holds the command the drain loop is running. It is set just after the command is picked
        /// and reset to null in the action's finally block.
        /// </summary>
        private BlockingActionCommand _currentAction;

        protected BlockingActionQueue()
        {
        }

        public void AddAction(BlockingActionCommand blockingActionCommand)
        {
            if (blockingActionCommand == null) return;

            // A call made from inside a running command is detected by finding
            // ExecuteCurrentAction in the stack trace. Such a command is run directly rather than
            // queued, and the call is logged as an error.
            var stackTrace = StackTraceHelper.GetStackTraceFast();
            if (stackTrace.Contains(nameof(ExecuteCurrentAction)))
            {
                if (Debugger.IsAttached) Debugger.Break();
                blockingActionCommand.Execute();
                Log.Error("ActionQueue trying to execute action in action " + blockingActionCommand + Environment.NewLine + stackTrace);
                return;
            }

            lock (_lockList)
            {
                // Cancelling the current completion source makes the running command's WhenAny
                // finish at once. A new source is then created so that later commands race a
                // fresh, uncancelled task. The force command itself is still added to the list
                // below.
                if (blockingActionCommand.CommandType == BlockingActionCommandType.Force_ClearActions)
                {
                    _taskCancelCurrentAction.TrySetCanceled();
                    _taskCancelCurrentAction = new TaskCompletionSource<Unit>();
                }

                // A unique command is rejected when any listed command has the same type. This
                // includes the one currently running, because it stays in the list until its run
                // ends.
                if (blockingActionCommand.IsUnique && _listBlockingActions.Any(a => a.CommandType == blockingActionCommand.CommandType))
                {
                    if (Debugger.IsAttached) Debugger.Break();
                    Log.Error("ActionQueue not added item, because same already exists: " + blockingActionCommand);
                }
                else
                {
                    _listBlockingActions.Add(blockingActionCommand);
                }
                Log.Info("ActionQueue added item: " + blockingActionCommand);
            }
            
            // Not awaited. If a drain loop is already running, this call waits on the outer
            // semaphore and then handles whatever is left, which may be nothing.
            ExecuteCurrentAction();
        }

        protected async Task ExecuteCurrentAction()
        {
            // A second caller waits here until the running loop ends. If the list is empty by
            // then, it releases at once.
            await _semSlimExecuteAll.WaitAsync();

            while (_listBlockingActions.Count > 0)
            {
                // Acquired here and released only in the action's finally block. So even when the
                // action is marshalled and not awaited, the next iteration waits until that action
                // ends.
                await _semSlimExecuteCurrent.WaitAsync();

                Func<Task> action = async () =>
                {
                    try
                    {
                        BlockingActionCommand actionToExecute;
                        lock (_lockList)
                        {
                            // Sorting on every pass picks up commands added while the previous one
                            // ran. The order is descending, so priority 3 runs before priority 1.
                            // List.Sort is not stable, so commands with equal priority may not
                            // keep their insertion order.
                            _listBlockingActions.Sort((x, y) => y.Priority.CompareTo(x.Priority));
                            actionToExecute = _listBlockingActions.FirstOrDefault();
                        }

                        _currentAction = actionToExecute;

                        if (actionToExecute == null)
                        {
                            if (Debugger.IsAttached) Debugger.Break();
                            Log.Error("ActionQueue executing item was null");
                            return;
                        }

                        try
                        {
                            Log.Info("ActionQueue executing item: " + actionToExecute);

                            // IsCompleted is an optional check. When it returns true, the command
                            // is not executed and is reported as Completed.
                            if (actionToExecute.IsCompleted != null && actionToExecute.IsCompleted())
                            {
                                Log.Info("ActionQueue not executing item, because it is completed: " + actionToExecute);
                                actionToExecute.OnResult(CompletedStatus.Completed);
                            }
                            else
                            {
                                // The task is captured before executing, so a Force_ClearActions
                                // that arrives mid-run cancels this exact task even though
                                // AddAction replaces the field.
                                var cancelTask = _taskCancelCurrentAction.Task;
                                var executeTask = actionToExecute.Execute();
                                var finishedTask = await Task.WhenAny(cancelTask, executeTask)
                                    .ConfigureAwait(false);
                                // Only when the command's own task wins is it awaited, which
                                // rethrows its exception or cancellation into the catches below.
                                // If the cancel task wins, the command's task is not awaited and
                                // the loop moves on.
                                if (finishedTask == executeTask)
                                {
                                    await executeTask.ConfigureAwait(false);
                                }

                                actionToExecute.OnResult(CompletedStatus.Success);
                            }
                        }
                        catch (TaskCanceledException)
                        {
                            actionToExecute.OnResult(CompletedStatus.Cancel);
                            Log.Error("ActionQueue TaskCanceled");
                        }
                        catch (Exception ex)
                        {
                            if (Debugger.IsAttached) Debugger.Break();
                            actionToExecute.OnResult(CompletedStatus.Exception);
                            Log.Error("ActionQueue exception while executing current action", ex);
                        }

                        lock (_lockList)
                        {
                            // Removal happens after OnResult, so the command counts as queued for
                            // its whole run and blocks unique duplicates until then.
                            _listBlockingActions.Remove(actionToExecute);
                        }

                        if (actionToExecute.NeedToClearActions)
                        {
                            lock (_lockList)
                            {
                                // Every command still waiting gets Cancel before the list is
                                // cleared, including commands added while this one ran.
                                foreach (var blockingActionCommand in _listBlockingActions)
                                {
                                    blockingActionCommand.OnResult(CompletedStatus.Cancel);
                                }
                                Log.Info("ActionQueue cleared actions: \n" + String.Join(Environment.NewLine, _listBlockingActions));
                                _listBlockingActions.Clear();
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        if (Debugger.IsAttached) Debugger.Break();
                        Log.Error("ActionQueue exception while executing actions", ex);
                    }
                    finally
                    {
                        _currentAction = null;
                        _semSlimExecuteCurrent.Release();
                    }
                };

                // On the main thread the action is awaited directly. Otherwise it is posted to the
                // game context without awaiting, and _semSlimExecuteCurrent keeps the commands in
                // sequence.
                if (Guard.GetThreadType() == Guard.ThreadType.Main)
                {
                    await action();
                }
                else
                {
                    Log.Info("ActionQueue Marshal of action");
                    ContextMarshaller.Marshal(
                        Static.Game,
                        () => { action(); });
                }
            }
            _semSlimExecuteAll.Release();
        }
    }
}
