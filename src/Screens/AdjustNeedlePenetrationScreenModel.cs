using System;
using System.Drawing;
using System.Reflection;
using System.Threading;
using NLog;
using Telbezo.Palplus.Base;
using Telbezo.Palplus.Base.Exceptions;
using Telbezo.Palplus.Base.ParameterFramework;
using Telbezo.Palplus.Base.Units;
using Telbezo.Palplus.LocalTerminal.Application.Main;
using Telbezo.Palplus.LocalTerminal.Application.Utilities;
using Telbezo.Palplus.LocalTerminal.UIFramework;
using Telbezo.Palplus.PalPlusApi;
using Telbezo.Palplus.PalPlusApi.Task;
using Telbezo.Palplus.PalPlusObjects.MachineObjects;
using CancellationToken = Telbezo.Palplus.PalPlusApi.Task.CancellationToken;
using CancellationTokenSource = Telbezo.Palplus.PalPlusApi.Task.CancellationTokenSource;
using Resources = Telbezo.Palplus.Resources;

namespace Telbezo.Palplus.LocalTerminal.Application.Screens
{
    public class AdjustNeedlePenetrationScreenModel : WorkflowScreenModelBase
    {
        #region fields

        /// <summary>
        /// Property-name for change of 'TeachingImage'
        /// </summary>
        public const string PenetrationImageChanged = "ImageChanged";

        /// <summary>
        /// Property-name for change of 'PenetrationDepth'
        /// </summary>
        public const string PenetrationDepthChanged = "PenetrationDepth";

        /// <summary>
        /// Logging agent
        /// </summary>
        private static readonly Logger logger = LogManager.GetLogger(
            MethodBase.GetCurrentMethod().DeclaringType.FullName);

        /// <summary>
        /// Default granularity for PenetrationDepth
        /// </summary>
        private static readonly Quantity DefaultAdjustmentGranularity = new Quantity(0.5, "mm");

        /// <summary>
        /// State of teaching-mode
        /// </summary>
        private bool inTeachingMode;

        /// <summary>
        /// Backing key for 'PenetrationDepthDescription'
        /// </summary>
        private IParameterDescription penetrationDepthDescription;

        /// <summary>
        /// Backing key for 'Rack'
        /// </summary>
        private readonly Rack rack;

        /// <summary>
        /// Backing key for 'TeachingImage'
        /// </summary>
        private Image teachingImage;

        /// <summary>
        /// Object to manage Scheduler-operations
        /// </summary>
        private WorkflowAssistant workflowAssistant;

        /// <summary>
        /// Reference-position for 'Z'-axis
        /// </summary>
        private double checkPenetrationZPosition;

        /// <summary>
        /// Timer to retain position of Z-axis during teach-mode
        /// </summary>
        private Timer retentionTimer;

        #endregion

        #region constructor

        public AdjustNeedlePenetrationScreenModel(ApplicationWorkflowBase workflowBase, Rack rack)
            : base(workflowBase)
        {
            if (rack == null)
            {
                throw new ArgumentNullException("rack");
            }

            this.rack = rack;

            // User could set a invalid value
            PenetrationDepth = new Quantity(0, "m");

            #region MoveToVialUserAction

            {
                // Create parameters for 'Needle Penetration Depth'
                var minPenetrationDepth = new Quantity(0.0, "cm");
                var maxPenetrationDepth = new Quantity(10.0, "cm");
                Quantity incrementValue = DefaultAdjustmentGranularity;
                // The constructor range (0–10 cm) only lets the description exist before
                // activation; HandleScreenActivated replaces it with limits from the vial and
                // tool.
                CreateParameterDescription(minPenetrationDepth.ValueSI, maxPenetrationDepth.ValueSI, incrementValue.ValueSI);

                MoveToVialUserAction = new GenericUserAction("MoveToVial", Telbezo.Palplus.Resources.TerminalResources.MenuItem_Move,
                                                             () => { ExecuteMoveToVialAsync(); },
                                                             () => true, // UI-visibility
                                                             () =>
                                                             {
                                                                 return IsMachineIdleOrWaiting() &&
                                                                        (!IsUtilityActivityRunning);
                                                             } // UI-enabled
                    );
            }

            #endregion

            #region ActivateNextScreenUserAction

            {
                ActivateNextScreenUserAction = new GenericUserAction
                {
                    Name = "Next",
                    Text = Telbezo.Palplus.Resources.TerminalResources.MenuItem_NextStep,
                    ActionMethod = () => { ExecuteNextPage(); },
                    IsAvailableMethod = () => true, // UI-visibility
                    IsExecutableMethod = () => // UI-enabled
                                         IsMachineIdleOrWaiting() &&
                                         (!IsUtilityActivityRunning) &&
                                         (!IsInEditMode)
                };
            }

            #endregion
        }

        #endregion

        #region event-handling

        /// <summary>
        /// Handle the ScreenDeactivated-event - kill the retention-timer
        /// </summary>
        /// <param name="sender">Event sender</param>
        /// <param name="e">Event args</param>
        protected override void HandleScreenDeactivated(object sender, EventArgs e)
        {
            // The timer is disposed and cleared under the callbacks' lock, so no callback moves the
            // arm after the screen leaves, and the next AdjustNeedlePenetration builds a new one.
            lock (this)
            {
                if (retentionTimer != null)
                {
                    retentionTimer.Dispose();
                    retentionTimer = null;
                }
            }
        }

        /// <summary>
        /// Handle the ScreenCreated-event
        /// </summary>
        /// <param name="sender">Event sender</param>
        /// <param name="e">Event args</param>
        protected override void HandleScreenCreated(object sender, EventArgs e)
        {
            TerminalController controller = Controller;
            if (controller == null)
            {
                return;
            }

            // Combine the application's CancellationToken with our own
            CancellationToken = CancellationTokenSource.CreateLinkedTokenSource(
                    new CancellationToken[] { controller.CancellationToken }).Token;

            try
            {
                // If the index lookup fails with a PalException, the info text shows "0"; a
                // missing rack type yields "-1" instead.
                PenetrationItemIndex = Convert.ToString(Index);
            }
            catch (PalException exc)
            {
                logger.ErrorException(@"Could not retrieve PenetrationItemIndex", exc);
                PenetrationItemIndex = "0";
            }
        }

        /// <summary>
        /// Handle the ScreenShown-event
        /// </summary>
        /// <param name="sender">Event sender</param>
        /// <param name="e">Event args</param>
        protected override void HandleScreenShown(object sender, EventArgs e)
        {
        }

        /// <summary>
        /// Handle the ScreenActivated-event
        /// </summary>
        /// <param name="sender">Event sender</param>
        /// <param name="e">Event args</param>
        protected override void HandleScreenActivated(object sender, EventArgs e)
        {
            TerminalController controller = Controller;
            if (controller == null)
            {
                return;
            }

            #region variable initialization

            // Setup screen accordingly
            InfoText = string.Format(Telbezo.Palplus.Resources.TerminalResources.InfoText_AdjustPenetrationDepthScreen2, PenetrationItemIndex);

            // Setup additional members so Scheduler-actions could be utilized
            workflowAssistant = new WorkflowAssistant(controller.MachineServices.DataService,
                                                      RobotArmModel);

            // Deactivate image
            TeachingImage = null;

            DefaultUserAction = MoveToVialUserAction;

            #endregion

            // Load image for vial type
            TeachingImage = controller.ImageLocator.GetImageByName("NeedlePenetrationAdjustment");

            #region parameter-descriptions

            try
            {
                if (IsSPMEToolMounted)
                {
                    // Create parameters for 'Needle Penetration Depth'
                    var minPenetrationDepth = FiberPenetrationDepthMin;
                    // The upper limit is the smaller of the vial limit and the fiber-tool limit,
                    // so neither the vial nor the tool can be exceeded.
                    var maxPenetrationDepth = (VialPenetrationDepthMax < FiberPenetrationDepthMax ? VialPenetrationDepthMax : FiberPenetrationDepthMax);
                    var incrementValue = DefaultAdjustmentGranularity;
                    CreateParameterDescription(minPenetrationDepth.ValueSI, maxPenetrationDepth.ValueSI, incrementValue.ValueSI);
                    PenetrationDepth = minPenetrationDepth;
                }
                else
                {
                    // Create parameters for 'Needle Penetration Depth'
                    var minPenetrationDepth = new Quantity(0.0, "mm");
                    // The upper limit is the smaller of the vial limit and the syringe/needle
                    // limit. When either lookup fails it yields 0 mm, which collapses the range to
                    // 0..0.
                    var maxPenetrationDepth = (VialPenetrationDepthMax < NeedlePenetrationDepthMax ? VialPenetrationDepthMax : NeedlePenetrationDepthMax);
                    var incrementValue = DefaultAdjustmentGranularity;
                    CreateParameterDescription(minPenetrationDepth.ValueSI, maxPenetrationDepth.ValueSI, incrementValue.ValueSI);
                    // The depth is reset to 0 mm so the value set by the constructor does not
                    // carry into the new range.
                    PenetrationDepth = new Quantity(0.0, "mm"); // overriding the one set while constructing: bug 5755
                }
            }
            catch (PalException exc)
            {
                logger.WarnException(@"'HandleScreenActivated' error occured", exc);
            }
            // Editing stays locked until the move to the vial succeeds; the OnSucceed continuation
            // of ExecuteMoveToVialAsync re-enables it.
            CanBeEdited = false;

            OnPropertyChanged(TitleChanged);

            #endregion
        }

        /// <summary>
        /// Handle pressing of both function-buttons
        /// </summary>
        public override void HandleBothFunctionButtonsPressed()
        {
        }

        /// <summary>
        /// Handle pressing of 'Cancel'-button
        /// </summary>
        public override void HandleCancelRequested()
        {
            TerminalController controller = Controller;
            if (controller == null)
            {
                return;
            }

            // If currently a longer running activity is taking place ...
            if (IsUtilityActivityRunning || controller.IsMessageDialogActive)
            {
                CancellationToken.Source.Cancel();
                return;
            }

            // An open edit is cancelled first, and the position is then left in the same call.
            if (IsInEditMode)
            {
                OnPropertyChanged(ParameterEditCancelled);
            }

            LeavePenetrationPositionAsync(false);
        }

        /// <summary>
        /// Gets the description of the status to be presented in the bottom status bar
        /// </summary>
        public override string StatusText
        {
            get { return Telbezo.Palplus.Resources.TerminalResources.StatusText_AdjustPenetrationDepthScreen; }
        }

        /// <summary>
        /// Handle pressing of 'Back'-button
        /// </summary>
        public override void HandleBackButtonPressed()
        {
            TerminalController controller = Controller;
            if (controller == null)
            {
                return;
            }

            // If currently a longer running activity is taking place ...
            if (IsUtilityActivityRunning)
            {
                return;
            }

            // Back and Home only end the edit and stay on the screen; a second press is needed to
            // leave.
            if (IsInEditMode)
            {
                OnPropertyChanged(ParameterEditCancelled);
                return;
            }

            LeavePenetrationPositionAsync(false);
        }

        /// <summary>
        /// Handle pressing of 'xHome'-button
        /// </summary>
        public override void HandleHomeButtonPressed()
        {
            TerminalController controller = Controller;
            if (controller == null)
            {
                return;
            }

            // If currently a longer running activity is taking place ...
            if (IsUtilityActivityRunning)
            {
                return;
            }

            if (IsInEditMode)
            {
                OnPropertyChanged(ParameterEditCancelled);
                return;
            }

            LeavePenetrationPositionAsync(true);
        }

        #endregion

        #region public properties

        /// <summary>
        /// Scheduler-action 'ActivateNextScreen'
        /// </summary>
        public IUserAction ActivateNextScreenUserAction { get; private set; }

        /// <summary>
        /// Exposes backing key for property 'Rack'
        /// </summary>
        public IMachineObjectData Rack
        {
            get { return rack; }
        }

        /// <summary>
        /// Scheduler-action 'MoveToVial'
        /// </summary>
        public IUserAction MoveToVialUserAction { get; private set; }

        /// <summary>
        /// Gets name for the 'Penetration Depth' parameter
        /// </summary>
        public string PenetrationDepthFieldName
        {
            get { return penetrationDepthDescription.DisplayName; }
        }

        /// <summary>
        /// Penetration depth
        /// </summary>
        public Quantity PenetrationDepth { get; set; }

        /// <summary>
        /// Description of backing key for property 'PenetrationDepth'
        /// </summary>
        public IParameterDescription PenetrationDepthDescription
        {
            get { return penetrationDepthDescription; }
        }

        /// <summary>
        /// Teaching image
        /// </summary>
        public Image TeachingImage
        {
            get { return teachingImage; }
            private set
            {
                teachingImage = value;
                OnPropertyChanged(PenetrationImageChanged);
            }
        }

        #endregion

        #region parameter-edit handling

        /// <summary>
        /// Initiate the process of changing 'PenetrationDepth'
        /// </summary>
        public void StartEditingPosition()
        {
            TerminalController controller = Controller;
            if (controller == null)
            {
                return;
            }

            try
            {
                // Save the current Z-position
                checkPenetrationZPosition = ActualZPosition;
                // Subtracting the current depth turns the measured Z into a depth-zero reference,
                // so the timer callback can add any later depth to it. Example: Z 0.050 m at depth
                // 0.010 m gives reference 0.040 m.
                checkPenetrationZPosition -= PenetrationDepth.ValueSI;

                if (!IsSPMEToolMounted)
                {
                    // Touch-up teaching mode is only entered for needle tools; the fiber tool
                    // moves through scheduler tasks instead, so it needs no direct Z control.
                    inTeachingMode = EnterTeachingMode(TeachingMode.Touchup, RobotArmModel.GetRobotArm().GetReference());
                }
                OnPropertyChanged(PenetrationDepthChanged);
            }
            catch (PalException exc)
            {
                logger.Error(@"Error while starting to edit value. Exception: {0}", exc.Message);
                ShowErrorMessage(Telbezo.Palplus.Resources.MessagesKeys.MessageStartEditingPositionFailed);
                // This rolls back teaching mode if entering succeeded before the failure.
                EndEditingPosition(false);
            }
            finally
            {
                OnActionsChanged(EventArgs.Empty);
            }
        }

        /// <summary>
        /// Terminate the process of changing 'PenetrationDepth'
        /// </summary>
        /// <param name="save">
        /// If 'true' then the new value is permanently stored,
        ///         'false' enforces a rollback to the last persistent value
        /// </param>
        public void EndEditingPosition(bool save)
        {
            TerminalController controller = Controller;
            if (controller == null)
            {
                return;
            }

            if (inTeachingMode)
            {
                // The flag stays set when leaving fails, so a later EndEditingPosition or
                // LeavePenetrationPositionAsync can try again.
                inTeachingMode = !LeaveTeachingMode(RobotArmModel.GetRobotArm().GetReference());
            }

            OnActionsChanged(EventArgs.Empty);
        }

        /// <summary>
        /// Adjust the position in Z of needle according to the entered value
        /// </summary>
        public void AdjustNeedlePenetration()
        {
            TerminalController controller = Controller;
            if (controller == null)
            {
                return;
            }

            try
            {
                TimerCallback action = null;

                if (IsSPMEToolMounted)
                {
                    action = state =>
                    {
                        try
                        {
                            // Timer state is changed only under this lock, so the callback and
                            // AdjustNeedlePenetration do not race on the same timer.
                            lock (this)
                            {
                                // The timer is stopped before the move so a slow move cannot
                                // overlap the next tick; for the fiber tool it is never restarted
                                // here, so each call to AdjustNeedlePenetration drives one move.
                                retentionTimer.Change(Timeout.Infinite, Timeout.Infinite);
                            }

                            Task<IActivityResultData> spmeTask = workflowAssistant.CreateSpmeCheckFiberExposureTask(
                                    rack.GetReference(),
                                    Index,
                                    (PenetrationDepth > FiberPenetrationDepthMin) ? PenetrationDepth : (FiberPenetrationDepthMin + new Quantity(0.001, "mm")));

                            // Acquire resource ...
                            if (!AcquireResource(RobotArmModel))
                            {
                                return;
                            }

                            // ... for starting the next action
                            spmeTask.Start(GetAppropriateExecutor(RobotArmModel));
                            // This blocks the timer thread-pool thread until the fiber task ends,
                            // so failures can be logged here.
                            spmeTask.Wait();
                            if (spmeTask.Failed)
                            {
                                throw new PalOperationFailedException("Activity 'SpmeCheckFiberExposure' failed!");
                            }
                        }
                        catch (Exception exc)
                        {
                            logger.ErrorException(@"Retention-timer callback: Error encountered!", exc);
                        }
                    };
                }
                else
                {
                    action = state =>
                    {
                        lock (this)
                        {
                            // A callback that runs after the screen left finds no timer and does
                            // not move.
                            if (retentionTimer == null)
                            {
                                return;
                            }

                            // The timer is stopped before moving so ticks cannot pile up while the
                            // move runs; it is only restarted below if the target was not reached.
                            retentionTimer.Change(Timeout.Infinite, Timeout.Infinite);
                        }

                        // Target Z is the reference position from StartEditingPosition plus the
                        // edited depth, so the needle follows every edit. Example: arm at 0.050 m
                        // when editing started with depth 0.010 m gives reference 0.040 m; editing
                        // to 0.015 m targets 0.055 m.
                        var timerZPosition = new Quantity(checkPenetrationZPosition + PenetrationDepth.ValueSI,
                                PenetrationDepth.Unit.SIUnit);
                        try
                        {
                            // Touch-up mode is required before Z can be moved directly; without it
                            // the move is skipped and only logged.
                            if (!inTeachingMode)
                            {
                                throw new PalOperationFailedException("PAL isn't in the correct mode of operation!");
                            }

                            // RTC arms move Z together with the S axis; the other arms move Z
                            // alone.
                            if (IsRtc)
                            {
                                controller.MachineServices.ExecutionService.MoveToPositionSynchronized(ClientId,
                                    RobotArmModel.GetRobotArm().GetReference(),
                                                RobotAxis.Z,
                                                RobotAxis.S,
                                                RobotPart.NeedleTipout,
                                                timerZPosition);
                            }
                            else
                            {
                                controller.MachineServices.ExecutionService.MoveToPosition(ClientId,
                                    RobotArmModel.GetRobotArm().GetReference(),
                                                RobotAxis.Z,
                                                RobotPart.NeedleTipout,
                                                timerZPosition,
                                                true);
                            }
                        }
                        catch (Exception exc)
                        {
                            logger.ErrorException(@"Retention-timer callback: Error encountered!", exc);
                        }

                        // The timer is re-armed only while the arm is still at least one
                        // granularity step (0.5 mm) away from the target. Once within it,
                        // retention stops until the next call to AdjustNeedlePenetration.
                        // A failed read of Z is logged like a failed move.
                        try
                        {
                            if (Math.Abs(timerZPosition.ValueSI - ActualZPosition) >= DefaultAdjustmentGranularity.ValueSI)
                            {
                                lock (this)
                                {
                                    if (retentionTimer != null)
                                    {
                                        retentionTimer.Change(1000, 1000);
                                    }
                                }
                            }
                        }
                        catch (Exception exc)
                        {
                            logger.ErrorException(@"Retention-timer callback: Error encountered!", exc);
                        }
                    };
                }

                lock (this)
                {
                    // A single timer is kept per screen. An existing timer is stopped and
                    // restarted with the same 1 s period; the callback it was created with is
                    // kept, so the new action built above is not used for an existing timer.
                    if (retentionTimer == null)
                    {
                        retentionTimer = new Timer(action, this, 1000, 1000);
                    }
                    else
                    {
                        retentionTimer.Change(Timeout.Infinite, Timeout.Infinite);
                    }
                    // Both branches end with a 1 s due time and a 1 s period, so the first move
                    // happens one second after the call.
                    retentionTimer.Change(1000, 1000);
                }
            }
            catch (PalException exc)
            {
                logger.ErrorException(@"An unexpected error occured: ", exc);
            }
        }

        #endregion

        #region public properties

        /// <summary>
        /// Gets description of title
        /// </summary>
        public override string TitleDescription
        {
            get { return Telbezo.Palplus.Resources.TerminalResources.TitleDescription_AdjustNeedlePenetration; }
        }

        /// <summary>
        /// Backing key for ... 'PenetrationItemIndex'
        /// </summary>
        private String PenetrationItemIndex { get; set; }

        #endregion

        #region helper

        /// <summary>
        /// Creates new description for 'PenetrationDepth'
        /// </summary>
        /// <param name="minValue">Min-value</param>
        /// <param name="maxValue">Max-value</param>
        /// <param name="incrementValue">Increment-value</param>
        private void CreateParameterDescription(double minValue, double maxValue, double incrementValue)
        {
            var factory = new ParameterFactory<double>
            {
                DisplayName = Telbezo.Palplus.Resources.TerminalResources.FieldName_PenetrationDepth,
                Unit = UnitPool.GetUnit("mm", 4),
                IncrementValue = incrementValue,
                DefaultValue = minValue,
                MinValue = minValue,
                MaxValue = maxValue,
            };
            penetrationDepthDescription = factory.Create(PenetrationDepthChanged);

            OnPropertyChanged(PenetrationDepthChanged);
        }

        /// <summary>
        /// Move to next position - task is started async.
        /// </summary>
        public void ExecuteMoveToVialAsync()
        {
            TerminalController controller = Controller;
            if (controller == null)
            {
                return;
            }

            try
            {
                // What kind of executor do we need?
                ActivityTaskScheduler executor = GetAppropriateExecutor(RobotArmModel);
                // This is captured on the calling UI thread, so the continuations can touch screen
                // properties and dialogs.
                TaskScheduler taskCompletionScheduler = TaskScheduler.FromCurrentSynchronizationContext();

                Task<IActivityResultData> task = null;
                if (IsSPMEToolMounted)
                {
                    task = workflowAssistant.CreateSpmeCheckFiberExposureTask(
                            rack.GetReference(),
                            Index,
                            (PenetrationDepth > FiberPenetrationDepthMin) ? PenetrationDepth : (FiberPenetrationDepthMin + new Quantity(0.001, "mm")));
                }
                else
                {
                    task = workflowAssistant.CreateCheckPenetrationPositionTask(Rack.GetReference());
                }

                task.ContinueWith(new Continuation<IActivityResultData>
                {
                    OnFail = delegate(Task<IActivityResultData> t)
                    {
                        string faultMessage = t.GetLocalizedRuntimeError();
                        if (faultMessage != null)
                        {
                            ScreenHelper.ShowErrorDialog(controller.TerminalShell, controller.DefaultDialogTitle, faultMessage);
                        }
                    },
                    OnSucceed = delegate(Task<IActivityResultData> t)
                    {
                        // Update view and allow entering of new values
                        InfoText = Telbezo.Palplus.Resources.TerminalResources.InfoText_AdjustPenetrationDepthScreen1;
                        DefaultUserAction = ActivateNextScreenUserAction;
                        CanBeEdited = true;
                    },
                    OnTerminate = delegate(Task<IActivityResultData> t)
                    {
                        // The position is left only if the run was cancelled; a plain failure just
                        // shows the error and stays on the screen.
                        if (CancellationToken.IsCancellationRequested)
                        {
                            CanBeEdited = false;
                            LeavePenetrationPositionAsync(false);
                        }
                    }
                }, taskCompletionScheduler);

                // Without the arm resource the task is never started and the whole workflow is
                // aborted.
                if (AcquireResource(RobotArmModel))
                {
                    // start the next action
                    task.Start(executor);
                    OnActionsChanged(EventArgs.Empty);
                }
                else
                {
                    controller.AbortWorkflow();
                }
            }
            catch (PalException exc)
            {
                logger.ErrorException(@"An internal error occured: ", exc);
                controller.AbortWorkflow();
            }
        }

        /// <summary>
        /// Leaves the penetration position by moving the machine object away from its teach position - task is started async.
        /// </summary>
        /// <param name="showHomeScreen">Show 'HomeScreen' when leaving the position (valid for RTC only)</param>
        private void LeavePenetrationPositionAsync(Boolean showHomeScreen)
        {
            TerminalController controller = Controller;
            if (controller == null)
            {
                return;
            }

            // Only RSI and LSI arms retract the needle by an explicit Z move before the leave
            // task. Teaching mode is re-entered if needed, because the direct move requires it.
            if (IsRsi || IsLsi)
            {
                // retract needle from hardware before leaving teaching-mode
                if (!IsSPMEToolMounted)
                {
                    try
                    {
                        if (!inTeachingMode)
                        {
                            inTeachingMode = EnterTeachingMode(TeachingMode.Touchup, RobotArmModel.GetRobotArm().GetReference());
                        }

                        if (!inTeachingMode)
                        {
                            throw new PalOperationFailedException("Entering teaching-mode failed!");
                        }

                        // The needle is moved up by the current depth from wherever it actually
                        // is. Example: Z 0.055 m with depth 0.015 m moves to 0.040 m.
                        var retractZPosition = new Quantity(ActualZPosition - PenetrationDepth.ValueSI,
                                PenetrationDepth.Unit.SIUnit);
                        controller.MachineServices.ExecutionService.MoveToPosition(ClientId,
                                RobotArmModel.GetRobotArm().GetReference(),
                                                                                   RobotAxis.Z,
                                                                                   RobotPart.NeedleTipout,
                                                                                   retractZPosition,
                                                                                   true);

                        inTeachingMode = !LeaveTeachingMode(RobotArmModel.GetRobotArm().GetReference());
                    }
                    catch (PalException exc)
                    {
                        logger.ErrorException(@"Internal error while moving MachineObject.", exc);
                    }
                }
            }

            // Start task to do the real work
            try
            {
                // What kind of executor do we need?
                ActivityTaskScheduler executor = GetAppropriateExecutor(RobotArmModel);
                TaskScheduler taskCompletionScheduler = TaskScheduler.FromCurrentSynchronizationContext();

                Task<IActivityResultData> task = null;
                if (IsSPMEToolMounted)
                {
                    task = workflowAssistant.CreateSpmeLeaveObjectTask();
                }
                else
                {
                    task = workflowAssistant.CreateLeaveTeachPositionTask(rack.GetReference(), true, true);
                }

                // The workflow is closed on any outcome: after success, failure or cancel, RTC
                // arms home the S drive first and the others close at once.
                task.ContinueWith(new Continuation
                {
                    OnTerminate = delegate(Task t)
                    {
                        if (IsRtc)
                        {
                            HomePalDriveAsync(showHomeScreen);
                        }
                        else
                        {
                            CloseWorkflow(showHomeScreen);
                        }
                    }
                }, taskCompletionScheduler);

                // Without the arm resource nothing is moved and the home screen is shown without
                // closing the workflow.
                if (AcquireResource(RobotArmModel))
                {
                    task.Start(executor);
                    OnActionsChanged(EventArgs.Empty);
                }
                else
                {
                    controller.ActivateHomeScreen();
                }
            }
            catch (PalException exc)
            {
                logger.ErrorException(@"An internal error occured: ", exc);
            }
        }

        /// <summary>
        /// Gets maximum allowed needle-depth (specified by the syringe-type) with reference to the 'NeedleGuide'
        /// </summary>
        private Quantity NeedlePenetrationDepthMax
        {
            get
            {
                IMachineObjectData toolMachineObjectData = RobotArmModel.CurrentMountedTool;
                try
                {
                    toolMachineObjectData = Controller.MachineServices.DataService.GetMachineObject(
                            toolMachineObjectData.GetReference(),
                            ParameterFragment.All);

                    // SyringeType is tried first and NeedleType is the fallback. A missing
                    // parameter raises PalResourceNotAvailableException, which is ignored so the
                    // fallback can run.
                    IParameter syringeType = null;
                    try
                    {
                        syringeType = toolMachineObjectData.GetParameter("SyringeType");
                    }
                    catch (PalResourceNotAvailableException)
                    {
                        // noop
                    }
                    try
                    {
                        syringeType = syringeType ?? toolMachineObjectData.GetParameter("NeedleType");
                    }
                    catch (PalResourceNotAvailableException)
                    {
                        // noop
                    }

                    if (syringeType != null)
                    {
                        // A present but unset type counts as an error. It is caught below, so the
                        // limit becomes 0 mm.
                        if (syringeType.Value == null)
                        {
                            throw new PalResourceNotAvailableException("Syringe- or needle-type not defined.");
                        }

                        IMachineObjectData syringeTypeObject = Controller.MachineServices.DataService.GetMachineObject(
                                syringeType.Value as MachineObjectReference,
                                ParameterFragment.Basic);
                        if (syringeTypeObject != null)
                        {
                            IParameter penDepthMaxAmount = syringeTypeObject.GetParameter("PenDepthMax");
                            if (penDepthMaxAmount != null)
                            {
                                return penDepthMaxAmount.QuantityValue;
                            }
                        }
                    }
                }
                catch (PalException exc)
                {
                    logger.ErrorException(@"Could not retrieve 'NeedlePenetrationDepthMax'.", exc);
                }

                // Any failure goes straight to 0mm
                return new Quantity(0.0, "mm");
            }
        }

        /// <summary>
        /// Gets maximum allowed needle-depth (specified by the vial-type) with reference to the 'NeedleGuide'
        /// </summary>
        private Quantity VialPenetrationDepthMax
        {
            get
            {
                VialType vialType = Controller.MachineServices.DataService.GetMachineObject(rack.RackItemType.Value, ParameterFragment.All).ToModelObject<VialType>();
                if (vialType != null)
                {
                    return vialType.MaxNdlPenetrDepth.QuantityValue;
                }

                // Any failure goes straight to 0mm
                return new Quantity(0.0, "mm");
            }
        }

        /// <summary>
        /// Gets penetration item index of the currently used vial type.
        /// <returns>Index 1 or 2, -1 if index could not be determined </returns>
        /// </summary>
        private Int32 Index
        {
            get
            {
                RackTypeRectangle rackType = Controller.MachineServices.DataService.GetMachineObject(rack.RackType.Value, ParameterFragment.Basic).ToModelObject<RackTypeRectangle>();
                if (rackType != null)
                {
                    return rackType.PenetrationItemIndex.Value;
                }

                // Any failure goes straight to -1
                return -1;
            }
        }

        /// <summary>
        /// Gets minimum allowed fiber penetration depth (specified by the syringe-type) with reference to the 'FiberHolder'
        /// </summary>
        private Quantity FiberPenetrationDepthMin
        {
            get
            {
                IMachineObjectData machineTool = RobotArmModel.CurrentMountedTool;

                // The SPME2 type is checked first, then Arrow, then SPME, and the first model that
                // resolves wins.
                ToolSPME2 toolSPME2 = Controller.MachineServices.DataService.GetMachineObject(machineTool.GetReference(), ParameterFragment.All).ToModelObject<ToolSPME2>();
                if (toolSPME2 != null)
                {
                    return new Quantity(toolSPME2.NeedlePenetrationDepth.Value, "m");
                }

                ToolSPMEArrow toolSPMEArrow = Controller.MachineServices.DataService.GetMachineObject(machineTool.GetReference(), ParameterFragment.All).ToModelObject<ToolSPMEArrow>();
                if (toolSPMEArrow != null)
                {
                    return new Quantity(toolSPMEArrow.NeedlePenetrationDepth.Value, "m");
                }

                ToolSPME toolSPME = Controller.MachineServices.DataService.GetMachineObject(machineTool.GetReference(), ParameterFragment.All).ToModelObject<ToolSPME>();
                if (toolSPME != null)
                {
                    return new Quantity(toolSPME.NeedlePenetrationDepth.Value, "m");
                }

                // default(Quantity) is returned when no fiber tool type matches.
                return default(Quantity);
            }
        }

        /// <summary>
        /// Gets maximum allowed fiber penetration depth (specified by the syringe-type) with reference to the 'FiberHolder'
        /// </summary>
        private Quantity FiberPenetrationDepthMax
        {
            get
            {
                if (IsSpme1ToolMounted)
                {
                    ToolSPME toolSPME = Controller.MachineServices.DataService.GetMachineObject(RobotArmModel.CurrentMountedTool.GetReference(), ParameterFragment.All).ToModelObject<ToolSPME>();
                    SyringeTypeSPME syringeType = Controller.MachineServices.DataService.GetMachineObject(toolSPME.SyringeType.Value, ParameterFragment.Basic).ToModelObject<SyringeTypeSPME>();
                    return new Quantity(syringeType.PenDepthMax.Value, "m");
                }

                if (IsSpme2ToolMounted)
                {
                    ToolSPME2 toolSPME2 = Controller.MachineServices.DataService.GetMachineObject(RobotArmModel.CurrentMountedTool.GetReference(), ParameterFragment.All).ToModelObject<ToolSPME2>();
                    SyringeTypeSPME2 syringeType = Controller.MachineServices.DataService.GetMachineObject(toolSPME2.SyringeType.Value, ParameterFragment.Basic).ToModelObject<SyringeTypeSPME2>();
                    return new Quantity(syringeType.PenDepthMax.Value, "m");
                }

                if (IsSpmeArrowToolMounted)
                {
                    ToolSPMEArrow toolSPMEArrow = Controller.MachineServices.DataService.GetMachineObject(RobotArmModel.CurrentMountedTool.GetReference(), ParameterFragment.All).ToModelObject<ToolSPMEArrow>();
                    SyringeTypeSPMEArrow syringeType = Controller.MachineServices.DataService.GetMachineObject(toolSPMEArrow.SyringeType.Value, ParameterFragment.Basic).ToModelObject<SyringeTypeSPMEArrow>();
                    return new Quantity(syringeType.PenDepthMax.Value, "m");
                }

                return default(Quantity);
            }
        }

        /// <summary>
        /// Home needle guide drive - task is started async.
        /// </summary>
        /// <param name="showHomeScreen">Show 'HomeScreen' when leaving the position (valid for RTC only)</param>
        private void HomePalDriveAsync(Boolean showHomeScreen)
        {
            TerminalController controller = Controller;
            if (controller == null)
            {
                return;
            }

            try
            {
                IMachineObjectData drive = RobotArmModel.GetAxis(RobotAxis.S);

                // What kind of executor do we need?
                TaskScheduler taskCompletionScheduler = TaskScheduler.FromCurrentSynchronizationContext();

                Task<IActivityResultData> task = workflowAssistant.CreateHomeDriveUtilityTask(drive.GetReference());
                task.ContinueWith(new Continuation<IActivityResultData>
                {
                    OnTerminate = delegate(Task<IActivityResultData> theTask)
                    {
                        // The workflow is closed even when homing fails or is cancelled, so the
                        // screen is never left open.
                        CloseWorkflow(showHomeScreen);
                    }
                }, taskCompletionScheduler);

                if (AcquireResource(RobotArmModel))
                {
                    task.Start(GetAppropriateExecutor(RobotArmModel));
                }
                else
                {
                    ScreenHelper.ShowInfoDialog(controller.TerminalShell, controller.DefaultDialogTitle,
                                                ModelTranslations.FormatMessage(Resources.MessagesKeys.MessageRobotBusy));
                    controller.ActivateHomeScreen();
                }
            }
            catch (PalException exc)
            {
                logger.ErrorException(@"Could not home needle guide drive.", exc);
            }
        }

        /// <summary>
        /// Closes the workflow and if requested shows the home screen
        /// </summary>
        /// <param name="showHomeScreen">Show 'HomeScreen' when leaving the position</param>
        private void CloseWorkflow(Boolean showHomeScreen)
        {
            TerminalController controller = Controller;
            if (controller == null)
            {
                return;
            }

            controller.CloseWorkflow(null, false);

            if (showHomeScreen)
            {
                controller.ActivateHomeScreen();
            }
        }

        /// <summary>
        /// Execute navigation to next screen
        /// </summary>
        public override void ExecuteNextPage()
        {
            TerminalController controller = Controller;
            if (controller == null)
            {
                return;
            }

            // The instruction page that follows leaves the penetration position with its OK action.
            controller.ActivateNextScreen();
        }

        /// <summary>
        /// Gets current position of Z-axis
        /// </summary>
        private double ActualZPosition
        {
            get
            {
                // This reads the needle-tip Z in SI units (metres), the same units as
                // PenetrationDepth.ValueSI, so the two can be added and subtracted directly.
                return
                    Controller.MachineServices.ExecutionService.GetPosition(
                            RobotArmModel.GetRobotArm().GetReference(),
                            RobotAxis.Z,
                            RobotPart.NeedleTipout).ValueSI;
            }
        }

        /// <summary>
        /// Gets flag, if RTC-set is used.
        /// </summary>
        private Boolean IsRtc
        {
            get
            {
                return RobotArmModel is RobotArmRtcModel;
            }
        }

        /// <summary>
        /// Gets flag, if RSI-set is used.
        /// </summary>
        private Boolean IsRsi
        {
            get
            {
                return RobotArmModel is RobotArmRsiModel;
            }
        }

        /// <summary>
        /// Gets flag, if LSI-set is used.
        /// </summary>
        private Boolean IsLsi
        {
            get
            {
                return RobotArmModel is RobotArmLsiModel;
            }
        }

        /// <summary>
        /// Flag to determine, if SPME Tool is mounted.
        /// </summary>
        private Boolean IsSPMEToolMounted
        {
            get
            {
                // Check if tool is mounted and has 'fiber'-capability
                return RobotArmModel.IsToolMounted && RobotArmModel.CurrentMountedTool.MachineObjectDescription.HasCapability("IToolFiber");
            }
        }

        /// <summary>
        /// Flag to determine, if SPME1 Tool is mounted.
        /// </summary>
        private Boolean IsSpme1ToolMounted
        {
            get
            {
                // Check if tool is mounted ant it's of the requested type
                return RobotArmModel.IsToolMounted && RobotArmModel.CurrentMountedTool.MachineObjectDescription.DescriptionName.Equals("ToolSPMEDescription");
            }
        }

        /// <summary>
        /// Flag to determine, if SPME2 Tool is mounted.
        /// </summary>
        private Boolean IsSpme2ToolMounted
        {
            get
            {
                // Check if tool is mounted ant it's of the requested type
                return RobotArmModel.IsToolMounted && RobotArmModel.CurrentMountedTool.MachineObjectDescription.DescriptionName.Equals("ToolSPME2Description");
            }
        }

        /// <summary>
        /// Flag to determine, if SpmeArrow Tool is mounted.
        /// </summary>
        private Boolean IsSpmeArrowToolMounted
        {
            get
            {
                // Check if tool is mounted ant it's of the requested type
                return RobotArmModel.IsToolMounted && RobotArmModel.CurrentMountedTool.MachineObjectDescription.DescriptionName.Equals("ToolSPMEArrowDescription");
            }
        }

        #endregion
    }
}
