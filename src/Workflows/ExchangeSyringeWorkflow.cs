namespace Telbezo.Palplus.LocalTerminal.Application.Workflows {
    using System.Globalization;
    using System.Linq;

    using Telbezo.Palplus.LocalTerminal.Application.Main;
    using Telbezo.Palplus.LocalTerminal.Application.Screens;
    using Telbezo.Palplus.LocalTerminal.Application.Utilities;
    using Telbezo.Palplus.LocalTerminal.UIFramework;
    using Telbezo.Palplus.Resources;

    /// <summary>
    /// Klasse für den Spritzenwechsel-Workflow.
    /// Class for the exchange syringe workflow.
    /// </summary>
    public class ExchangeSyringeWorkflow : ApplicationWorkflowBase, IAssignRobotResource {
        #region Constants and Fields

        private readonly CultureInfo culture = CultureInfo.CurrentCulture;

        /// <summary>
        /// The total shown in every page title; UpdatePages sets it to 1 when the parameter page is
        /// skipped.
        /// </summary>
        private int pageCount = 2;

        private IRobotArmModel robotArmModel;

        #endregion

        #region Constructors and Destructors

        /// <summary>
        /// Initializes a new instance of the <see cref="ExchangeSyringeWorkflow"/> class.
        /// Initialisiert eine neue Instanz der Klasse <see cref="ExchangeSyringeWorkflow"/>.
        /// </summary>
        /// <param name="controller">
        /// Die aktuelle TerminalController Instanz.
        /// The active TerminalController instance.
        /// </param>
        public ExchangeSyringeWorkflow(TerminalController controller)
                : base(controller) {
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
            var controller = this.Controller;

            if (controller == null)
            {
                return;
            }

            // Only a RobotArmLsiModel can get the parameter page. Other arm types give null here
            // and skip it.
            var roboScara = this.robotArmModel as RobotArmLsiModel;
            var hasParameterPage = roboScara != null && roboScara.AdapterControl.Children.Any();
            this.pageCount = hasParameterPage ? 2 : 1;

            this.AddPage(
                new ChangeToolManuallyScreenView(),
                new ChangeToolManuallyScreenModel(this, TerminalResources.StatusText_ExchangeSyringe, TerminalResources.TitleDescription_ExchangeSyringe)
                {
                    Title =
                        string.Format(this.culture, TerminalResources.Title_WorkflowPage, this.PageCount + 1, this.pageCount),
                    RobotArmModel = this.robotArmModel
                });

            // The tool parameter page is added only when the arm's adapter control has children.
            if(hasParameterPage)
            {
                this.AddPage(
                new SetToolParameterScreenView(),
                new SetToolParameterScreenModel(this, TerminalResources.StatusText_ExchangeSyringe, this.robotArmModel.CurrentMountedTool, true)
                {
                    Title =
                        string.Format(this.culture, TerminalResources.Title_WorkflowPage, this.PageCount + 1, this.pageCount),
                    RobotArmModel = this.robotArmModel
                });
            }
        }


        /// <summary>
        /// Ermittelt den aktuellen Namen des Workflows.
        /// Gets the current name of the workflow.
        /// </summary>
        public override string Name {
            get {
                return "Exchange Syringe Workflow";
            }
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
                ScreenHelper.ShowInfoDialog(
                    controller.TerminalShell,
                    controller.DefaultDialogTitle,
                    ModelTranslations.FormatMessage(MessagesKeys.MessageRobotBusy));
                return false;
            }

            // Lock Robots
            if (!controller.LockRoboterResources(new[] { this.robotArmModel })) {
                // Maintenance mode has already started, so it is ended again before reporting that
                // the robot is busy.
                controller.EndMaintenanceMode();
                ScreenHelper.ShowInfoDialog(
                    controller.TerminalShell,
                    controller.DefaultDialogTitle,
                    ModelTranslations.FormatMessage(MessagesKeys.MessageRobotBusy));
                return false;
            }

            // Opened only after both locks succeed. CloseWorkflowInternal ends the session on the
            // executor for the same arm.
            controller.GetAppropriateExecutor(this.robotArmModel).StartSession(this.Name);

            return true;
        }

        protected override void CloseWorkflowInternal() {
            // Teardown runs in reverse of setup: end the session, unlock the robots, then leave
            // maintenance mode.
            this.Controller.GetAppropriateExecutor(this.robotArmModel).EndSession();

            this.Controller.UnlockRoboterResources();
            this.Controller.EndMaintenanceMode();
        }

        #endregion
    }
}
