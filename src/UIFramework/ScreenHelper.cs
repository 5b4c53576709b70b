using System.Globalization;
using System.Resources;
using Telbezo.Palplus.Base.Exceptions;
using Telbezo.Palplus.PalPlusApi.Task;

namespace Telbezo.Palplus.LocalTerminal.UIFramework
{
    /// <summary>
    /// Message dialogs of the shell: modal boxes closed with Enter.
    /// </summary>
    public static class ScreenHelper
    {
        public static void ShowErrorDialog(TerminalShell shell, string title, string text)
        {
            shell.ShowMessage(title, text, true);
        }

        public static void ShowInfoDialog(TerminalShell shell, string title, string text)
        {
            shell.ShowMessage(title, text, false);
        }
    }

    /// <summary>
    /// Turns message keys into the terminal's texts.
    /// </summary>
    public static class ModelTranslations
    {
        private static readonly ResourceManager messages =
            Telbezo.Palplus.Resources.TerminalResources.ResourceManager;

        public static string FormatMessage(string key, params object[] args)
        {
            var text = messages.GetString(key, CultureInfo.CurrentUICulture) ?? key;
            return args == null || args.Length == 0 ? text : string.Format(CultureInfo.CurrentCulture, text, args);
        }

        /// <summary>
        /// The translated error of a failed task whose exception is a localized <see cref="PalException"/>, else null.
        /// </summary>
        public static string GetLocalizedRuntimeError(this Task task)
        {
            var exception = task.Exception as PalException;
            if (exception == null || !exception.IsLocalized())
            {
                return null;
            }

            return FormatMessage(exception.LocalizationKey, exception.LocalizationArguments);
        }
    }
}
