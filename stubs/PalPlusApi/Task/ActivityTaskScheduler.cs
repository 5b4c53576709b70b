// Part of the stand-in for the PAL+ machine and its API (not the maker's code).
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using Telbezo.Palplus.Base;
using Telbezo.Palplus.Base.Exceptions;
using Telbezo.Palplus.Simulation;

namespace Telbezo.Palplus.PalPlusApi.Task
{
    /// <summary>Runs tasks one at a time on its own worker thread for one robot head; activity tasks act on the simulated machine.</summary>
    public class ActivityTaskScheduler : TaskScheduler
    {
        [ThreadStatic]
        private static ActivityTaskScheduler current;

        private readonly SimMachine machine;
        private readonly RobotResources resource;
        private readonly Queue<Task> queue = new Queue<Task>();
        private readonly ManualResetEvent abortEvent = new ManualResetEvent(false);
        private Task running;
        private bool workerActive;
        private bool enabled = true;
        private bool sessionOpen;

        public ActivityTaskScheduler(PalMachineServices services, RobotResources resource)
        {
            machine = (services ?? throw new ArgumentNullException(nameof(services))).Machine;
            this.resource = resource;
        }

        /// <summary>Default true; a disabled scheduler refuses tasks (also the queued ones).</summary>
        public bool Enabled
        {
            get
            {
                lock (queue)
                {
                    return enabled;
                }
            }

            set
            {
                lock (queue)
                {
                    enabled = value;
                }

                if (!value)
                {
                    RefuseQueued("the scheduler is disabled.", false);
                }
            }
        }

        public bool IsBusy
        {
            get
            {
                lock (queue)
                {
                    return running != null || queue.Count > 0;
                }
            }
        }

        /// <summary>A task carrying out the activities in order; its AsyncState is the IActivityData[].</summary>
        public static Task<IActivityResultData> CreateActivityTask(IEnumerable<IActivityData> activities) =>
            new Task<IActivityResultData>(state => RunActivities((IActivityData[])state), activities.ToArray());

        /// <summary>Terminates the running task (it ends Failed) and refuses the queued ones.</summary>
        public void Abort() => RefuseQueued("the scheduler was aborted.", true);

        /// <summary>Opens a session: between tasks the head is ReadyForNextActivity.</summary>
        public void StartSession(string name) => SetSession(true);

        public void EndSession() => SetSession(false);

        protected internal override void QueueTask(Task task)
        {
            bool accepted, startWorker = false;
            lock (queue)
            {
                accepted = enabled;
                if (accepted)
                {
                    queue.Enqueue(task);
                    startWorker = !workerActive;
                    workerActive = true;
                }
            }

            if (!accepted)
            {
                task.Refuse(new PalOperationFailedException("The task was refused: the scheduler is disabled.", "MessageActivityRefused"));
            }
            else if (startWorker)
            {
                new Thread(Work) { IsBackground = true, Name = "ActivityTaskScheduler " + resource }.Start();
            }
        }

        private static IActivityResultData RunActivities(IActivityData[] activities)
        {
            var scheduler = current ?? throw new PalOperationFailedException("An activity task runs only on an ActivityTaskScheduler.", "MessageActivityRefused");
            IActivityResultData result = null;
            foreach (var activity in activities)
            {
                result = SimActivities.Execute(scheduler.machine, scheduler.resource, activity, scheduler.abortEvent);
            }

            return result;
        }

        private void SetSession(bool open)
        {
            lock (queue)
            {
                if (sessionOpen == open)
                {
                    return;
                }

                sessionOpen = open;
            }

            machine.Count(machine.Sessions, resource, open ? 1 : -1);
        }

        private void RefuseQueued(string reason, bool abortRunning)
        {
            Task[] refused;
            lock (queue)
            {
                if (abortRunning && running != null)
                {
                    abortEvent.Set();
                }

                refused = queue.ToArray();
                queue.Clear();
            }

            foreach (var task in refused)
            {
                task.Refuse(new PalOperationFailedException("The task was refused: " + reason, "MessageActivityRefused"));
            }
        }

        private void Work()
        {
            current = this;
            while (true)
            {
                Task task;
                lock (queue)
                {
                    if (queue.Count == 0)
                    {
                        workerActive = false;
                        return;
                    }

                    running = task = queue.Dequeue();
                    abortEvent.Reset();
                }

                machine.Count(machine.Running, resource, 1);
                task.Execute(() =>
                {
                    machine.Count(machine.Running, resource, -1);
                    lock (queue)
                    {
                        running = null;
                    }
                });
            }
        }
    }
}
