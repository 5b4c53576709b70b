/*
 * Installation workflow with one check page per module, each given the module and the arm model,
 * followed by the finish page. Navigation is the inherited one, with no tool changes.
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
    /// Moves to the teach point of each teachable module for the operator to check.
    /// </summary>
    public class CheckModulesWorkflow : InstallationWorkflowBase
    {
        private readonly IEnumerable<IMachineObjectData> modules;

        public CheckModulesWorkflow(TerminalController controller, IRobotArmModel robotArmModel, ParkStationModel parkStationModel, IEnumerable<IMachineObjectData> modules)
            : base(controller, robotArmModel)
        {
            // Kept as given and enumerated when the pages are built.
            this.modules = modules;
        }

        protected override string StatusText
        {
            get { return TerminalResources.Task_CheckTeachingModules; }
        }

        protected override void AddPages()
        {
            foreach (var module in modules)
            {
                AddPage(new CheckTeachingScreenViewBase(), new CheckTeachingScreenModelBase(this) { MachineObject = module, RobotArmModel = RobotArmModel });
            }
        }
    }
}
