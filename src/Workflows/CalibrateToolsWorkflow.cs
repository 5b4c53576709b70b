/*
 * Installation workflow with one reference-point teach page per tool, in the order of the tool
 * list, followed by the finish page. Before a tool page is shown, navigation makes sure that tool
 * is mounted, using the page index to find it. Teaching stores, for that tool, the arm's teaching
 * reference minus the taught position.
 */
using System.Collections.Generic;
using System.Linq;
using Telbezo.Palplus.LocalTerminal.Application.Main;
using Telbezo.Palplus.LocalTerminal.Application.Screens;
using Telbezo.Palplus.LocalTerminal.Application.Utilities;
using Telbezo.Palplus.LocalTerminal.UIFramework;
using Telbezo.Palplus.PalPlusApi;
using Telbezo.Palplus.Resources;

namespace Telbezo.Palplus.LocalTerminal.Application.Workflows
{
    /// <summary>
    /// Teaches each tool at the reference point and saves its compensation (CalibrationLeftHead).
    /// </summary>
    public class CalibrateToolsWorkflow : InstallationWorkflowBase
    {
        /// <summary>
        /// Copied to a list so that page index i always matches tools[i].
        /// </summary>
        private readonly List<IMachineObjectData> tools;

        public CalibrateToolsWorkflow(TerminalController controller, IRobotArmModel robotArmModel, ParkStationModel parkStationModel, IEnumerable<IMachineObjectData> tools)
            : base(controller, robotArmModel)
        {
            this.tools = tools.ToList();
        }

        protected override string StatusText
        {
            get { return TerminalResources.Task_CalibrateTools; }
        }

        public override NavigateAction NavigateNext()
        {
            // From page i the next page belongs to tool i+1. When that index is past the tools,
            // the next page is the finish page and no tool is needed. Example: with two tools, on
            // page 1 the index 2 is not below 2, so plain navigation follows.
            return NavigateWithTool(ActivePageIndex + 1 < tools.Count ? tools[ActivePageIndex + 1] : null, ChangeToolScreenModel.WorkflowNavigation.Next);
        }

        public override NavigateAction NavigatePrevious()
        {
            // Going back from page i needs tool i-1, including from the finish page at index
            // tools.Count; from page 0 no tool is requested.
            return NavigateWithTool(ActivePageIndex > 0 ? tools[ActivePageIndex - 1] : null, ChangeToolScreenModel.WorkflowNavigation.Previous);
        }

        protected override void AddPages()
        {
            var dataService = Controller.MachineServices.DataService;
            // The reference point is read once and shared by all tool pages.
            var referencePoint = dataService.GetMachineObject(RobotArmModel.ReferencePointReference);
            foreach (var tool in tools)
            {
                AddPage(new TeachPositionScreenView(), new TeachPositionScreenModel(this, StatusText, referencePoint, position =>
                {
                    // The tool is read again at save time, so the update starts from its current
                    // stored state.
                    var update = dataService.GetMachineObject(tool.GetReference()).CreateUpdateObject();
                    update.SetValue("CalibrationLeftHead", RobotArmModel.TeachingReference - position);
                    dataService.SaveMachineObject(update);
                })
                {
                    RobotArmModel = RobotArmModel,
                    TitleDescription = tool.Name
                });
            }
        }
    }
}
