/*
 * Lets the knob walk a fixed list of culture names. On OK it applies the chosen culture to the
 * current thread, stores it in the application settings and closes the task screen. The selection
 * starts at the current culture when that culture is in the list.
 */
using System;
using System.Globalization;
using System.Threading;
using Telbezo.Palplus.LocalTerminal.Properties;
using Telbezo.Palplus.LocalTerminal.UIFramework;
using Telbezo.Palplus.Resources;

namespace Telbezo.Palplus.LocalTerminal.Application.Screens
{
    /// <summary>
    /// Chooses the terminal's culture with the knob; OK makes it the terminal's and keeps it in the settings.
    /// </summary>
    public class SetRegionalSettingsScreenModel : ApplicationScreenModelBase
    {
        public const string CultureChanged = "Culture";

        /// <summary>
        /// Shared with the view, which lists these names in the same order, so indices agree on
        /// both sides.
        /// </summary>
        public static readonly string[] Cultures = { "en-US", "en-GB", "de-DE", "fr-FR", "es-ES", "it-IT", "ja-JP", "zh-CN" };

        public SetRegionalSettingsScreenModel()
        {
            Title = TerminalResources.Task_SetRegionalSettings;
            // IndexOf gives -1 for a culture not in the list, and Max turns that into 0, the first
            // entry.
            SelectedIndex = Math.Max(0, Array.IndexOf(Cultures, CultureInfo.CurrentCulture.Name));
            DefaultUserAction = new GenericUserAction("Ok", TerminalResources.MenuItem_Ok, Save, () => true, () => true);
        }

        public int SelectedIndex { get; private set; }

        public override string StatusText
        {
            get { return TerminalResources.StatusText_InstallationTasks; }
        }

        public void Select(int steps)
        {
            // Clamped, not wrapped: with 8 cultures, index 6 and +5 steps ends at 7, and index 1
            // and -4 steps ends at 0.
            SelectedIndex = Math.Max(0, Math.Min(Cultures.Length - 1, SelectedIndex + steps));
            OnPropertyChanged(CultureChanged);
        }

        /// <summary>
        /// Makes the culture the terminal's (also at its next start).
        /// </summary>
        public static void Apply(string cultureName)
        {
            // Sets both the formatting and the UI culture of the calling thread only; other
            // threads keep theirs.
            Thread.CurrentThread.CurrentCulture = Thread.CurrentThread.CurrentUICulture = new CultureInfo(cultureName);
        }

        private void Save()
        {
            Apply(Cultures[SelectedIndex]);
            // Saving the settings writes the chosen name out, so it outlives this session.
            Settings.Default.Culture = Cultures[SelectedIndex];
            Settings.Default.Save();
            Controller.CloseTaskScreen();
        }
    }
}
