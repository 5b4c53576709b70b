using Telbezo.Palplus.LocalTerminal.UIFramework;
using Telbezo.Palplus.Resources;

namespace Telbezo.Palplus.LocalTerminal.Application.Screens
{
    /// <summary>
    /// Enters the comment of a backup; OK writes the backup file of the machine data.
    /// </summary>
    public class MakeUserBackupScreenModel : EnterTextScreenModel
    {
        public MakeUserBackupScreenModel(string comment)
            : base(TerminalResources.Task_MakeBackup, TerminalResources.StatusText_InstallationTasks, comment, null)
        {
        }

        protected override void Confirm()
        {
            var file = Controller.MachineServices.DataService.CreateBackup(Text);
            Controller.CloseTaskScreen();
            ScreenHelper.ShowInfoDialog(Controller.TerminalShell, Controller.DefaultDialogTitle, ModelTranslations.FormatMessage(MessagesKeys.MessageBackupWritten, file));
        }
    }

    /// <summary>
    /// The text screen of the backup comment.
    /// </summary>
    public class MakeUserBackupScreenView : EnterTextScreenView
    {
    }
}
