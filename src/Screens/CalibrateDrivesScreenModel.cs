/*
 * One workflow page that calibrates the arm's X, Y and Z drives. Start builds a calibrate-and-home
 * task for their references and runs it. When the task completes, each drive's calibration flag is
 * set, the arm model reloads its calibration and homing flags, and the workflow moves to the next
 * page.
 */
using System.Linq;
using Telbezo.Palplus.LocalTerminal.Application.Main;
using Telbezo.Palplus.LocalTerminal.Application.Utilities;
using Telbezo.Palplus.LocalTerminal.UIFramework;
using Telbezo.Palplus.PalPlusApi;
using Telbezo.Palplus.Resources;

namespace Telbezo.Palplus.LocalTerminal.Application.Screens
{
    /// <summary>
    /// Start calibrates and homes the X, Y and Z drives of the arm, saves their calibration flags and goes on.
    /// </summary>
    public class CalibrateDrivesScreenModel : WorkflowScreenModelBase
    {
        /// <summary>
        /// The drives are calibrated in this order: X, Y, Z.
        /// </summary>
        private static readonly RobotAxis[] Axes = { RobotAxis.X, RobotAxis.Y, RobotAxis.Z };

        public CalibrateDrivesScreenModel(ApplicationWorkflowBase workflow)
            : base(workflow)
        {
            TitleDescription = TerminalResources.Task_CalibrateDrives;
            InfoText = TerminalResources.InfoText_CalibrateDrives;
            // Start is allowed only while the machine is idle or waiting and no utility activity
            // is running.
            DefaultUserAction = new GenericUserAction("Start", TerminalResources.MenuItem_Start, CalibrateAsync, () => true, () => IsMachineIdleOrWaiting() && !IsUtilityActivityRunning);
        }

        public override string StatusText
        {
            get { return TerminalResources.Task_CalibrateDrives; }
        }

        private void CalibrateAsync()
        {
            var drives = Axes.Select(axis => RobotArmModel.GetAxis(axis)).ToList();
            var task = new WorkflowAssistant(Controller.MachineServices.DataService, RobotArmModel).CreateCalibrateDrivesTask(drives.Select(drive => drive.GetReference()));
            RunActivity(task, () =>
            {
                // The cast requires the arm model to be a RobotArmBasicModel; any other model
                // throws InvalidCastException here when the task completes.
                var armModel = (RobotArmBasicModel)RobotArmModel;
                // The flags are written only after the task finishes, and they are refreshed
                // before the page moves on.
                drives.ForEach(drive => armModel.SetCalibrationFlag(Controller.MachineServices.DataService.GetMachineObject(drive.GetReference()), true));
                RobotArmModel.RetrieveCalibrationAndHomingFlags();
                ExecuteNextPage();
            }, null);
        }
    }
}
