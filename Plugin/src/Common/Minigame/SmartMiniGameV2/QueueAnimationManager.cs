/*
 * Runs queued actions one at a time in FIFO order. The running item stays at the head until its
 * completion signal dequeues it, which starts the next item. Default items complete right after
 * their action runs. ExecuterMachine items wait for the executor's OnExecuteEnded, and Manageable
 * items wait for their AbstractAction's Done.
 */
using System;
using System.Collections.Generic;
using Evtero.Actions;
using SMEditor.App.AutoGenerate;

namespace Plugin.Common.Minigame.SmartMiniGameV2
{
    public class QueueAnimationManager
    {
        /// <summary>
        /// Item1 is the action, Item2 the optional completion action, and Item3 how completion is
        /// detected.
        /// </summary>
        private readonly Queue<Tuple<Action, AbstractAction, ActionType>> m_queue = new Queue<Tuple<Action, AbstractAction, ActionType>>();

        private readonly StateMachineExecute m_stateMachineExecute;

        /// <summary>
        /// Includes the item currently running.
        /// </summary>
        public int Count => m_queue.Count;

        public QueueAnimationManager(StateMachineExecute stateMachineExecute)
        {
            m_stateMachineExecute = stateMachineExecute;
        }

        public void AddToQueue(Action action, ActionType actionType = ActionType.Default)
        {
            m_queue.Enqueue(new Tuple<Action, AbstractAction, ActionType>(action, null, actionType));
            Start();
        }
        
        public void AddToQueue(Action action, AbstractAction abstractAction)
        {
            m_queue.Enqueue(new Tuple<Action, AbstractAction, ActionType>(action, abstractAction, ActionType.Manageable));
            Start();
        }

        /// <summary>
        /// Only the first item into an empty queue starts running; later items wait for the running
        /// head to be dequeued.
        /// </summary>
        private void Start()
        {
            if (m_queue.Count == 1)
            {
                RunQueue();
            }
        }

        /// <summary>
        /// Drops pending and running items; a later completion signal finds the queue empty and
        /// does nothing.
        /// </summary>
        public void Destroy()
        {
            m_queue.Clear();
        }

        public void RegisterAbstractAction(AbstractAction abstractAction)
        {
            Utils.SubscribeFireOnceEvent(
                a => { abstractAction.Done += a; },
                a => { abstractAction.Done -= a; },
                Dequeue);
        }

        private void RunQueue()
        {
            if (m_queue.Count > 0)
            {
                var item = m_queue.Peek();
                switch (item.Item3)
                {
                    case ActionType.ExecuterMachine:
                        // Subscribed before the action runs, so an end raised during the action
                        // still dequeues.
                        m_stateMachineExecute.OnExecuteEnded += StateMachineExecuteOnOnExecuteEnded;
                        item.Item1();
                        break;
                    case ActionType.Manageable:
                        // With no AbstractAction, the item stays at the head until
                        // RegisterAbstractAction is called from outside and that action finishes.
                        if (item.Item2 != null)
                        {
                            RegisterAbstractAction(item.Item2);
                        }
                        item.Item1();
                        break;
                    default:
                        item.Item1();
                        // Consecutive Default items run synchronously through this
                        // Dequeue–RunQueue recursion.
                        Dequeue();
                        break;
                }
            }
        }

        private void Dequeue()
        {
            if (m_queue.Count == 0)
            {
                return;
            }

            m_queue.Dequeue();
            RunQueue();
        }

        private void StateMachineExecuteOnOnExecuteEnded(object sender, ExecuteArgs executeArgs)
        {
            m_stateMachineExecute.OnExecuteEnded -= StateMachineExecuteOnOnExecuteEnded;
            Dequeue();
        }
    }
}
