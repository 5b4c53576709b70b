using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Telbezo.Palplus.Base;
using Telbezo.Palplus.Base.Exceptions;
using Telbezo.Palplus.LocalTerminal.UIFramework;
using Telbezo.Palplus.Resources;
using Telbezo.Palplus.PalPlusApi;
using Telbezo.Palplus.PalPlusApi.Task;
using NLog;

namespace Telbezo.Palplus.LocalTerminal.Application.Main
{
    /// <summary>
    /// Implementation of an asynchronous <see cref="TerminalActivityExecutor"/>
    /// </summary>
    internal class TerminalActivityExecutor
    {
        /// <summary>
        /// Occurs when an activity completed
        /// </summary>
        public event EventHandler ActivityCompleted;

        /// <summary>
        /// General Logger for writing log messages.
        /// </summary>
        private static readonly Logger logger = LogManager.GetCurrentClassLogger();

        /// <summary>
        /// Executor-wide cancellation source. Each batch links its own token to this one in RunAll.
        /// </summary>
        private readonly CancellationTokenSource cancellationSource = new CancellationTokenSource();
        private readonly ActivityTaskScheduler worker;
        private readonly TerminalController controller;
        private readonly RobotResources robotResource;

        /// <summary>
        /// Initializes a new instance of the <see cref="TerminalActivityExecutor"/> class.
        /// </summary>
        /// <param name="machineServices">The <see cref="PalMachineServices"/> used to run the activities.</param>
        /// <param name="robotResource">The resources used by this executor.</param>
        /// <param name="controller">Terminal Controller</param>
        /// <exception cref="System.ArgumentNullException">Thrown if one of the arguments were null.</exception>
        internal TerminalActivityExecutor(PalMachineServices machineServices, RobotResources robotResource, TerminalController controller)
        {
            if (machineServices == null)
            {
                throw new ArgumentNullException("machineServices");
            }

            if (controller == null)
            {
                throw new ArgumentNullException("controller");
            }

            this.robotResource = robotResource;
            this.controller = controller;
            
            // The scheduler runs the activities for the given robot resource. IsBusy, Enabled and
            // Abort all forward to it.
            worker = new ActivityTaskScheduler(machineServices, robotResource);
        }

        /// <summary>
        /// Aborts any running task.
        /// </summary>
        public void AbortTasks() 
        {
            worker.Abort();
        }

        /// <summary>
        /// Gets the value indicating whether this instance is running activities.
        /// </summary>
        public bool IsRunningActivities
        {
            get { return worker.IsBusy; }
        }

        /// <summary>
        /// Runs the given sequence of activities.
        /// </summary>
        /// <param name="activities">The activities that shall be executed.</param>
        /// <param name="errorBehaviour">Describes how the terminal shall react if runtime errors are caught. Note that the activity will stop running at the first runtime error that occurs, independent off the configured behaviour.</param>
        /// <returns>Whether the executor was available. If returning <c>false</c> the executor was busy to run the activity.</returns>
        /// <exception cref="System.ArgumentNullException"><paramref name="activities"/> was null.</exception>
        public bool Run(IEnumerable<IActivityData> activities, RuntimeErrorBehaviour errorBehaviour)
        {
            if (activities == null)
            {
                throw new ArgumentNullException("activities");
            }

            return RunInternal(activities, errorBehaviour);
        }

        /// <summary>
        /// Runs one activity asynchronously.
        /// </summary>
        /// <param name="activity">The activity that shall be executed.</param>
        /// <param name="errorBehaviour">Describes how the terminal shall react if runtime errors are caught.</param>
        /// <returns>Whether the executor was available. If returning <c>false</c> the executor was busy to run the activity.</returns>
        /// <exception cref="System.ArgumentNullException"><paramref name="activity"/> was null.</exception>
        public bool Run(IActivityData activity, RuntimeErrorBehaviour errorBehaviour)
        {
            if (activity == null)
            {
                throw new ArgumentNullException("activity");
            }

            return RunInternal(new[] { activity }, errorBehaviour);
        }

        private bool RunInternal(IEnumerable<IActivityData> activities, RuntimeErrorBehaviour errorBehaviour)
        {
            // Materialized once, so the sequence is enumerated only once and an empty input can be
            // detected up front.
            var activityList = activities.ToArray();
            
            // An empty batch returns true without locking, opening a session or raising
            // ActivityCompleted.
            if (activityList.Length == 0)
            {
                // do nothing here
                return true;
            }

            // If the resource is already locked, nothing starts and false tells the caller the
            // executor was busy. Once locked, only CompleteBatch releases it, so every started
            // batch must reach one of the continuations.
            if (controller.Locking.LockRoboterResource(robotResource))
            {
                // The session opened here is closed in CompleteBatch after the task finishes or
                // fails.
                worker.StartSession("Terminal Utility Task");

                RunAll(activityList, errorBehaviour);

                return true;
            }

            return false;
        }

        /// <summary>
        /// Runs all activities until the first error occurs.
        /// </summary>
        /// <param name="activities">The activities.</param>
        /// <param name="errorBehaviour">The error behavior.</param>
        private void RunAll(IEnumerable<IActivityData> activities, RuntimeErrorBehaviour errorBehaviour)
        {
            // Per-batch cancellation, cancelled when the batch fails. The linked source also
            // follows the executor-wide token.
            var batchCancellation = new CancellationTokenSource();
            var combinedCancellation =
                CancellationTokenSource.CreateLinkedTokenSource(cancellationSource.Token, batchCancellation.Token);

            var continuation = new Continuation
            {
                OnSucceed = t =>
                {
                    // ActivityCompleted is raised only on success. A failed batch never raises it.
                    OnActivityCompleted();
                    CompleteBatch();
                },
                OnFail = t =>
                {
                    // Cancel the batch before reporting, so work tied to the combined token stops
                    // before any dialog opens.
                    batchCancellation.Cancel();
                    // The cast assumes the task's AsyncState is the activity array handed to
                    // CreateActivityTask. Any other state throws here.
                    HandleError(errorBehaviour, (IActivityData[])t.AsyncState, t.Exception);
                    CompleteBatch();
                },
            };

            // Continuations run on the caller's synchronization context, so Run must be called
            // where one is current. FromCurrentSynchronizationContext throws
            // InvalidOperationException otherwise.
            var scheduler = TaskScheduler.FromCurrentSynchronizationContext();
            var task = ActivityTaskScheduler.CreateActivityTask(activities);
            // The continuation is attached before Start, so it cannot miss the task's completion.
            task.ContinueWith(continuation, scheduler);
            task.Start(worker);
        }

        /// <summary>
        /// Gets or sets a value indicating whether the worker is enabled.
        /// </summary>
        /// <value><c>true</c> if enabled; otherwise, <c>false</c>.</value>
        public bool Enabled
        {
            get { return worker.Enabled; }
            set { worker.Enabled = value; }
        }

        private void CompleteBatch()
        {
            // The finally block releases the resource lock even if ending the session throws.
            // Otherwise the resource would stay locked and later Run calls would return false.
            try
            {
                worker.EndSession();
            }
            finally
            {
                controller.Locking.UnlockRoboterResource(robotResource);
            }
        }

        private void OnActivityCompleted()
        {
            if (ActivityCompleted != null)
            {
                ActivityCompleted(this, EventArgs.Empty);
            }
        }

        private void HandleError(RuntimeErrorBehaviour errorBehaviour, IEnumerable<IActivityData> activities, Exception exception)
        {
            // The error is always logged, including non-PalException errors and behaviours that
            // show nothing.
            logger.Error(CultureInfo.InvariantCulture, "Error while running Activities {0}: {1}", string.Join(", ", activities.Select(a => a.ToString()).ToArray()), exception.Message);
            var palException = exception as PalException;
            // Only a PalException is shown to the operator. Any other exception is logged only.
            if (palException == null)
            {
                return;
            }

            // The status message wins. If both flags are set, no message box is shown.
            if ((errorBehaviour & RuntimeErrorBehaviour.OnErrorShowStatusMessage)
                == RuntimeErrorBehaviour.OnErrorShowStatusMessage)
            {
                if (palException.IsLocalized())
                {
                    controller.ShowErrorMessage(palException.ErrorCodeId, new StatusMessage(
                        palException.LocalizationKey,
                        palException.Message,
                        palException.LocalizationArguments));
                }
                else
                {
                    // An unlocalized error is reported with error code 0 and a generic key.
                    controller.ShowErrorMessage(0, new StatusMessage(
                        "ActivityExecution_General",
                        "Internal error while running Activity.",
                        new object[0]));
                }
            }
            else if ((errorBehaviour & RuntimeErrorBehaviour.OnErrorShowMessageBox)
                == RuntimeErrorBehaviour.OnErrorShowMessageBox)
            {
                // Under the message-box flag the text is translated here, using the same key
                // fallback as the status path.
                string message;
                if (palException.IsLocalized())
                {
                    message = ModelTranslations.FormatMessage(palException.LocalizationKey, palException.LocalizationArguments);
                }
                else
                {
                    message = ModelTranslations.FormatMessage(MessagesKeys.ActivityExecution_General);
                }

                ScreenHelper.ShowErrorDialog(this.controller.TerminalShell, this.controller.DefaultDialogTitle, message);
            }
        }
    }
}
