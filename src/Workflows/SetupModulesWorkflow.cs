/*
 * Builds one name-entry page per module, in the order the module sequence yields them: each page
 * pairs an EnterTextScreenView with a SetModuleNameScreenModel fed with the module's data as the
 * data service returns it. The base gets null where the teach workflows pass a robot arm model.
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
    /// Sets up each incubator and valve drive: its name.
    /// </summary>
    public class SetupModulesWorkflow : InstallationWorkflowBase
    {
        /// <summary>
        /// Stored as passed and enumerated only when AddPages runs, so a deferred query is
        /// evaluated then; an empty sequence adds no pages.
        /// </summary>
        private readonly IEnumerable<IMachineObjectData> modules;

        public SetupModulesWorkflow(TerminalController controller, IEnumerable<IMachineObjectData> modules)
            : base(controller, null)
        {
            this.modules = modules;
        }

        protected override string StatusText
        {
            get { return TerminalResources.Task_SetupModules; }
        }

        protected override void AddPages()
        {
            foreach (var module in modules)
            {
                // The passed module supplies only its reference; the screen model works on the
                // object the data service returns when the page is built.
                AddPage(new EnterTextScreenView(), new SetModuleNameScreenModel(Controller.MachineServices.DataService.GetMachineObject(module.GetReference()), StatusText));
            }
        }
    }
}
