/*
 * Builds a single teach-position page for the first park station that ParkStationModel reports.
 * The page model gets this workflow, the status text, the station's data and a callback that
 * passes the taught position to SaveTeachPoint for that station.
 */
using System.Linq;
using Telbezo.Palplus.LocalTerminal.Application.Main;
using Telbezo.Palplus.LocalTerminal.Application.Screens;
using Telbezo.Palplus.LocalTerminal.Application.Utilities;
using Telbezo.Palplus.Resources;

namespace Telbezo.Palplus.LocalTerminal.Application.Workflows
{
    /// <summary>
    /// Teaches the position of the (first) park station.
    /// </summary>
    public class TeachParkstationWorkflow : InstallationWorkflowBase
    {
        private readonly ParkStationModel parkStationModel;

        public TeachParkstationWorkflow(TerminalController controller, IRobotArmModel robotArmModel, ParkStationModel parkStationModel)
            : base(controller, robotArmModel)
        {
            this.parkStationModel = parkStationModel;
        }

        protected override string StatusText
        {
            get { return TerminalResources.Task_TeachParkstation; }
        }

        protected override void AddPages()
        {
            // First() throws InvalidOperationException when GetAllParkStations yields nothing, so
            // AddPages fails before any page is added; any further stations are ignored.
            var parkStation = Controller.MachineServices.DataService.GetMachineObject(parkStationModel.GetAllParkStations().First());
            // The callback captures the same parkStation object the page shows, so the save
            // targets it.
            AddPage(new TeachPositionScreenView(), new TeachPositionScreenModel(this, StatusText, parkStation, position => SaveTeachPoint(parkStation, position)) { RobotArmModel = RobotArmModel });
        }
    }
}
