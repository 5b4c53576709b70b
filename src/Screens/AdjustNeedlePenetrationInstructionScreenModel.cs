/*
 * Handles the leaving of an instruction screen that is shown while the robot arm stands at a
 * rack's teach position. Cancel, back, home and the Exit action each build a leave-teach-position
 * task for the rack. Each attaches continuations on a scheduler taken from the current
 * synchronization context, and each starts the task only after acquiring the robot arm resource.
 * On success, every path calls HomePalDriveAsync, which homes the common axis for an RTC robot arm
 * and then calls CloseWorkflow. The two booleans that each path passes decide whether the home
 * screen is activated and whether the task status is marked closed.
 */
using System;
using Telbezo.Palplus.Base;
using Telbezo.Palplus.Base.Exceptions;
using Telbezo.Palplus.LocalTerminal.Application.Main;
using Telbezo.Palplus.LocalTerminal.Application.Utilities;
using Telbezo.Palplus.LocalTerminal.UIFramework;
using Telbezo.Palplus.LocalTerminal.UIFramework.Extensions;
using Telbezo.Palplus.PalPlusApi;
using Telbezo.Palplus.PalPlusApi.Task;
using Telbezo.Palplus.PalPlusObjects.MachineObjects;
using Telbezo.Palplus.Resources;

namespace Telbezo.Palplus.LocalTerminal.Application.Screens
{
    /// <summary>
    /// Represents the screen model for a screen explaining the adjustment of drilling depth of the r-axis.
    /// </summary>
    public class AdjustNeedlePenetrationInstructionScreenModel : InstructionScreenModelBase
    {
        private static readonly NLog.Logger logger = NLog.LogManager.GetLogger(typeof(AdjustNeedlePenetrationInstructionScreenModel).FullName);
        /// <summary>
        /// Rack whose teach position is left before the workflow closes; it is set once in the
        /// constructor and is never null.
        /// </summary>
        private readonly Rack rack;

        /// <summary>
        /// Initializes a new instance of the <see cref="AdjustNeedlePenetrationInstructionScreenModel"/> class.
        /// </summary>
        /// <param name="screenWorkflowBase">The workflow associated with this screen.</param>
        /// <param name="statusText">An optional status text.</param>
        /// <param name="titleDescription">A text describing the purpose of this screen, for instance 'Remove sample tray'.</param>
        /// <param name="rack">The rack.</param>
        public AdjustNeedlePenetrationInstructionScreenModel(ApplicationWorkflowBase screenWorkflowBase, string statusText, string titleDescription, Rack rack)
            : base(screenWorkflowBase, titleDescription, statusText)
        {
            if (rack == null) { throw new ArgumentNullException("rack"); }
            this.rack = rack;

            // Exit is always available but is executable only while the machine is idle or waiting
            // and no utility activity is running.
            this.ExitWorkflowUserAction = new GenericUserAction
            {
                Name = "Exit",
                Text = TerminalResources.MenuItem_Ok,
                ActionMethod = this.ExecuteCloseWorkflowUserActionAsync,
                IsAvailableMethod = () => { return true; },
                IsExecutableMethod = () => { return this.IsMachineIdleOrWaiting() && !this.IsUtilityActivityRunning; },
            };
        }

        /// <inheritdoc />
        public override void HandleCancelRequested()
        {
            var controller = Controller;
            if (controller == null) { return; }
            // Cancel is ignored while a utility activity runs or a message dialog is active; back
            // and home check only the activity.
            if (this.IsUtilityActivityRunning || controller.IsMessageDialogActive) { return; }

            try
            {
                // Continuations are scheduled on the synchronization context that is current when
                // this handler runs.
                var scheduler = TaskScheduler.FromCurrentSynchronizationContext();
                var task = this.WorkflowAssistant.CreateLeaveTeachPositionTask(this.rack.GetReference(), true, true);

                // The continuation is attached before Start so its handlers are in place however
                // fast the task ends; success passes (true, false), which shows the home screen
                // without marking the task closed.
                task.ContinueWith(new Continuation
                {
                    OnFail = (t) => { controller.AbortWorkflow(); },
                    OnSucceed = (t) => this.HomePalDriveAsync(true, false) }, scheduler);

                // If the robot arm cannot be acquired, the task is never started and the workflow
                // is aborted at once.
                if (this.AcquireResource(this.RobotArmModel))
                {
                    task.Start(this.GetAppropriateExecutor(this.RobotArmModel));
                    // Raised after starting so that bound actions, such as Exit with its
                    // IsUtilityActivityRunning check, re-evaluate whether they can execute.
                    this.OnActionsChanged(EventArgs.Empty);
                }
                else
                {
                    controller.AbortWorkflow();
                }
            }
            catch (PalException ex)
            {
                // A PalException from creating or starting the task ends in the same abort as a
                // failed task.
                logger.ErrorException("An internal error occured: ", ex);
                controller.AbortWorkflow();
            }
        }

        /// <inheritdoc />
        public override void HandleBackButtonPressed()
        {
            var controller = Controller;
            if (controller == null) { return; }
            if (this.IsUtilityActivityRunning) { return; }

            try
            {
                var scheduler = TaskScheduler.FromCurrentSynchronizationContext();
                var task = this.WorkflowAssistant.CreateLeaveTeachPositionTask(this.rack.GetReference(), true, true);

                // Back differs from cancel only in the success flags: (false, false) closes the
                // workflow without showing the home screen and leaves the task not closed.
                task.ContinueWith(new Continuation
                {
                    OnFail = (t) => { controller.AbortWorkflow(); },
                    OnSucceed = (t) => this.HomePalDriveAsync(false, false) }, scheduler);

                if (this.AcquireResource(this.RobotArmModel))
                {
                    task.Start(this.GetAppropriateExecutor(this.RobotArmModel));
                    this.OnActionsChanged(EventArgs.Empty);
                }
                else
                {
                    controller.AbortWorkflow();
                }
            }
            catch (PalException ex)
            {
                logger.ErrorException("An internal error occured: ", ex);
                controller.AbortWorkflow();
            }
        }

        /// <inheritdoc />
        public override void HandleHomeButtonPressed()
        {
            var controller = Controller;
            if (controller == null) { return; }
            if (this.IsUtilityActivityRunning) { return; }

            try
            {
                var scheduler = TaskScheduler.FromCurrentSynchronizationContext();
                var task = this.WorkflowAssistant.CreateLeaveTeachPositionTask(this.rack.GetReference(), true, true);

                // Here a failure leads to the home screen instead of an abort; success passes
                // (true, true), so the task is marked closed and then the home screen is
                // activated.
                task.ContinueWith(new Continuation
                {
                    OnFail = (t) => { controller.ActivateHomeScreen(); },
                    OnSucceed = (t) => this.HomePalDriveAsync(true, true) }, scheduler);

                if (this.AcquireResource(this.RobotArmModel))
                {
                    task.Start(controller.GetAppropriateExecutor(this.RobotArmModel));
                    this.OnActionsChanged(EventArgs.Empty);
                }
                else
                {
                    controller.ActivateHomeScreen();
                }
            }
            catch (PalException ex)
            {
                logger.ErrorException("An internal error occured: ", ex);
                controller.ActivateHomeScreen();
            }
        }

        /// <summary>
        /// Action method of the Exit action. Success passes (false, true): the task is marked
        /// closed and the home screen is not activated. On failure, any localized runtime error is
        /// shown before the workflow is closed.
        /// </summary>
        protected void ExecuteCloseWorkflowUserActionAsync()
        {
            var controller = Controller;
            if (controller == null) { return; }

            try
            {
                var scheduler = TaskScheduler.FromCurrentSynchronizationContext();
                var task = this.WorkflowAssistant.CreateLeaveTeachPositionTask(this.rack.GetReference(), true, true);

                task.ContinueWith(new Continuation<IActivityResultData>
                {
                    OnFail = (failedTask) => {
                        var errorMessage = failedTask.GetLocalizedRuntimeError();
                        if (errorMessage != null)
                        {
                            ScreenHelper.ShowErrorDialog(controller.TerminalShell, controller.DefaultDialogTitle, errorMessage);
                        }

                        controller.CloseWorkflow(new TaskListScreenModel.TaskStatus { IsClosed = true }, false);
                    },
                    OnSucceed = (t) => this.HomePalDriveAsync(false, true) }, scheduler);

                if (this.AcquireResource(this.RobotArmModel))
                {
                    task.Start(controller.GetAppropriateExecutor(this.RobotArmModel));
                    this.OnActionsChanged(EventArgs.Empty);
                }
                else
                {
                    // Resource and exception failures still close with IsClosed set, but pass true
                    // as the second argument, unlike the failed-task handler.
                    controller.CloseWorkflow(new TaskListScreenModel.TaskStatus { IsClosed = true }, true);
                }
            }
            catch (PalException ex)
            {
                logger.ErrorException("An internal error occured: ", ex);
                controller.CloseWorkflow(new TaskListScreenModel.TaskStatus { IsClosed = true }, true);
            }
        }

        /// <summary>
        /// Only a RobotArmRtcModel gets a home drive of its common axis first; other arms close at
        /// once. Both flags are forwarded unchanged to CloseWorkflow.
        /// </summary>
        private void HomePalDriveAsync(bool showHomeScreen, bool isClosed)
        {
            var controller = this.Controller;
            if (controller == null) { return; }

            if (this.RobotArmModel is RobotArmRtcModel)
            {
                try
                {
                    var rAxis = this.RobotArmModel.GetAxis(RobotAxis.Common);

                    var scheduler = TaskScheduler.FromCurrentSynchronizationContext();
                    var task = this.WorkflowAssistant.CreateHomeDriveUtilityTask(rAxis.GetReference());

                    // Only OnTerminate is set, so the workflow closes with the caller's flags
                    // whether homing succeeds or fails.
                    task.ContinueWith(new Continuation<IActivityResultData>
                    {
                        OnTerminate = (t) => { this.CloseWorkflow(showHomeScreen, isClosed); },
                    }, scheduler);

                    // The arm is acquired again for the home drive; if that fails, the user is
                    // told the robot is busy and the home screen is shown without closing the
                    // workflow here.
                    if (this.AcquireResource(this.RobotArmModel))
                    {
                        task.Start(this.GetAppropriateExecutor(this.RobotArmModel));
                    }
                    else
                    {
                        ScreenHelper.ShowInfoDialog(controller.TerminalShell, controller.DefaultDialogTitle, ModelTranslations.FormatMessage(MessagesKeys.MessageRobotBusy));
                        controller.ActivateHomeScreen();
                    }
                }
                catch (PalException ex)
                {
                    // An exception while setting up the home drive still closes the workflow with
                    // the caller's flags.
                    logger.ErrorException("Could not home needle guide drive.", ex);
                    this.CloseWorkflow(showHomeScreen, isClosed);
                }
            }
            else
            {
                this.CloseWorkflow(showHomeScreen, isClosed);
            }
        }

        /// <summary>
        /// Closes with IsClosed taken from the caller and false as the second argument. For
        /// example, the home path's (true, true) closes with IsClosed true and then activates the
        /// home screen.
        /// </summary>
        private void CloseWorkflow(bool showHomeScreen, bool isClosed)
        {
            var controller = this.Controller;
            if (controller == null) { return; }

            controller.CloseWorkflow(new TaskListScreenModel.TaskStatus { IsClosed = isClosed }, false);

            // The home screen is activated only after the close call, never instead of it.
            if (showHomeScreen) { controller.ActivateHomeScreen(); }
        }
    }
}
