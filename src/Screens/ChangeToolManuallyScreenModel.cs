using System;
using Telbezo.Palplus.Base;
using Telbezo.Palplus.Base.Exceptions;
using Telbezo.Palplus.Base.Mathematics;
using Telbezo.Palplus.LocalTerminal.Application.Activities;
using Telbezo.Palplus.LocalTerminal.Application.Utilities;
using Telbezo.Palplus.PalPlusApi;
using Telbezo.Palplus.PalPlusApi.Task;
using Telbezo.Palplus.Resources;
using Telbezo.Palplus.LocalTerminal.Application.Main;
using Telbezo.Palplus.LocalTerminal.UIFramework;
using CancellationTokenSource = Telbezo.Palplus.PalPlusApi.Task.CancellationTokenSource;
using Image = System.Drawing.Image;

namespace Telbezo.Palplus.LocalTerminal.Application.Screens
{
    /// <summary>
    /// Screen model for changing the tool 
    /// either manually or automatically dependend on the robot arm.
    /// </summary>
    public class ChangeToolManuallyScreenModel : WorkflowScreenModelBase
    {
        #region Fields

        /// <summary>
        /// The view compares property change names against this constant, so the setter and the
        /// view stay in step.
        /// </summary>
        public const string TeachingImageChanged = "TeachPicture";

        private static readonly NLog.Logger logger = NLog.LogManager.GetLogger(typeof(ChangeToolManuallyScreenModel).FullName);

        bool moveToHome = true;

        Image teachingImage;

        WorkflowAssistant workflowAssistant;

        string statusText;

        string titleDescription;

        IMachineObjectData tool;

        private MountUnmountTool activity;

        #endregion

        #region Constructors

        /// <summary>
        ///     Initializes a new instance of the <see cref="ChangeToolManuallyScreenModel" /> class.
        /// </summary>
        /// <param name="workflowBase">Workflow base instance.</param>
        /// <param name="statusText">The status text is the left side bar.</param>
        /// <param name="titleDescription">The description beneath the title.</param>
        /// <exception cref="System.ArgumentException">
        ///     statusText
        ///     or
        ///     titleDescription
        /// </exception>
        public ChangeToolManuallyScreenModel(ApplicationWorkflowBase workflowBase, string statusText, string titleDescription) : base(workflowBase)
        {
            // A null or empty status text or title description is rejected.
            if (string.IsNullOrEmpty(statusText)) throw new ArgumentException("statusText");
            if (string.IsNullOrEmpty(titleDescription)) throw new ArgumentException("titleDescription");

            // The move action is always visible. It can only run while the machine is idle or
            // waiting and no utility activity is running.
            MoveToEjectPositionUserAction = new GenericUserAction("MoveToEjectPosition",
                                                                  TerminalResources.MenuItem_Move,
                                                                  MoveToEjectPositionAndChangeToolManuallyAsync, 
                                                                  () => true,
                                                                  () => IsMachineIdleOrWaiting() &&
                                                                        !IsUtilityActivityRunning
            );

            // The next action also requires that no parameter is being edited.
            ActivateNextScreenUserAction = new GenericUserAction
            {
                Name = "Next",
                Text = TerminalResources.MenuItem_NextStep,
                ActionMethod = ExecuteNextPage,
                IsAvailableMethod = () => true,
                IsExecutableMethod = () => IsMachineIdleOrWaiting() && !IsUtilityActivityRunning && !IsInEditMode
            };

            this.statusText = statusText;
            this.titleDescription = titleDescription;
        }

        #endregion

        public IMachineObjectData Tool
        {
            get { return tool; }
            set { tool = value; }
        }

        public bool MoveToHome
        {
            get { return moveToHome; }
            set { moveToHome = value; }
        }

        public MountUnmountTool Activity
        {
            get { return activity; }
            set { activity = value; }
        }

        #region IScreenModel members

        /// <summary>
        ///     Gets called when the screen is deactivated.
        /// </summary>
        /// <param name="sender">Sender object.</param>
        /// <param name="e">Event arguments.</param>
        protected override void HandleScreenDeactivated(object sender, EventArgs e)
        {
        }

        /// <summary>
        ///     Gets called when the screen is created
        ///     but not shown until now.
        /// </summary>
        /// <param name="sender">Sender object.</param>
        /// <param name="e">Event arguments.</param>
        protected override void HandleScreenCreated(object sender, EventArgs e)
        {
            var controller = Controller;
            if (controller == null)
                return;

            // The token is linked to the controller token, so a controller-wide cancel also
            // reaches this screen's tasks. Without a controller no token is created here.
            CancellationToken = CancellationTokenSource.CreateLinkedTokenSource(controller.CancellationToken).Token;
        }

        /// <summary>
        ///     Gets called when the screen is shown.
        /// </summary>
        /// <param name="sender">Sender object.</param>
        /// <param name="e">Event arguments.</param>
        protected override void HandleScreenShown(object sender, EventArgs e)
        {
        }

        /// <summary>
        ///     Gets called when the screen has the focus.
        /// </summary>
        /// <param name="sender">Sender object.</param>
        /// <param name="e">Event arguments.</param>
        protected override void HandleScreenActivated(object sender, EventArgs e)
        {
            TerminalController controller = Controller;
            if (controller != null)
            {
                CanBeEdited = false;
                InfoText = TerminalResources.InfoText_ChangeToolManually;

                workflowAssistant = new WorkflowAssistant(controller.MachineServices.DataService, RobotArmModel);
                // Any arm model that is not an LSI model is cast to the RSI model to read its
                // eject position.
                var ejectPosition = robotArmModel is RobotArmLsiModel ? 
                    ((RobotArmLsiModel) robotArmModel).EjectPosition : ((RobotArmRsiModel)robotArmModel).EjectPosition;

                // If reading the head position throws, this default vector stays. The screen then
                // shows the move prompt unless the eject position happens to equal that default.
                var currentPosition = new Vector();
                try
                {
                    currentPosition = controller.MachineServices.ExecutionService.GetHeadPosition(RobotArmModel.GetRobotArm().GetReference());
                }
                catch (Exception)
                {
                    //Note: This means the head is unknown, i.e. not homed.
                }

                // Positions within this tolerance count as equal. Small differences in the
                // position read back then do not force the move prompt, and the change
                // instructions follow after the move task finishes.
                const double epsilon = 0.001;
                if (currentPosition.EpsilonEquals(ejectPosition, epsilon))
                {
                    MoveToEjectPositionAndChangeToolManuallyAsync();
                }
                else
                {
                    SetupMoveToEjectPositionView();
                }

                OnPropertyChanged(TitleChanged);
            }
        }

        #endregion

        #region User actions

        public override void HandleBothFunctionButtonsPressed()
        {
        }

        public override void HandleCancelRequested()
        {
            TerminalController controller = Controller;
            if (controller == null)
                return;

            // check if an utility activity is running
            if (IsUtilityActivityRunning || controller.IsMessageDialogActive)
            {
                // activity is running - cancel it
                CancellationToken.Source.Cancel();
                return;
            }

            // check if we are in edit mode
            if (IsInEditMode)
            {
                // Unlike back and home, cancelling in edit mode drops the edit and still closes
                // the workflow.
                OnPropertyChanged(ParameterEditCancelled);
            }

            // workflow must be cancelled - set states and cleanup.
            CleanupAndCloseWorkflowAsync(true);
        }

        public override string StatusText
        {
            get { return statusText; }
        }

        private void MoveToEjectPositionAndChangeToolManuallyAsync()
        {
            TerminalController controller = Controller;
            if (controller == null)
                return;

            try
            {
                // The mounted state is captured before the move starts, and the success handler
                // uses this value to choose the instruction text.
                var isToolMounted = robotArmModel.IsToolMounted;
                var scheduler = GetAppropriateExecutor(RobotArmModel);
                // The continuations are posted to the synchronization context of the calling
                // thread. Dialogs and view properties are therefore set on the thread that invoked
                // this method, which must have a synchronization context.
                var taskCompletionScheduler = TaskScheduler.FromCurrentSynchronizationContext();

                var moveToEjectPosTask = workflowAssistant.CreateMoveToEjectPositionTask(RobotArmModel.GetRobotArm().GetReference());
                // The continuations are attached before the task is started. Each handler skips
                // its work once cancellation has been requested, so cancelling never produces an
                // error dialog.
                moveToEjectPosTask.ContinueWith(new Continuation<IActivityResultData>
                {
                    OnFail = task =>
                    {
                        // do nothing if cancel request is in progress
                        if (CancellationToken.IsCancellationRequested)
                            return;

                        // show user the error
                        string errorMsg = task.GetLocalizedRuntimeError();
                        if (errorMsg != null)
                        {
                            ScreenHelper.ShowErrorDialog(controller.TerminalShell,
                                                         controller.DefaultDialogTitle,
                                                         errorMsg);
                        }
                    },
                    OnSucceed = task =>
                    {
                        // do nothing if cancel request is in progress
                        if (CancellationToken.IsCancellationRequested)
                            return;

                        SetupChangeToolManuallyView(isToolMounted);
                    },
                    OnTerminate = task =>
                    {
                        // do nothing
                    }
                }, taskCompletionScheduler);

                // enable asynchronous command execution 
                if (AcquireResource(RobotArmModel))
                {
                    moveToEjectPosTask.Start(scheduler);
                    // This refreshes the actions, because their executable state depends on
                    // whether a utility activity is running.
                    OnActionsChanged(EventArgs.Empty);
                }
                else
                {
                    // this case should never occur because screen changes are run exclusively
                    controller.AbortWorkflow();
                }
            }
            catch (PalException e)
            {
                // Any PalException raised while building or starting the task aborts the workflow
                // after logging.
                logger.ErrorException("An internal error occured: ", e);
                controller.AbortWorkflow();
            }
        }

        /// <summary>
        /// Sets up the TPTA to guide the user how to exchange the tool manually.
        /// </summary>
        private void SetupMoveToEjectPositionView()
        {
            TerminalController controller = Controller;
            if (controller != null)
            {
                // enable move button and execute action
                DefaultUserAction = MoveToEjectPositionUserAction;

                // set teaching picture
                TeachingImage = controller.ImageLocator.GetImageByName("MoveExchangePosition");
            }
        }

        /// <summary>
        /// Sets up the TPTA to guide the user how to exchange the tool manually.
        /// </summary>
        /// <param name="isToolMounted">If false only mounting is possible.</param>
        private void SetupChangeToolManuallyView(Boolean isToolMounted)
        {
            TerminalController controller = Controller;
            if (controller != null)
            {
                // RSI arms get text that depends on the activity. All other arms get one generic
                // syringe text.
                if (RobotArmModel is RobotArmRsiModel)
                {
                    TeachingImage = controller.ImageLocator.GetImageByName("ChangeToolRsi");
                    // An activity value without a case leaves the info text that was set when the
                    // screen was activated.
                    switch (activity)
                    {
                        case MountUnmountTool.Change:
                            //// Syringe can always be removed, therefore no different text possible here!
                            InfoText = isToolMounted
                                    ? TerminalResources.InfoText_ChangeToolManuallyBasic
                                    : TerminalResources.InfoText_MountToolManuallyBasic;
                            break;
                        case MountUnmountTool.Mount:
                            // When mounting a known tool, its name is inserted into the text,
                            // formatted with the invariant culture.
                            InfoText = tool != null
                                           ? string.Format(System.Globalization.CultureInfo.InvariantCulture,
                                                           TerminalResources.InfoText_MountDedicatedToolManuallyBasic,
                                                           tool.Name) : TerminalResources.InfoText_MountToolManuallyBasic;
                            break;
                        case MountUnmountTool.Unmount:
                            InfoText = TerminalResources.InfoText_UnmountToolManuallyBasic;
                            break;
                    }
                }
                else
                {
                    TeachingImage = controller.ImageLocator.GetImageByName("ChangeSyringeLsi");
                    InfoText = TerminalResources.InfoText_ChangeToolManuallySimple;
                }

                DefaultUserAction = ActivateNextScreenUserAction;
            }
        }

        /// <summary>
        ///     Controller that manages the basic home position of the robot/plunger.
        ///     This method is required because we cannot mount the syringe if the plunger is already mounted.
        /// </summary>
        private void MoveToHomeAndActivateNextPageAsync()
        {
            TerminalController controller = Controller;
            if (controller == null)
                return;

            try
            {
                var scheduler = GetAppropriateExecutor(RobotArmModel);
                var taskCompletionScheduler = TaskScheduler.FromCurrentSynchronizationContext();

                var moveHomeTask = workflowAssistant.CreateMoveToHomeTask();
                moveHomeTask.ContinueWith(new Continuation<IActivityResultData>
                {
                    OnRefuse = task =>
                    {
                        // Do not do anything. If user cancels, GoalReached is never fired.
                    },
                    OnFail = task =>
                    {
                        // do nothing if cancel request is in progress
                        if (CancellationToken.IsCancellationRequested)
                            return;

                        // show user the error
                        string errorMsg = task.GetLocalizedRuntimeError();
                        if (errorMsg != null)
                        {
                            ScreenHelper.ShowErrorDialog(controller.TerminalShell,
                                                         controller.DefaultDialogTitle,
                                                         errorMsg);
                        }
                    },
                    OnSucceed = task =>
                    {
                        // do nothing
                    },
                    OnTerminate = task =>
                    {
                        // On cancellation the workflow is aborted; after a failure the page stays
                        // with the error shown; otherwise the next screen is activated. The success
                        // handler itself does nothing.
                        if (CancellationToken.IsCancellationRequested)
                        {
                            controller.AbortWorkflow();
                        }
                        else if (!task.Failed)
                        {
                            // normal workflow - activate screen
                            controller.ActivateNextScreen();
                        }
                    }
                }, taskCompletionScheduler);

                // enable asynchronous command execution 
                if (AcquireResource(RobotArmModel))
                {
                    moveHomeTask.Start(scheduler);
                    OnActionsChanged(EventArgs.Empty);
                }
                else
                {
                    // this case should never occur because screen changes are run exclusively
                    controller.AbortWorkflow();
                }
            }
            catch (PalException e)
            {
                logger.ErrorException("An internal error occured: ", e);
                controller.AbortWorkflow();
            }
        }

        private void HomePlungerDriveAsync(Action nextAction)
        {
            TerminalController controller = Controller;
            if (controller == null)
                return;
      
            // Editing is switched off before the plunger drive is homed.
            CanBeEdited = false;

            try
            {
                var taskCompletionScheduler = TaskScheduler.FromCurrentSynchronizationContext();

                // The eject axis is homed before every way off this screen (next, back and home).
                // Only then does the caller's follow-up action run.
                var homeDriveTask = workflowAssistant.CreateHomeDriveUtilityTask(RobotArmModel.GetAxis(RobotAxis.Eject).GetReference());
                homeDriveTask.ContinueWith(new Continuation<IActivityResultData>
                {
                    OnFail = task =>
                    {
                        if (!CancellationToken.IsCancellationRequested)
                        {
                            // show interface to enable cleaning or refiling
                            string errorMsg = task.GetLocalizedRuntimeError();
                            if (errorMsg == null)
                            {
                                // If the task carries no localized error, the generic drive
                                // calibration message is shown instead.
                                ShowErrorMessage(MessagesKeys.MessageDriveCalibrationFailed);
                            }
                            else
                            {
                                ScreenHelper.ShowErrorDialog(controller.TerminalShell,
                                                            controller.DefaultDialogTitle,
                                                            errorMsg);
                            }
                        }
                    },
                    OnTerminate = task =>
                    {
                        // On cancellation the workflow is aborted and nextAction is skipped. A
                        // null nextAction is allowed and does nothing.
                        if (CancellationToken.IsCancellationRequested)
                        {
                            controller.AbortWorkflow();
                        }
                        else
                        {
                            //// proceed with next steps
                            if (nextAction != null) nextAction();
                        }
                    }
                }, taskCompletionScheduler);

                // enable asynchronous command execution 
                if (AcquireResource(RobotArmModel))
                {
                    homeDriveTask.Start(GetAppropriateExecutor(RobotArmModel));
                }
                else
                {
                    // this case should never occur because screen changes are run exclusively
                    ScreenHelper.ShowInfoDialog(controller.TerminalShell,
                                                controller.DefaultDialogTitle,
                                                ModelTranslations.FormatMessage(MessagesKeys.MessageRobotBusy));
                    controller.AbortWorkflow();
                }
            }
            catch (PalException e)
            {
                // A PalException here shows the no-robot-arm message and returns to the home
                // screen rather than aborting the workflow.
                logger.ErrorException("An internal error occured: ", e);
                ScreenHelper.ShowInfoDialog(controller.TerminalShell,
                                            controller.DefaultDialogTitle,
                                            ModelTranslations.FormatMessage(MessagesKeys.MessageNoRobotArm));
                controller.ActivateHomeScreen();
            }
        }

        public override void HandleBackButtonPressed()
        {
            TerminalController controller = Controller;
            if (controller == null)
                return;

            // While a utility activity runs, the back button is ignored rather than cancelling it.
            if (IsUtilityActivityRunning)
                return;

            // check if we are in edit mode
            if (IsInEditMode)
            {
                // In edit mode the back button only cancels the edit and keeps the screen open.
                OnPropertyChanged(ParameterEditCancelled);
                return;
            }

            // workflow must be cancelled - set states and cleanup.
            HomePlungerDriveAsync(() => CleanupAndCloseWorkflowAsync(true));
        }

        public override void HandleHomeButtonPressed()
        {
            TerminalController controller = Controller;
            if (controller == null)
                return;

            if (IsUtilityActivityRunning)
                return;

            // check if we are in edit mode
            if (IsInEditMode)
            {
                OnPropertyChanged(ParameterEditCancelled);
                return;
            }

            // After the plunger is homed, the screen continues with
            // RunMoveToHomeAndShowHomeScreenAsync.
            HomePlungerDriveAsync(RunMoveToHomeAndShowHomeScreenAsync);
        }

        public IUserAction ActivateNextScreenUserAction { get; private set; }

        public IUserAction MoveToEjectPositionUserAction { get; private set; }

        /// <summary>
        /// The image shown, why button is hidden.
        /// </summary>
        public Image TeachingImage
        {
            get { return teachingImage; }
            private set
            {
                // Every assignment raises the change notification, even when the same image is set
                // again.
                teachingImage = value;
                OnPropertyChanged(TeachingImageChanged);
            }
        }

        public override string TitleDescription
        {
            // The arm-specific suffix is appended to the description given to the constructor.
            get { return titleDescription + RobotArmSuffix; }
        }

        #endregion
        
        public override void ExecuteNextPage()
        {
            // The plunger drive is always homed first. With MoveToHome set, the arm is also moved
            // home before the next screen; otherwise the base next-page behaviour follows.
            if (moveToHome)
                HomePlungerDriveAsync(MoveToHomeAndActivateNextPageAsync);
            else
                HomePlungerDriveAsync(base.ExecuteNextPage);
        }
    }
}
