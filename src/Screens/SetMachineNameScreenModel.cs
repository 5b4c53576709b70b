using Telbezo.Palplus.Resources;

namespace Telbezo.Palplus.LocalTerminal.Application.Screens
{
    /// <summary>
    /// Enters the machine's name; OK saves it to the machine.
    /// </summary>
    public class SetMachineNameScreenModel : EnterTextScreenModel
    {
        public SetMachineNameScreenModel()
            : base(TerminalResources.Task_SetMachineName, TerminalResources.StatusText_InstallationTasks, null, null)
        {
        }

        protected override void HandleScreenCreated(object sender, System.EventArgs e)
        {
            Text = Controller.MachineServices.DataService.MachineName;
        }

        protected override void Confirm()
        {
            Controller.MachineServices.DataService.MachineName = Text;
            Controller.CloseTaskScreen();
        }
    }

    /// <summary>
    /// The text screen of the machine name.
    /// </summary>
    public class SetMachineNameScreenView : EnterTextScreenView
    {
    }
}
