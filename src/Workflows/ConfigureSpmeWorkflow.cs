/*
 * Installation workflow with one tool parameter page per SPME tool, in the given order, followed
 * by the finish page. Each page gets the workflow's status text, the tool, a true flag and the arm
 * model.
 */
using System.Collections.Generic;
using Telbezo.Palplus.LocalTerminal.Application.Main;
using Telbezo.Palplus.LocalTerminal.Application.Screens;
using Telbezo.Palplus.LocalTerminal.Application.Utilities;
using Telbezo.Palplus.PalPlusApi;
using Telbezo.Palplus.Resources;

namespace Telbezo.Palplus.LocalTerminal.Application.Workflows
{
    /// <summary>
    /// Sets and saves the parameters of each SPME tool.
    /// </summary>
    public class ConfigureSpmeWorkflow : InstallationWorkflowBase
    {
        private readonly IEnumerable<IMachineObjectData> spmeTools;

        public ConfigureSpmeWorkflow(TerminalController controller, IRobotArmModel robotArmModel, ParkStationModel parkStationModel, IEnumerable<IMachineObjectData> spmeTools)
            : base(controller, robotArmModel)
        {
            // Kept as given and enumerated each time the pages are built.
            this.spmeTools = spmeTools;
        }

        protected override string StatusText
        {
            get { return TerminalResources.Task_ConfigureSpmeTool; }
        }

        protected override void AddPages()
        {
            foreach (var tool in spmeTools)
            {
                AddPage(new SetToolParameterScreenView(), new SetToolParameterScreenModel(this, StatusText, tool, true) { RobotArmModel = RobotArmModel });
            }
        }
    }
}
