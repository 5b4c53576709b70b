using System;
using Telbezo.Palplus.Base;
using Telbezo.Palplus.Base.Exceptions;
using Telbezo.Palplus.LocalTerminal.Application.Main;
using Telbezo.Palplus.LocalTerminal.Application.Utilities;
using Telbezo.Palplus.LocalTerminal.UIFramework;
using Telbezo.Palplus.PalPlusApi;
using Telbezo.Palplus.PalPlusApi.Task;

namespace Telbezo.Palplus.LocalTerminal.Application.Screens
{
    /// <summary>
    /// Base of the pages of a workflow that work with a robot arm: its activities, the machine state and
    /// the ways out of the workflow.
    /// </summary>
    public abstract class WorkflowScreenModelBase : ApplicationScreenModelBase
    {
        private static readonly NLog.Logger logger = NLog.LogManager.GetLogger(typeof(WorkflowScreenModelBase).FullName);

        protected IRobotArmModel robotArmModel;

        protected WorkflowScreenModelBase(ApplicationWorkflowBase workflow)
        {
            if (workflow == null)
            {
                throw new ArgumentNullException("workflow");
            }

            Workflow = workflow;
            CancellationToken = CancellationTokenSource.CreateLinkedTokenSource(workflow.Controller.CancellationToken).Token;
        }

        public ApplicationWorkflowBase Workflow { get; private set; }

        public new TerminalController Controller
        {
            get { return Workflow.Controller; }
        }

        public IRobotArmModel RobotArmModel
        {
            get { return robotArmModel; }
            set { robotArmModel = value; }
        }

        public CancellationToken CancellationToken { get; set; }

        /// <summary>
        /// True while an activity of this page's arm runs.
        /// </summary>
        public bool IsUtilityActivityRunning
        {
            get { return robotArmModel != null && GetAppropriateExecutor(robotArmModel).IsBusy; }
        }

        /// <summary>
        /// Shown after the title description when the machine has two heads.
        /// </summary>
        protected string RobotArmSuffix
        {
            get
            {
                return Controller.MachineServices.ExecutionService.GetStateDescription().IsDualHeadMachine() && robotArmModel != null
                    ? " (" + robotArmModel.GetRobotArm().Name + ")"
                    : string.Empty;
            }
        }

        /// <summary>
        /// The terminal's identity for the machine's direct moves.
        /// </summary>
        protected Guid ClientId
        {
            get { return Controller.ClientId; }
        }

        /// <summary>
        /// Stop: cancels the page's running activity; otherwise drops an edit and closes the workflow.
        /// </summary>
        public override void HandleCancelRequested()
        {
            if (IsUtilityActivityRunning)
            {
                CancellationToken.Source.Cancel();
                return;
            }

            if (IsInEditMode)
            {
                OnPropertyChanged(ParameterEditCancelled);
            }

            CleanupAndCloseWorkflowAsync(true);
        }

        /// <summary>
        /// Back and Home do nothing while an activity of the page runs.
        /// </summary>
        public override void HandleBackButtonPressed()
        {
            if (!IsUtilityActivityRunning)
            {
                base.HandleBackButtonPressed();
            }
        }

        public override void HandleHomeButtonPressed()
        {
            if (!IsUtilityActivityRunning)
            {
                base.HandleHomeButtonPressed();
            }
        }

        public virtual void ExecuteNextPage()
        {
            Controller.ActivateNextScreen();
        }

        public bool IsMachineIdleOrWaiting()
        {
            return Controller.MachineServices.ExecutionService.GetStateDescription().IsReadyForActivity();
        }

        public ActivityTaskScheduler GetAppropriateExecutor(IRobotArmModel robotArm)
        {
            return Controller.GetAppropriateExecutor(robotArm);
        }

        /// <summary>
        /// Whether the arm's executor can take an activity now.
        /// </summary>
        public bool AcquireResource(IRobotArmModel robotArm)
        {
            return IsFree(GetAppropriateExecutor(robotArm));
        }

        protected static bool IsFree(ActivityTaskScheduler executor)
        {
            return executor.Enabled && !executor.IsBusy;
        }

        protected bool EnterTeachingMode(TeachingMode mode, MachineObjectReference robotArm)
        {
            return Controller.MachineServices.ExecutionService.EnterTeachingMode(ClientId, mode, robotArm);
        }

        protected bool LeaveTeachingMode(MachineObjectReference robotArm)
        {
            return Controller.MachineServices.ExecutionService.LeaveTeachingMode(ClientId, robotArm);
        }

        protected void ShowErrorMessage(string messageKey)
        {
            ScreenHelper.ShowErrorDialog(Controller.TerminalShell, Controller.DefaultDialogTitle, ModelTranslations.FormatMessage(messageKey));
        }

        /// <summary>
        /// Moves the arm home (when asked) and closes the workflow.
        /// </summary>
        protected void CleanupAndCloseWorkflowAsync(bool moveToHome)
        {
            if (moveToHome)
            {
                RunMoveToHomeAsync(Controller.CloseWorkflow);
            }
            else
            {
                Controller.CloseWorkflow();
            }
        }

        /// <summary>
        /// Moves the arm home, then shows the home screen (which ends the workflow).
        /// </summary>
        protected void RunMoveToHomeAndShowHomeScreenAsync()
        {
            RunMoveToHomeAsync(Controller.ActivateHomeScreen);
        }

        /// <summary>
        /// Runs an activity task on the arm's executor; a failure shows its error, then the given steps
        /// follow on this thread (on success, and always at the end). Once Stop cancelled the page's
        /// activity, neither the error nor the success steps follow.
        /// </summary>
        protected void RunActivity(Task<IActivityResultData> task, Action onSucceed, Action onTerminate)
        {
            task.ContinueWith(new Continuation<IActivityResultData>
            {
                OnFail = failed => { if (!CancellationToken.IsCancellationRequested) ShowRuntimeError(failed); },
                OnSucceed = succeeded => { if (!CancellationToken.IsCancellationRequested) (onSucceed ?? delegate { })(); },
                OnTerminate = terminated => (onTerminate ?? delegate { })()
            }, TaskScheduler.FromCurrentSynchronizationContext());
            task.Start(GetAppropriateExecutor(robotArmModel));
            OnActionsChanged(EventArgs.Empty);
        }

        private void RunMoveToHomeAsync(Action then)
        {
            try
            {
                RunActivity(new WorkflowAssistant(Controller.MachineServices.DataService, robotArmModel).CreateMoveToHomeTask(), null, then);
            }
            catch (PalException e)
            {
                logger.ErrorException("Could not move home: ", e);
                then();
            }
        }
    }
}
