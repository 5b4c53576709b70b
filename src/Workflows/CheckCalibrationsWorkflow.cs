using System;
using System.Collections.Generic;
using System.Globalization;
using Telbezo.Palplus.Base;
using Telbezo.Palplus.LocalTerminal.UIFramework;
using Telbezo.Palplus.PalPlusApi;
using System.Linq;
using Telbezo.Palplus.LocalTerminal.Application.Main;
using Telbezo.Palplus.LocalTerminal.Application.Utilities;
using Telbezo.Palplus.LocalTerminal.Application.Screens;

using Telbezo.Palplus.Resources;
using NLog;

namespace Telbezo.Palplus.LocalTerminal.Application.Workflows
{
    /// <summary>
    /// CheckCalibrationsWorkflow is for checking of the calibration tools
    /// </summary>
    public class CheckCalibrationsWorkflow : ApplicationWorkflowBase
    {
        private static readonly Logger logger = LogManager.GetLogger("Telbezo.Palplus.LocalTerminal.Application.Workflows.TeachModulesWorkflow");

        private readonly ParkStationModel parkStationModel;

        private readonly IEnumerable<IMachineObjectData> tools;

        private readonly IRobotArmModel robotArmModel;

        private readonly CultureInfo culture = CultureInfo.CurrentCulture;

        #region Constructor

        /// <summary>
        /// Initializes a new instance of the
        /// <see cref="CheckCalibrationsWorkflow"/> class.
        /// </summary>
        /// <param name="terminalController">
        /// The terminal controller.
        /// </param>
        /// <param name="robotArmModel">
        /// The robot arm model.
        /// </param>
        /// <param name="parkStationModel">
        /// The park station model.
        /// </param>
        /// <param name="calibrationTools">
        /// The calibration tools.
        /// </param>
        /// <exception cref="System.ArgumentNullException">
        /// Thrown, if terminalController,
        /// robotArmModel, parkStationModel or calibrationTools are null.
        /// </exception>
        public CheckCalibrationsWorkflow(
            TerminalController terminalController,
            IRobotArmModel robotArmModel,
            ParkStationModel parkStationModel,
            IEnumerable<IMachineObjectData> calibrationTools)
            : base(terminalController)
        {
            if (terminalController == null)
            {
                throw new ArgumentNullException("terminalController");
            }

            if (robotArmModel == null)
            {
                throw new ArgumentNullException("robotArmModel");
            }

            if (parkStationModel == null)
            {
                throw new ArgumentNullException("parkStationModel");
            }

            if (calibrationTools == null)
            {
                throw new ArgumentNullException("calibrationTools");
            }

            this.parkStationModel = parkStationModel;
            this.robotArmModel = robotArmModel;
            this.tools = calibrationTools;
        }
        #endregion
        #region Protected Methods

        /// <summary>
        /// Updates the page set according to the current state. May contain a lot
        /// of required updates and is a very complete but heavy implementation.
        /// </summary>
        protected override void UpdatePages()
        {
            // One page per tool plus a final success page. Example: 3 tools give titles 1/4 to 3/4
            // for the checks and 4/4 for the success page. The tool sequence is enumerated twice,
            // so the count must match the iteration.
            var numberOfPages = tools.Count() + 1;
            var calibrationNo = 0;

            // Save the current tool, when the calibrationscreens are complete
            robotArmModel.ReloadTool();

            foreach (var tool in tools)
            {
                calibrationNo++;

                // For the view-first MVC approach the ScreenModel must get the
                // corresponding view as "constructor injection".
                var screenView = new CheckTeachingScreenViewBase();
                var screenModel = new CheckCalibrationScreenModel(this);

                screenModel.MachineObject = tool;
                screenModel.RobotArmModel = robotArmModel;
                screenModel.ParkstationModel = parkStationModel;
                screenModel.Title = string.Format(culture, TerminalResources.Title_WorkflowPage, calibrationNo, numberOfPages);
                
                this.AddPage(screenView, screenModel);
            }

            // The success page takes the number after the last tool, which equals numberOfPages.
            calibrationNo++;
            var successScreenModel = new InstructionScreenModelBase(
                this,
                TerminalResources.TitleDescription_CheckCalibrationFinished,
                TerminalResources.StatusText_CheckToolCalibration)
                {
                    Title = string.Format(culture, TerminalResources.Title_WorkflowPage, calibrationNo, numberOfPages),
                    RobotArmModel = robotArmModel
                };

            this.AddPage(new InstructionScreenViewBase(), successScreenModel);
        }

        /// <summary>
        /// Navigates to the next page of the Workflow
        /// </summary>
        /// <returns>true, if the workflow navigated to the next page; otherwise, false</returns>
        public override NavigateAction NavigateNext()
        {
            // This is null when the next page is the success page or lies past the end. In that
            // case no tool change is needed and base navigation runs.
            var nextScreenModel = GetPage(ActivePageIndex + 1) as CheckCalibrationScreenModel;
            // Navigation is held back with a change-tool dialog when no tool is mounted or a
            // different tool is mounted. The dialog continues forward navigation through
            // NextNavigation, and NoAction keeps the page index unchanged.
            if (nextScreenModel != null && (this.robotArmModel.CurrentMountedTool == null
                || this.robotArmModel.CurrentMountedTool.ObjectId != nextScreenModel.MachineObject.ObjectId))
            {
                var changeScreenView = new ChangeToolScreenView();
                var changeScreenModel = new ChangeToolScreenModel(TerminalResources.StatusText_CheckToolCalibration)
                {
                    Title = nextScreenModel.Title,
                    TitleDescription = string.Format(TerminalResources.TitleDescription_CheckToolCalibration, nextScreenModel.MachineObject.Name),
                    Tool = nextScreenModel.MachineObject,
                    RobotArmModel = robotArmModel,
                    NextNavigation = ChangeToolScreenModel.WorkflowNavigation.Next,
                    Workflow = this
                };

                Controller.ActivateDialogScreen(changeScreenView, changeScreenModel);
                return NavigateAction.NoAction;
            }

            return base.NavigateNext();
        }

        /// <summary>
        /// Navigates to the previous page of the Workflow
        /// </summary>
        /// <returns>true, if the workflow navigated to the previous page; otherwise, false</returns>
        public override NavigateAction NavigatePrevious()
        {
            // Mirrors NavigateNext for backward navigation, with Previous as the continuation
            // direction.
            var previousScreenModel = GetPage(ActivePageIndex - 1) as CheckCalibrationScreenModel;

            if (previousScreenModel != null && (this.robotArmModel.CurrentMountedTool == null
                || this.robotArmModel.CurrentMountedTool.ObjectId != previousScreenModel.MachineObject.ObjectId))
            {
                var changeScreenView = new ChangeToolScreenView();
                var changeScreenModel = new ChangeToolScreenModel(TerminalResources.StatusText_CheckToolCalibration)
                {
                    Title = previousScreenModel.Title,
                    TitleDescription = string.Format(TerminalResources.TitleDescription_CheckToolCalibration, previousScreenModel.MachineObject.Name),
                    Tool = previousScreenModel.MachineObject,
                    RobotArmModel = robotArmModel,
                    NextNavigation = ChangeToolScreenModel.WorkflowNavigation.Previous,
                    Workflow = this
                };

                Controller.ActivateDialogScreen(changeScreenView, changeScreenModel);
                return NavigateAction.NoAction;
            }

            return base.NavigatePrevious();
        }

        #endregion

        /// <summary>
        /// Gets the name of the CheckCalibrationsWorkflow.
        /// </summary>
        public override string Name
        {
            get { return "Check Tool Calibration Workflow"; }
        }

        /// <summary>
        /// Gets the Controller.
        /// </summary>
        protected new TerminalController Controller
        {
            get { return base.Controller; }
        }

        /// <summary>
        /// Starts the check calibrations workflow.
        /// </summary>
        /// <returns>
        /// True or false.
        /// </returns>
        protected override bool StartWorkflowInternal()
        {
            var controller = this.Controller;
            if (controller == null)
            {
                return false;
            }

            // start maintenance mode
            if (!Controller.StartMaintenanceMode())
            {
                ScreenHelper.ShowInfoDialog(controller.TerminalShell, controller.DefaultDialogTitle, ModelTranslations.FormatMessage(MessagesKeys.MessageRobotBusy));
                return false;
            }

            // acquires robot left head, leave method and terminal, when acquisition fails
            if (!Controller.Locking.LockRoboterResource(RobotResources.LeftHead))
            {
                // Undo the maintenance mode started above, so a failed start leaves no state
                // behind.
                Controller.EndMaintenanceMode();
                ScreenHelper.ShowInfoDialog(controller.TerminalShell, controller.DefaultDialogTitle, ModelTranslations.FormatMessage(MessagesKeys.MessageRobotBusy));
                return false;
            }

            // Sessions are opened on both heads, although only the left head is locked.
            this.LeftHeadActivities.StartSession(this.Name);
            this.RightHeadActivities.StartSession(this.Name);
            return true;
        }

        /// <summary>
        /// Closes the check calibrations workflow.
        /// </summary>
        protected override void CloseWorkflowInternal()
        {
            // Teardown reverses StartWorkflowInternal: sessions end first, then locks are
            // released, then maintenance mode ends.
            this.LeftHeadActivities.EndSession();
            this.RightHeadActivities.EndSession();
            Controller.UnlockRoboterResources();
            Controller.EndMaintenanceMode();
        }
    }
}
