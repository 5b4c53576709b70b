namespace Telbezo.Palplus.LocalTerminal.Application.UserActions {
    using System;
    using System.Collections.Generic;
    using System.Globalization;
    using System.Linq;

    using NLog;

    using Telbezo.Palplus.Base;
    using Telbezo.Palplus.Base.Exceptions;
    using Telbezo.Palplus.LocalTerminal.Application.Main;
    using Telbezo.Palplus.LocalTerminal.Application.Screens;
    using Telbezo.Palplus.LocalTerminal.Application.Utilities;
    using Telbezo.Palplus.LocalTerminal.Application.Workflows;
    using Telbezo.Palplus.LocalTerminal.UIFramework;
    using Telbezo.Palplus.Resources;

    /// <summary>
    /// Benutzeraktion zum manuellen Auswechseln der Spritze.
    /// User action to exchange the syringe manually.
    /// </summary>
    internal partial class ExchangeSyringeManuallyUserAction : AbstractUserAction {
        #region Constants and Fields

        private static readonly Logger logger = LogManager.GetLogger(typeof(ExchangeSyringeManuallyUserAction).FullName);

        /// <summary>
        /// Erstellt eine Instanz von <see cref="ExchangeSyringeManuallyUserAction"/>.
        /// Create an instance of type <see cref="ExchangeSyringeManuallyUserAction"/>.
        /// </summary>
        /// <param name="screenModel">
        /// Model des Screens, auf dem die Aktion ausgeführt wird.
        /// Model of the screen where the action is executed.
        /// </param>
        /// <param name="menuPath">
        /// Pfad für das Auswahl dieser Aktion in der Menüleiste.
        /// Path in menu bar to select this action.
        /// </param>
        /// <exception cref="ArgumentNullException">
        /// Wird geworfen, wenn <paramref name="screenModel"/> <code>null</code> ist.
        /// Is thrown, when <paramref name="screenModel"/> is <code>null</code>.
        /// </exception> 
        public ExchangeSyringeManuallyUserAction(ModuleScreenModel screenModel, IEnumerable<string> menuPath)
                : base(TerminalResources.MenuItem_ExchangeSyringe, menuPath) {
            // Checked here because every property and Execute read screenModel.Controller without
            // a null test on screenModel.
            if (screenModel == null) {
                throw new ArgumentNullException("screenModel");
            }

            this.screenModel = screenModel;
        }

        #endregion

        #region Public Methods and Operators

        /// <summary>
        /// Prüft, ob der übergebene Nutzer das Menü/Screen sehen darf.
        /// Checks if the given user is allow to see the menu/screen.
        /// </summary>
        /// <param name="role">Berechtigung / Permissions</param>
        /// <returns>
        /// Gibt true zurück, wenn ja.
        /// Return true, in case the user are allowed to do it.
        /// </returns>
        public override bool HasPermission(AccessLevels role) {
            // Any one of Service, Administrator or SuperUser is enough, because the role is tested
            // as a flag set. A role that combines Service with other flags passes, and a role with
            // none of these bits gives 0 and is refused.
            return (role & (AccessLevels.Service | AccessLevels.Administrator | AccessLevels.SuperUser)) > 0;
        }

        /// <summary>
        /// Gibt an, ob die Benutzeraktion im aktuellen Applikationskontext verfügbar ist.
        /// Shows if the user action is available within the current application context.
        /// </summary>
        public override bool IsAvailable {
            get {
                TerminalController controller = this.screenModel.Controller;

                // Without a controller there is no user role to check, so the action is hidden.
                if (controller == null) {
                    return false;
                }

                return this.HasPermission(controller.UserRole);
            }
        }

        /// <summary>
        /// Gibt an, ob die Benutzeraktion in Abhängigkeit des aktuellen Applikationskontext ausführbar ist.
        /// Shows if the user action is executable within the current application context.
        /// </summary>
        public override bool IsExecutable {
            get {
                TerminalController controller = this.screenModel.Controller;

                if (controller == null) {
                    return false;
                }

                // Runs only while the machine is idle, a left arm exists and the screen is not
                // being edited.
                return this.screenModel.IsMachineIdle() && controller.RobotResources.HasLeftRobotArm
                       && !this.screenModel.IsInEditMode;
            }
        }

        /// <summary>
        /// Führt die Benutzeraktion aus.
        /// Executes the user action.
        /// </summary>
        public override void Execute() {
            TerminalController controller = this.screenModel.Controller;

            if (controller == null)
            {
                return;
            }

            // Execute itself accepts either arm being present and only stops when neither exists.
            if (!controller.RobotResources.HasLeftRobotArm && !controller.RobotResources.HasRightRobotArm)
            {
                ScreenHelper.ShowErrorDialog(controller.TerminalShell, controller.DefaultDialogTitle, ModelTranslations.FormatMessage(MessagesKeys.MessageNoRobotArm));
                return;
            }

            IRobotArmModel robotArmModel;
            // A failed lookup is only logged. With no arm resolved, the selector screen below lets
            // the user pick one.
            if (!this.TryGetRobotArmModel(out robotArmModel))
            {
                logger.Info(String.Format(CultureInfo.InvariantCulture, "Class '{0}': Couldn't resolve robot-arm!", this.GetType().Name));
            }

            // Reload and refresh the flags first, so the check below sees the arms' current
            // calibration and homing state.
            foreach (var robotArm in controller.RobotArmModels)
            {
                robotArm.Reload();
                robotArm.RetrieveCalibrationAndHomingFlags();
            }

            // Every arm must be both calibrated and homed. With no arm models at all, All returns
            // true.
            if (controller.RobotArmModels.All(item => item.IsRobotArmCalibrated && item.IsRobotArmHomed))
            {
                try
                {
                    if(robotArmModel == null)
                    {
                        // The workflow is handed to the selector without an arm assigned. The left
                        // arm is listed first and preselected by index 0.
                        controller.ActivateNextScreen(
                            new RobotResourcesSelectorView(),
                            new RobotResourcesSelectorViewModel(new ExchangeSyringeWorkflow(controller))
                            {
                                SelectorItems = new[] { controller.RobotResources.LeftRobotArm, controller.RobotResources.RightRobotArm },
                                DefaultSelection = 0
                            });
                    }
                    else
                    {
                        var workflow = new ExchangeSyringeWorkflow(controller)
                            {
                                RobotArmModel = robotArmModel
                            };

                        controller.StartWorkflow(workflow);
                    }
                }
                catch (PalException ex)
                {
                    // Only PalException is caught and logged here; any other exception propagates
                    // to the caller.
                    logger.ErrorException("Operation failed: ", ex);
                }
            }
            else
            {
                // Calibration is reported first: the not-homed message appears only when every arm
                // is calibrated.
                var message = controller.RobotArmModels.All(item => item.IsRobotArmCalibrated)
                                  ? ModelTranslations.FormatMessage(MessagesKeys.MessageDrivesNotHomed)
                                  : ModelTranslations.FormatMessage(MessagesKeys.MessageDrivesNotCalibrated);

                ScreenHelper.ShowErrorDialog(controller.TerminalShell, controller.DefaultDialogTitle, message);
            }
        }

        #endregion
    }
}
