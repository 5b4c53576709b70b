using Telbezo.Palplus.Base;
using Telbezo.Palplus.Base.Exceptions;
using Telbezo.Palplus.Base.Mathematics;
using Telbezo.Palplus.Base.ParameterFramework;
using Telbezo.Palplus.LocalTerminal.Application.Main;
using Telbezo.Palplus.LocalTerminal.Application.Utilities;
using Telbezo.Palplus.LocalTerminal.UIFramework;
using Telbezo.Palplus.Resources;
using Telbezo.Palplus.PalPlusApi;
using Telbezo.Palplus.PalPlusApi.Task;
using NLog;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Telbezo.Palplus.LocalTerminal.Application.Screens
{
    /// <summary>
    /// The TeachPoint screen model for tool calibration.
    /// </summary>
    public class CheckCalibrationScreenModel : CheckTeachingScreenModelBase
    {
        /// <summary>
        /// The orientation parameter name of the tool.
        /// </summary>
        private const string ToolCompensationParameterName = "CalibrationLeftHead";

        /// <summary>
        /// General Logger for writing log messages.
        /// </summary>
        private static readonly Logger logger = LogManager.GetCurrentClassLogger();

        private WorkflowAssistant workflowAssistant;

        /// <summary>
        /// List of user actions for screen.
        /// </summary>
        private List<IUserAction> userActions = new List<IUserAction>();

        /// <summary>
        /// Initializes a new instance of the <see cref="CheckCalibrationScreenModel"/> class.
        /// </summary>
        /// <param name="workflowBase">The workflow base.</param>
        public CheckCalibrationScreenModel(ApplicationWorkflowBase workflowBase)
           : base(workflowBase)
        {
        }

        /// <summary>
        /// Gets the status text on header
        /// </summary>
        public override string StatusText
        {
            get { return TerminalResources.StatusText_CheckToolCalibration; }
        }

        /// <summary>
        /// Events that handles the <see cref="E:ScreenShown"/> event.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="EventArgs"/> instance containing the event data.</param>
        protected override void HandleScreenShown(object sender, EventArgs e)
        {
        }

        /// <summary>
        /// Events that handles the <see cref="E:ScreenActivated"/> event.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="EventArgs"/> instance containing the event data.</param>
        protected override void HandleScreenActivated(object sender, EventArgs e)
        {
            // After activation, the default action is checking the teach point. The terminate
            // continuation may later switch it to next-screen.
            this.DefaultUserAction = CheckTeachPointUserAction;

            // Raised on every activation, so bound views refresh when the screen comes back.
            this.OnPropertyChanged(TitleChanged);
            this.OnPropertyChanged(TeachPointChanged);
            this.OnPropertyChanged(InfoTextChanged);
            this.OnActionsChanged(EventArgs.Empty);
        }

        /// <summary>
        /// Events that handles the <see cref="E:ScreenDeactivated"/> event.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="EventArgs"/> instance containing the event data.</param>
        protected override void HandleScreenDeactivated(object sender, EventArgs e)
        {
        }

        /// <summary>
        /// Events that handles the <see cref="E:ScreenCreated"/> event.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="EventArgs"/> instance containing the event data.</param>
        protected override void HandleScreenCreated(object sender, EventArgs e)
        {
            var controller = this.Controller;
            if (controller == null)
            {
                return;
            }

            // Clear before adding, so creating the screen again does not duplicate the actions.
            this.userActions.Clear();
            this.userActions.AddRange(this.CreateUserActions());

            this.SetTeachingImage();
            // The teach point starts at the arm's teaching reference and is shifted by the tool
            // compensation parameter, if present. Example: reference (10, 20, 5) minus
            // compensation (1, 0, 2) gives (9, 20, 3).
            this.TeachPoint = this.TeachingReference;

            var parameter = this.MachineObject.GetParameter(ToolCompensationParameterName);
            if (parameter != null)
            {
                // The parameter value must be a Vector. Any other type makes this cast throw
                // InvalidCastException.
                this.TeachPoint -= (Vector)parameter.Value;
            }

            // A linked source, so cancelling the controller also cancels this screen's token.
            this.CancellationToken = CancellationTokenSource.CreateLinkedTokenSource(controller.CancellationToken).Token;
            // Needs the controller's data service, so it is created only after the controller null
            // check above.
            this.workflowAssistant = new WorkflowAssistant(controller.MachineServices.DataService, this.RobotArmModel);
        }

        /// <summary>
        /// Gets all available user actions.
        /// </summary>
        public override IEnumerable<IUserAction> UserActions
        {
            get
            {
                return this.userActions;
            }
        }

        /// <summary>
        /// Gets the option description.
        /// </summary>
        public override string TitleDescription
        {
            get
            {
                return string.Format(
                    this.Culture,
                    TerminalResources.TitleDescription_CheckToolCalibration,
                    this.MachineObject.Name);
            }
        }

        /// <summary>
        /// Gets or sets the object that will be teached by the screen.
        /// </summary>
        public override IMachineObjectData MachineObject { get; set; }

        /// <summary>
        /// Gets the workflow assistant.
        /// </summary>
        /// <value>
        /// The <see cref="WorkflowAssistant"/> of this <see cref="CheckCalibrationScreenModel"/>.
        /// </value>
        protected override WorkflowAssistant WorkflowAssistant
        {
            get { return this.workflowAssistant; }
        }

        /// <summary>
        /// Teaching reference
        /// </summary>
        public Vector TeachingReference
        {
            get
            {
                return this.RobotArmModel.TeachingReference;
            }
        }

        /// <summary>
        /// Gets the Instruction text to block at next pages 
        /// </summary>
        public override string InfoText
        {
            get
            {
                return TerminalResources.CheckToolCalibrationScreenInstruction;
            }
        }

        /// <summary>
        /// The ParkstationModel
        /// </summary>
        public ParkStationModel ParkstationModel { get; set; }

        /// <summary>
        /// Sets the teaching image by type.
        /// </summary>
        public override void SetTeachingImage()
        {
            var controller = this.Controller;
            if (controller == null)
            {
                return;
            }

            // Only RTC arms get an image. Other arm models leave TeachingImage unchanged.
            var rtcRobotArm = this.RobotArmModel as RobotArmRtcModel;
            if (rtcRobotArm != null)
            {
                // ParkstationModel must be set before this runs. Only the first park station
                // decides which image is shown.
                var firstStation = this.ParkstationModel.GetAllParkStations().FirstOrDefault();
                if (firstStation != null && firstStation.DescriptionName.Equals("ChangeStationDescription"))
                {
                    this.TeachingImage = controller.ImageLocator.GetImageByName("ChangeStation");
                }
                else
                {
                    this.TeachingImage = controller.ImageLocator.GetImageByName("ParkStation");
                }
            }
        }

        /// <summary>
        /// Checks if reference point exists on calibrator.
        /// </summary>
        /// <exception cref="PalException">
        /// Gets thrown, when an internal PAL+ Api error occured.
        /// </exception>
        protected override void CheckPositionAsync()
        {
            var controller = this.Controller;
            if (controller == null)
            {
                return;
            }

            try
            {
                // The continuations below run on the current synchronization context, so they may
                // touch UI state.
                var scheduler = TaskScheduler.FromCurrentSynchronizationContext();
                var task = this.WorkflowAssistant.CreateCheckReferencePositionTask(this.RobotArmModel.ReferencePointReference);
                task.ContinueWith(new Continuation<IActivityResultData>
                {
                    OnFail = t =>
                    {
                        // Once cancellation is requested, failures are silent, because the
                        // workflow is being torn down.
                        if (!this.CancellationToken.IsCancellationRequested)
                        {
                            // A localized runtime error gets a dialog. Otherwise a generic failure
                            // message is shown.
                            var message = t.GetLocalizedRuntimeError();
                            if (message != null)
                            {
                                ScreenHelper.ShowErrorDialog(controller.TerminalShell, controller.DefaultDialogTitle, message);
                            }
                            else
                            {
                                this.ShowErrorMessage(MessagesKeys.MessageCommonCheckToolCalibrationFailure);
                            }
                        }
                    },
                    OnRefuse = t =>
                    {
                        if (!this.CancellationToken.IsCancellationRequested)
                        {
                            this.ShowErrorMessage(MessagesKeys.MessageCommonCheckToolCalibrationFailure);
                        }
                    },
                    OnTerminate = t =>
                    {
                        // When the task is terminated, the workflow manager has stopped running the tasks again. So we should close the workflow.
                        if (this.CancellationToken.IsCancellationRequested)
                        {
                            // A cancelled run returns the robot home and closes the workflow.
                            // Otherwise the operator may move on to the next screen.
                            this.MoveToHomeAndCloseWorkflowAsync();
                        }
                        else
                        {
                            this.DefaultUserAction = this.ActivateNextScreenUserAction;
                            this.OnActionsChanged(EventArgs.Empty);
                        }
                    }
                }, scheduler);

                // The check task starts only if the left head can be acquired. Otherwise the
                // operator can go on without the check running.
                if (this.AcquireResource(RobotResources.LeftHead))
                {
                    task.Start(this.LeftHeadActivities);
                }
                else
                {
                    this.DefaultUserAction = this.ActivateNextScreenUserAction;
                }

                // Raised in both branches, so the view picks up the possibly changed default
                // action.
                this.OnActionsChanged(EventArgs.Empty);
            }
            catch (PalException ex)
            {
                // An API error while building or starting the task closes the whole workflow, not
                // just this screen.
                logger.ErrorException("An internal error occured: ", ex);
                controller.CloseWorkflow();
            }
        }
    }
}
