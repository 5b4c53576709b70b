/*
 * Installation workflow with a single instruction page, driven by CalibrateDrivesScreenModel.
 * Together with the finish page the base adds, its pages are numbered 1 of 2 and 2 of 2.
 */
using Telbezo.Palplus.LocalTerminal.Application.Main;
using Telbezo.Palplus.LocalTerminal.Application.Screens;
using Telbezo.Palplus.LocalTerminal.Application.Utilities;
using Telbezo.Palplus.Resources;

namespace Telbezo.Palplus.LocalTerminal.Application.Workflows
{
    /// <summary>
    /// Calibrates and homes the drives of the arm and saves their calibration flags.
    /// </summary>
    public class CalibrateDrivesWorkflow : InstallationWorkflowBase
    {
        public CalibrateDrivesWorkflow(TerminalController controller, IRobotArmModel robotArmModel, ParkStationModel parkStationModel)
            : base(controller, robotArmModel)
        {
        }

        protected override string StatusText
        {
            // Also used as the finish page's status text.
            get { return TerminalResources.Task_CalibrateDrives; }
        }

        protected override void AddPages()
        {
            AddPage(new InstructionScreenViewBase(), new CalibrateDrivesScreenModel(this) { RobotArmModel = RobotArmModel });
        }
    }
}
