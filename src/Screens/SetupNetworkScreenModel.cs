using Telbezo.Palplus.LocalTerminal.UIFramework;
using Telbezo.Palplus.Resources;

namespace Telbezo.Palplus.LocalTerminal.Application.Screens
{
    /// <summary>
    /// The network setup, which the terminal's own system (Windows CE) provides; here it only informs. OK closes the task.
    /// </summary>
    public class SetupNetworkScreenModel : ApplicationScreenModelBase
    {
        public SetupNetworkScreenModel()
        {
            Title = TerminalResources.Task_SetupNetwork;
            InfoText = TerminalResources.InfoText_SetupNetwork;
            DefaultUserAction = new GenericUserAction("Ok", TerminalResources.MenuItem_Ok, () => Controller.CloseTaskScreen(), () => true, () => true);
        }
    }

    /// <summary>
    /// Shows the network setup's text.
    /// </summary>
    public class SetupNetworkScreenView : InstructionScreenViewBase
    {
    }
}
