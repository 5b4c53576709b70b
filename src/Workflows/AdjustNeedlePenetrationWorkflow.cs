namespace Telbezo.Palplus.LocalTerminal.Application.Workflows {
    using System;
    using System.Globalization;
    using System.Linq;

    using Telbezo.Palplus.LocalTerminal.Application.Main;
    using Telbezo.Palplus.LocalTerminal.Application.Screens;
    using Telbezo.Palplus.LocalTerminal.Application.Utilities;
    using Telbezo.Palplus.LocalTerminal.UIFramework;
    using Telbezo.Palplus.PalPlusObjects.MachineObjects;
    using Telbezo.Palplus.Resources;

    /// <summary>
    /// Klasse für den Einstellspitzendurchstossdistanz Workflow.
    /// Class for adjust needle penetration workflow.
    /// </summary>
    public class AdjustNeedlePenetrationWorkflow : ApplicationWorkflowBase, IAssignRobotResource {
        #region Constants and Fields

        /// <summary>
        /// Captured at construction, so page titles use the culture that was current then.
        /// </summary>
        private readonly CultureInfo culture = CultureInfo.CurrentCulture;

        private readonly ParkStationModel parkStationModel;

        private readonly Rack rack;

        /// <summary>
        /// Stays null until RobotArmModel is set. NavigateNext, the page models and the executor
        /// lookup all use it.
        /// </summary>
        private IRobotArmModel robotArmModel;

        #endregion

        #region Constructors and Destructors

        /// <summary>
        /// Initializes a new instance of the <see cref="AdjustNeedlePenetrationWorkflow"/> class.
        /// Initialisiert eine neue Instanz der Klasse <see cref="AdjustNeedlePenetrationWorkflow"/>.
        /// </summary>
        /// <param name="controller">
        /// Die aktuelle TerminalController Instanz.
        /// The active TerminalController instance.
        /// </param>
        public AdjustNeedlePenetrationWorkflow(TerminalController controller, Rack rack)
                : base(controller) {
            // Checked here as well as in the base class, because ParkStationModel is read from it
            // below.
            if (controller == null) {
                throw new ArgumentNullException("controller");
            }

            if (rack == null) {
                throw new ArgumentNullException("rack");
            }

            this.parkStationModel = controller.ParkStationModel;
            this.rack = rack;
        }

        #endregion

        #region Properties

        /// <summary>
        /// Setzt die Robotarm-Instanz.
        /// Sets the robot-arm instance.
        /// </summary>
        /// <value>
        /// The robot <see cref="IRobotArmModel"/> instance.
        /// </value>
        public IRobotArmModel RobotArmModel {
            set {
                this.robotArmModel = value;
            }
        }

        #endregion

        #region Public Methods and Operators

        /// <summary>
        /// Erstellt alle Seiten für den Workflow.
        /// Creates all pages for this workflow.
        /// </summary>
        protected override void UpdatePages() {
            // The two pages are fixed, so their numbers are hard-coded as 1 of 2 and 2 of 2. Each
            // page receives the arm that is assigned at the time UpdatePages runs.
            this.AddPage(
                new AdjustNeedlePenetrationScreenView(),
                new AdjustNeedlePenetrationScreenModel(this, this.rack)
                {
                    Title =
                        string.Format(this.culture, TerminalResources.Title_WorkflowPage, 1, 2),
                    RobotArmModel = this.robotArmModel
                });

            this.AddPage(
                new InstructionScreenViewBase(),
                new AdjustNeedlePenetrationInstructionScreenModel(this, TerminalResources.StatusText_AdjustPenetrationDepthScreen, TerminalResources.TitleDescription_WorkflowFinish, this.rack)
                {
                    Title =
                        string.Format(this.culture, TerminalResources.Title_WorkflowPage, 2, 2),
                    RobotArmModel = this.robotArmModel
                });
        }

        /// <summary>
        /// Navigiert zur nächsten verfügbaren Seite im Workflow und gibt die Navigationsaktion zurück.
        /// Navigates to the next available page in this workflow and returns the navigation action.
        /// </summary>
        /// <returns>Die tatsächliche Navigationsaktion.The real navigation action.</returns>
        public override NavigateAction NavigateNext() {
            // Inspects the page about to be shown, not the current one.
            var page = this.GetPage(this.ActivePageIndex + 1) as AdjustNeedlePenetrationScreenModel;

            // A tool is required only before the penetration screen. If none is mounted, a tool
            // change dialog is shown instead of advancing.
            if(page != null && !this.robotArmModel.IsToolMounted)
            {
                // The first tool in the park station is offered, or null if it holds none. The
                // dialog is given this workflow and Next as its follow-up navigation.
                Controller.ActivateDialogScreen(
                    new ChangeToolScreenView(), 
                    new ChangeToolScreenModel(TerminalResources.StatusText_AdjustPenetrationDepthScreen)
                        {
                            Title = page.Title, 
                            TitleDescription = TerminalResources.TitleDescription_AdjustNeedlePenetration,
                            InstructionText = TerminalResources.InfoText_PickTool,
                            Tool = this.parkStationModel.GetTools().FirstOrDefault(),
                            RobotArmModel = this.robotArmModel,
                            NextNavigation = ChangeToolScreenModel.WorkflowNavigation.Next,
                            Workflow = this
                        });
                    
                // Stays on the current page; advancing is left to the tool dialog.
                return NavigateAction.NoAction;
            }

            return base.NavigateNext();
        }

        #endregion

        #region Methods

        protected override bool StartWorkflowInternal() {
            var controller = this.Controller;

            if (controller == null) {
                return false;
            }

            // Lock Equipment
            if (!controller.StartMaintenanceMode()) {
                // Maintenance mode did not start, so there is nothing to undo before returning.
                ScreenHelper.ShowInfoDialog(
                    controller.TerminalShell,
                    controller.DefaultDialogTitle,
                    ModelTranslations.FormatMessage(MessagesKeys.MessageRobotBusy));
                return false;
            }

            // Both the rack type and the vial type must be set before the penetration depth can be
            // adjusted.
            if (this.rack.RackType.Value == null || this.rack.RackItemType.Value == null) {
                controller.EndMaintenanceMode();
                ScreenHelper.ShowInfoDialog(
                    controller.TerminalShell,
                    controller.DefaultDialogTitle,
                    ModelTranslations.FormatMessage(MessagesKeys.MessageRackOrVialTypeNotSet));
                return false;
            }

            // The session is named after Name and opened on the executor for this arm.
            // CloseWorkflowInternal ends it on the executor for the same arm.
            controller.GetAppropriateExecutor(this.robotArmModel).StartSession(this.Name);

            return true;
        }

        protected override void CloseWorkflowInternal() {
            // Teardown runs in reverse of setup: end the session, release the robots, then leave
            // maintenance mode.
            this.Controller.GetAppropriateExecutor(this.robotArmModel).EndSession();

            this.Controller.UnlockRoboterResources();
            this.Controller.EndMaintenanceMode();
        }

        #endregion

        /// <summary>
        /// Gets the current name of the workflow.
        /// Ermittelt den aktuellen Namen des Workflows.
        /// </summary>
        public override string Name {
            get {
                // Also used as the executor session name in StartWorkflowInternal.
                return "Adjust Needle Penetration Depth Workflow";
            }
        }
    }
}
