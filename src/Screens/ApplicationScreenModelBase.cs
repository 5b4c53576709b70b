using Telbezo.Palplus.LocalTerminal.Application.Main;
using Telbezo.Palplus.LocalTerminal.UIFramework;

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
    }
}
