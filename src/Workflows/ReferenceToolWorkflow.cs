/*
 * Installation workflow with a single teach page for the arm's reference point, followed by the
 * finish page. The given tool is required only when entering the first page. The taught position
 * is saved as the reference point's only teach point.
 */
using Telbezo.Palplus.LocalTerminal.Application.Main;
using Telbezo.Palplus.LocalTerminal.Application.Screens;
using Telbezo.Palplus.LocalTerminal.Application.Utilities;
using Telbezo.Palplus.LocalTerminal.UIFramework;
using Telbezo.Palplus.PalPlusApi;
using Telbezo.Palplus.Resources;

namespace Telbezo.Palplus.LocalTerminal.Application.Workflows
{
    /// <summary>
    /// Teaches the reference point of the arm with the given tool on it.
    /// </summary>
    public class ReferenceToolWorkflow : InstallationWorkflowBase
    {
        private readonly IMachineObjectData tool;

        public ReferenceToolWorkflow(TerminalController controller, IRobotArmModel robotArmModel, ParkStationModel parkStationModel, IMachineObjectData tool)
            : base(controller, robotArmModel)
        {
            this.tool = tool;
        }

        protected override string StatusText
        {
            get { return TerminalResources.Task_ReferenceTool; }
        }

        public override NavigateAction NavigateNext()
        {
            // The tool is requested only before the first page, while ActivePageIndex is below
            // zero; later steps use plain navigation, as does going back.
            return NavigateWithTool(ActivePageIndex < 0 ? tool : null, ChangeToolScreenModel.WorkflowNavigation.Next);
        }

        protected override void AddPages()
        {
            // The reference point object is loaded once, shown on the page and passed to
            // SaveTeachPoint.
            var referencePoint = Controller.MachineServices.DataService.GetMachineObject(RobotArmModel.ReferencePointReference);
            AddPage(new TeachPositionScreenView(), new TeachPositionScreenModel(this, StatusText, referencePoint, position => SaveTeachPoint(referencePoint, position)) { RobotArmModel = RobotArmModel });
        }
    }
}
