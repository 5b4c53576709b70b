// Part of the stand-in for the PAL+ machine and its API (not the maker's code).
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Threading;

namespace Telbezo.Palplus.PalPlusApi.Task
{
    /// <summary>Tells whether cancellation was requested on its source.</summary>
    public class CancellationToken
    {
        internal CancellationToken(CancellationTokenSource source)
        {
            Source = source;
        }

        public bool IsCancellationRequested => Source.IsCancelled;

        public CancellationTokenSource Source { get; }
    }

    /// <summary>Cancels its token and every source linked to it.</summary>
    public class CancellationTokenSource
    {
        private static readonly object Sync = new object();
        private readonly List<CancellationTokenSource> linked = new List<CancellationTokenSource>();
        private volatile bool cancelled;

        public CancellationTokenSource()
        {
            Token = new CancellationToken(this);
        }

        public CancellationToken Token { get; }

        internal bool IsCancelled => cancelled;

        /// <summary>A source that is cancelled when any of the tokens' sources is cancelled.</summary>
        public static CancellationTokenSource CreateLinkedTokenSource(params CancellationToken[] tokens)
        {
            var result = new CancellationTokenSource();
            foreach (var token in tokens)
            {
                lock (Sync)
                {
                    token.Source.linked.Add(result);
                }

                if (token.Source.IsCancelled)
                {
                    result.Cancel();
                }
            }

            return result;
        }

        /// <summary>Cancels; also cancels every linked source created from its token.</summary>
        public void Cancel()
        {
            CancellationTokenSource[] toCancel;
            lock (Sync)
            {
                toCancel = cancelled ? new CancellationTokenSource[0] : linked.ToArray();
                cancelled = true;
            }

            Array.ForEach(toCancel, source => source.Cancel());
        }
    }

    /// <summary>Handlers run when a task ends: OnSucceed, OnFail or OnRefuse, then always OnTerminate.</summary>
    public class Continuation
    {
        public Action<Task> OnSucceed { get; set; }

        public Action<Task> OnFail { get; set; }

        public Action<Task> OnRefuse { get; set; }

        public Action<Task> OnTerminate { get; set; }
    }

    /// <summary>Handlers run when a task with a result ends: OnSucceed, OnFail or OnRefuse, then always OnTerminate.</summary>
    public class Continuation<T>
    {
        public Action<Task<T>> OnSucceed { get; set; }

        public Action<Task<T>> OnFail { get; set; }

        public Action<Task<T>> OnRefuse { get; set; }

        public Action<Task<T>> OnTerminate { get; set; }
    }

    /// <summary>Work run on a scheduler; it fails when its function throws, or is refused by the scheduler.</summary>
    public class Task
    {
        private const int Pending = 0, Succeeded = 1, FailedState = 2, RefusedState = 3;
        private readonly Func<object, object> function;
        private readonly ManualResetEvent ended = new ManualResetEvent(false);
        private List<Action> continuations = new List<Action>();
        private volatile int state;

        public Task(Func<object, object> function, object asyncState)
        {
            this.function = function ?? throw new ArgumentNullException(nameof(function));
            AsyncState = asyncState;
        }

        public object AsyncState { get; }

        /// <summary>The exception thrown by the function (or the reason of a refusal), else null.</summary>
        public Exception Exception { get; private set; }

        public bool Failed => state == FailedState;

        public bool Refused => state == RefusedState;

        public bool IsCompleted => state != Pending;

        internal object ResultObject { get; private set; }

        public void Start(TaskScheduler scheduler) => (scheduler ?? throw new ArgumentNullException(nameof(scheduler))).QueueTask(this);

        /// <summary>Posts the continuation through the scheduler when the task ends (at once when it has ended).</summary>
        public Task ContinueWith(Continuation continuation, TaskScheduler scheduler)
        {
            AddContinuation(continuation, scheduler, () => RunHandlers(this, continuation.OnSucceed, continuation.OnFail, continuation.OnRefuse, continuation.OnTerminate));
            return this;
        }

        /// <summary>Blocks until the task has ended (not waiting for continuations).</summary>
        public void Wait() => ended.WaitOne();

        internal void AddContinuation(object continuation, TaskScheduler scheduler, Action body)
        {
            if (continuation == null || scheduler == null)
            {
                throw new ArgumentNullException(continuation == null ? nameof(continuation) : nameof(scheduler));
            }

            lock (ended)
            {
                if (continuations != null)
                {
                    continuations.Add(() => Post(scheduler, body));
                    return;
                }
            }

            Post(scheduler, body);
        }

        internal void RunHandlers<TTask>(TTask task, Action<TTask> onSucceed, Action<TTask> onFail, Action<TTask> onRefuse, Action<TTask> onTerminate)
        {
            try
            {
                (Failed ? onFail : Refused ? onRefuse : onSucceed)?.Invoke(task);
            }
            finally
            {
                onTerminate?.Invoke(task);
            }
        }

        internal void Execute(Action beforeEnd = null)
        {
            object result = null;
            Exception error = null;
            try
            {
                result = function(AsyncState);
            }
            catch (Exception ex)
            {
                error = ex;
            }

            beforeEnd?.Invoke();
            Complete(error == null ? Succeeded : FailedState, error, result);
        }

        internal void Refuse(Exception reason) => Complete(RefusedState, reason, null);

        private static void Post(TaskScheduler scheduler, Action body)
        {
            var task = new Task(
                state =>
                {
                    try
                    {
                        body();
                        return null;
                    }
                    catch (Exception ex)
                    {
                        Trace.TraceError("A task continuation threw: " + ex);
                        throw;
                    }
                },
                null);
            scheduler.QueueTask(task);
        }

        private void Complete(int newState, Exception error, object result)
        {
            List<Action> toRun;
            lock (ended)
            {
                if (state != Pending)
                {
                    return;
                }

                Exception = error;
                ResultObject = result;
                state = newState;
                toRun = continuations;
                continuations = null;
            }

            ended.Set();
            toRun.ForEach(post => post());
        }
    }

    /// <summary>A task with a result.</summary>
    public class Task<T> : Task
    {
        public Task(Func<object, T> function, object asyncState)
            : base(function == null ? (Func<object, object>)null : state => function(state), asyncState)
        {
        }

        /// <summary>The function's result; default when it did not succeed.</summary>
        public T Result => ResultObject is T result ? result : default(T);

        /// <summary>Posts the continuation through the scheduler when the task ends (at once when it has ended).</summary>
        public Task<T> ContinueWith(Continuation<T> continuation, TaskScheduler scheduler)
        {
            AddContinuation(continuation, scheduler, () => RunHandlers(this, continuation.OnSucceed, continuation.OnFail, continuation.OnRefuse, continuation.OnTerminate));
            return this;
        }
    }

    /// <summary>Runs tasks somewhere.</summary>
    public abstract class TaskScheduler
    {
        /// <summary>A scheduler posting to SynchronizationContext.Current; throws InvalidOperationException when there is none.</summary>
        public static TaskScheduler FromCurrentSynchronizationContext() =>
            new ContextScheduler(SynchronizationContext.Current ?? throw new InvalidOperationException("There is no current SynchronizationContext."));

        protected internal abstract void QueueTask(Task task);

        private sealed class ContextScheduler : TaskScheduler
        {
            private readonly SynchronizationContext context;

            public ContextScheduler(SynchronizationContext context)
            {
                this.context = context;
            }

            protected internal override void QueueTask(Task task) => context.Post(state => ((Task)state).Execute(), task);
        }
    }
}
