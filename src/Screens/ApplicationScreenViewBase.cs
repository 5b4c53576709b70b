using Telbezo.Palplus.LocalTerminal.UIFramework;

namespace Telbezo.Palplus.LocalTerminal.Application.Screens
{
    /// <summary>
    /// Base of the application's screen views.
    /// </summary>
    public class ApplicationScreenViewBase : ScreenViewBase
    {
    }
}
