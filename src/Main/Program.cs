/*
 * Boots the terminal. Main takes the machine file from the first argument or falls back to
 * stubs/machine.xml. Start then builds the machine services, the shell and the controller, and the
 * WinForms message loop runs on the shell. Start applies a saved culture, registers the main menu
 * actions and one options menu entry, and installs the terminal's synchronization context. It then
 * shows the module list as the first screen. The arm models are built from the machine's arm
 * objects, keyed by robot resource.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading;
using System.Windows.Forms;
using Telbezo.Palplus.Base;
using Telbezo.Palplus.Base.Exceptions;
using Telbezo.Palplus.Base.ParameterFramework;
using Telbezo.Palplus.LocalTerminal.Application.Extensions;
using Telbezo.Palplus.LocalTerminal.Application.Screens;
using Telbezo.Palplus.LocalTerminal.Application.UserActions;
using Telbezo.Palplus.LocalTerminal.Properties;
using Telbezo.Palplus.LocalTerminal.Application.Utilities;
using Telbezo.Palplus.LocalTerminal.UIFramework;
using Telbezo.Palplus.LocalTerminal.UIFramework.Extensions;
using Telbezo.Palplus.PalPlusApi;
using Telbezo.Palplus.PalPlusObjects.MachineObjects;
using Telbezo.Palplus.Resources;

namespace Telbezo.Palplus.LocalTerminal.Application.Main
{
    /// <summary>
    /// The start of the terminal: <c>LocalTerminal.exe [machine.xml]</c>.
    /// </summary>
    public static class Program
    {
        [STAThread]
        public static int Main(string[] args)
        {
            TerminalController controller;
            try
            {
                // Only a PalException becomes exit code 1 with a message on standard error; any
                // other exception leaves Main unhandled.
                controller = Start(args.Length > 0 ? args[0] : Path.Combine("stubs", "machine.xml"));
            }
            catch (PalException e)
            {
                Console.Error.WriteLine("The terminal cannot start: " + e.Message);
                return 1;
            }

            System.Windows.Forms.Application.Run(controller.TerminalShell);
            return 0;
        }

        /// <summary>
        /// Connects to the machine, builds the controller with its arms and menus, opens the shell
        /// and shows the home screen.
        /// </summary>
        public static TerminalController Start(string machineFile)
        {
            var machineServices = new PalMachineServices(machineFile);
            // The culture is applied before the shell and the first screen are created.
            if (!string.IsNullOrEmpty(Settings.Default.Culture))
            {
                SetRegionalSettingsScreenModel.Apply(Settings.Default.Culture);
            }

            // Turned off so that WinForms does not install its own synchronization context,
            // neither when the shell is created nor in Application.Run. The terminal context set
            // below therefore stays in place.
            WindowsFormsSynchronizationContext.AutoInstall = false;
            var shell = new TerminalShell();
            var controller = new TerminalController(machineServices, shell, CreateRobotArmModels(machineServices.DataService));
            controller.MainMenuUserActions.Add(new ActivateToolListScreenUserAction(controller, new string[0]));
            controller.MainMenuUserActions.Add(new ActivateChangeUserRoleScreenUserAction(controller, new string[0]));
            TerminalOptionsMenuExtensions.Register(new ExchangeSyringeScreenMenuOption());
            // This must come after the controller exists, because the context is built on it, and
            // before the shell is shown.
            SynchronizationContext.SetSynchronizationContext(new TerminalSynchronizationContext(controller));
            shell.Show();
            // The last argument false lists all modules, not just tools.
            controller.ActivateNextScreen(
                new ModuleListScreenView(),
                new ModuleListScreenModel(TerminalResources.Title_Modules, TerminalResources.StatusText_Modules, false));
            return controller;
        }

        /// <summary>
        /// One arm model per arm object of the machine, on the head named by its <c>Side</c> parameter.
        /// </summary>
        private static IDictionary<RobotResources, IRobotArmModel> CreateRobotArmModels(IMachineDataService dataService)
        {
            var robotArms = new Dictionary<RobotResources, IRobotArmModel>();
            // Each arm object is read with its device information fragment.
            foreach (var robotArm in dataService.GetMachineObjects(MachineObjectReference.FromDescription(RobotArmBasic.TypeName), ParameterFragment.DeviceInformation))
            {
                var resource = RobotArmBasicModel.GetRobotResource(robotArm);
                var description = robotArm.MachineObjectDescription;
                // The Lsi description is checked before the Rsi one, and any other arm gets the
                // Rtc model.
                if (description.IsDerivedFrom("RobotArmLsiDescription"))
                {
                    // The indexer overwrites, so if two arms map to the same resource, the later
                    // one wins.
                    robotArms[resource] = new RobotArmLsiModel(dataService, resource);
                }
                else if (description.IsDerivedFrom("RobotArmRsiDescription"))
                {
                    robotArms[resource] = new RobotArmRsiModel(dataService, resource);
                }
                else
                {
                    robotArms[resource] = new RobotArmRtcModel(dataService, resource);
                }
            }

            return robotArms;
        }
    }
}
