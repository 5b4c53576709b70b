/*
 * Builds one teach-position page per module, in sequence order, sharing the base's robot arm
 * model. Each page's model gets this workflow, the status text, the module itself (not re-read
 * from the data service) and a callback that hands a taught position to SaveTeachPoint for that
 * module.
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
    /// Teaches the teach point of each teachable module.
    /// </summary>
    public class TeachModulesWorkflow : InstallationWorkflowBase
    {
        /// <summary>
        /// Enumerated when AddPages runs; an empty sequence gives a workflow with no pages.
        /// </summary>
        private readonly IEnumerable<IMachineObjectData> modules;

        public TeachModulesWorkflow(TerminalController controller, IRobotArmModel robotArmModel, ParkStationModel parkStationModel, IEnumerable<IMachineObjectData> modules)
            : base(controller, robotArmModel)
        {
            this.modules = modules;
        }

        protected override string StatusText
        {
            get { return TerminalResources.Task_TeachModule; }
        }

        protected override void AddPages()
        {
            foreach (var module in modules)
            {
                // In C# 5 and later each foreach iteration has its own module variable, so each
                // lambda saves to the module of its own page.
                AddPage(new TeachPositionScreenView(), new TeachPositionScreenModel(this, StatusText, module, position => SaveTeachPoint(module, position)) { RobotArmModel = RobotArmModel });
            }
        }
    }
}
