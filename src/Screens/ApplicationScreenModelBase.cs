using Telbezo.Palplus.LocalTerminal.Application.Main;
using Telbezo.Palplus.LocalTerminal.UIFramework;
using Telbezo.Palplus.PalPlusApi.Task;
using Telbezo.Palplus.Resources;

namespace Telbezo.Palplus.LocalTerminal.Application.Screens
{
    /// <summary>
    /// Base of the application's screen models, which work with the terminal controller.
    /// </summary>
    public abstract class ApplicationScreenModelBase : ScreenModelBase
    {
        public new TerminalController Controller
        {
            get { return (TerminalController)base.Controller; }
        }

        /// <summary>
        /// Shows why an activity task failed: its localized error, else the general activity failure.
        /// </summary>
        protected void ShowRuntimeError(Task task)
        {
            var message = task.GetLocalizedRuntimeError() ?? ModelTranslations.FormatMessage(MessagesKeys.ActivityExecution_General);
            ScreenHelper.ShowErrorDialog(Controller.TerminalShell, Controller.DefaultDialogTitle, message);
        }
    }
}
