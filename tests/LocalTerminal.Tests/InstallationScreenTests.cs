/*
 * Checks the installation screen's task list: which of its thirteen tasks are executable for a
 * role and machine state, when its OK closes it, and what several tasks write to the machine or
 * the settings. Show sets the role and activates a new screen directly. OpenTask moves the
 * selection down to a task and opens it with Enter, and the tests then drive that task's pages by
 * keys and menu entries. Tasks are addressed by position: 0 is the culture, 1 date and time, 2 the
 * machine name, 4 drive calibration and 12 the backup.
 */
using System.Globalization;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using Telbezo.Palplus.Base;
using Telbezo.Palplus.Base.ParameterFramework;
using Telbezo.Palplus.LocalTerminal.Application.Screens;
using Telbezo.Palplus.LocalTerminal.Properties;
using Xunit;

namespace LocalTerminal.Tests
{
    /// <summary>
    /// The installation screen, shown by code, and its settings tasks.
    /// </summary>
    public class InstallationScreenTests
    {
        /// <summary>
        /// Each row gives, in list order, a T or F for whether every task is executable, plus the
        /// reason each blocked task from the fifth on must show. For example, an admin with the X
        /// drive uncalibrated gets TTTFTFFFFTFFT. The drive-calibration task at index 4 stays
        /// executable, while tasks 5 to 8, 10 and 11 say the drives are not calibrated.
        /// </summary>
        [Theory]
        [InlineData("machine.xml", AccessLevels.Service, false, "TTTFTTTTFTTTT", "The reference point is not defined.")]
        [InlineData("machine.xml", AccessLevels.User, false, "FFFFFFFFFFFFF", "The reference point is not defined.")]
        [InlineData("machine.xml", AccessLevels.Admin, true, "TTTFTFFFFTFFT", "The drives are not calibrated.")]
        [InlineData("two-arms.xml", AccessLevels.Service, false, "TTTFFFFFFFFFT", "A park station is needed for this task.")]
        [InlineData("no-arm.xml", AccessLevels.Service, false, "TTTFFFFFFFFFT", "A robot arm is needed for this task.")]
        public void TasksAreExecutableByRoleAndMachineState(string machine, AccessLevels role, bool notCalibrated, string executable, string reason)
        {
            using (var terminal = new Terminal(machine))
            {
                if (notCalibrated)
                {
                    // Clearing IsCalibrated on a single drive is enough to switch the row to the
                    // calibration reason.
                    terminal.Update("X Drive", drive => drive.SetValue("IsCalibrated", false));
                }

                var tasks = Show(terminal, role).TaskList.ToList();
                Assert.Equal(executable, new string(tasks.Select(task => task.IsExecutable ? 'T' : 'F').ToArray()));
                // The first four tasks never carry a reason, even when blocked, as index 3 is in
                // every row.
                Assert.All(tasks.Take(4), task => Assert.True(string.IsNullOrEmpty(task.NotExecutableInfo)));
                // Executable tasks are left out of the reason check.
                Assert.All(tasks.Skip(4).Where(task => !task.IsExecutable), task => Assert.Equal(reason, task.NotExecutableInfo));
            }
        }

        [Fact]
        public void OkClosesTheScreenOnlyWhenNoExecutableTaskIsOpen()
        {
            using (var terminal = new Terminal())
            {
                var screen = Show(terminal, AccessLevels.Service);
                Assert.False(screen.DefaultUserAction.IsExecutable);
                // Every task but the backup is closed, and OK must still be unavailable, so the
                // open backup task alone keeps the screen up.
                foreach (var task in screen.TaskList.Where(task => task.Name != "Create Backup File"))
                {
                    task.IsClosed = true;
                }

                Assert.False(screen.DefaultUserAction.IsExecutable);
                // Last() is the backup task, index 12 in the backup test. With it closed, F1
                // leaves for the module list.
                screen.TaskList.Last().IsClosed = true;
                terminal.Press(Keys.F1);
                Assert.IsType<ModuleListScreenModel>(terminal.Controller.CurrentScreen);
            }
        }

        [Fact]
        public void DateAndTimeAreSetOnTheMachineAndInvalidInputIsRefused()
        {
            using (var terminal = new Terminal())
            {
                var screen = Show(terminal, AccessLevels.Service);
                OpenTask(terminal, screen, 1);
                terminal.Press(Keys.Enter);
                // Each field is cleared through the menu before typing, so the typed text is the
                // whole entry.
                terminal.Menu("Clear text");
                // An impossible month and day are refused with a message naming the input. The
                // field is then opened again with Enter for a valid entry.
                terminal.Type("2027-13-40");
                Assert.Contains("2027-13-40 is not valid", terminal.Shell.MessageText);
                terminal.Press(Keys.Enter);
                terminal.Menu("Clear text");
                terminal.Type("2027-03-04");
                // Down and Enter move on to the time field.
                terminal.Press(Keys.Down, Keys.Enter);
                terminal.Menu("Clear text");
                terminal.Type("08:15");
                // The machine time is read back from the data service and formatted with the
                // invariant culture, so the check does not depend on the test thread's culture.
                Assert.Equal("2027-03-04 08:15", terminal.Controller.MachineServices.DataService.MachineTime.ToString("yyyy-MM-dd HH:mm", CultureInfo.InvariantCulture));
                terminal.Press(Keys.F1);
                Assert.True(screen.TaskList.ElementAt(1).IsClosed);
            }
        }

        [Fact]
        public void MachineNameIsSavedToTheMachine()
        {
            using (var terminal = new Terminal())
            {
                var screen = Show(terminal, AccessLevels.Service);
                OpenTask(terminal, screen, 2);
                // The editor opens on the machine's current name. Typing the new name stores it on
                // the machine and closes the task without a further key.
                Assert.Equal("PAL RTC 1", terminal.Screen<SetMachineNameScreenModel>().Text);
                terminal.Menu("Clear text");
                terminal.Type("Lab7");
                Assert.Equal("Lab7", terminal.Controller.MachineServices.DataService.MachineName);
                Assert.True(screen.TaskList.ElementAt(2).IsClosed);
            }
        }

        [Fact]
        public void ChosenCultureBecomesTheTerminalsAndIsKeptWithTheStoredPassword()
        {
            var original = CultureInfo.CurrentCulture;
            try
            {
                // A fresh settings folder: the password is the default one, stored nowhere.
                var local = System.Environment.GetFolderPath(System.Environment.SpecialFolder.LocalApplicationData);
                // Deleting every LocalTerminal.Tests* folder under each first-level folder of
                // LocalApplicationData removes the per-user settings, so the Reload below starts
                // from the defaults.
                foreach (var folder in Directory.GetDirectories(local).SelectMany(company => Directory.GetDirectories(company, "LocalTerminal.Tests*")))
                {
                    Directory.Delete(folder, true);
                }

                Settings.Default.Reload();
                using (var terminal = new Terminal())
                {
                    var screen = Show(terminal, AccessLevels.Admin);
                    OpenTask(terminal, screen, 0);
                    // The key presses pick and confirm an entry of the culture list. The choice is
                    // applied to the current thread at once and the task is closed.
                    terminal.Press(Keys.Up, Keys.Up, Keys.Down, Keys.Down, Keys.F1);
                    Assert.Equal("de-DE", CultureInfo.CurrentCulture.Name);
                    Assert.True(screen.TaskList.First().IsClosed);
                }

                // Reloading from disk shows the choice was saved, not just held in memory.
                Settings.Default.Reload();
                Assert.Equal("de-DE", Settings.Default.Culture);
                using (var terminal = new Terminal())
                {
                    // A second terminal must still accept the service role with the default
                    // password, so saving the culture kept the password as it was.
                    UserRoleAndTextTests.ChooseRole(terminal, AccessLevels.Service, "0000");
                    Assert.Equal(AccessLevels.Service, terminal.Controller.UserRole);
                }
            }
            finally
            {
                // Clearing and saving the culture and restoring both thread cultures keeps later
                // tests from running under the chosen culture.
                Settings.Default.Culture = string.Empty;
                Settings.Default.Save();
                System.Threading.Thread.CurrentThread.CurrentCulture = System.Threading.Thread.CurrentThread.CurrentUICulture = original;
            }
        }

        [Fact]
        public void BackupFileIsWrittenWithTheComment()
        {
            using (var terminal = new Terminal())
            {
                var screen = Show(terminal, AccessLevels.Service);
                OpenTask(terminal, screen, 12);
                terminal.Press(Keys.F1);
                // The path is taken from the message. The greedy group runs from the first "file "
                // to the last ".xml" in the text.
                var file = System.Text.RegularExpressions.Regex.Match(terminal.Shell.MessageText, "file (.*\\.xml)").Groups[1].Value;
                var backup = File.ReadAllText(file);
                // The backup must hold the comment and the parameters with their units, as the cm
                // value shows.
                Assert.Contains("Comment=\"Backup after installation\"", backup);
                Assert.Contains("<Parameter Name=\"RackType\" Value=\"Rack Type VT54\" />", backup);
                Assert.Contains("<Parameter Name=\"MinRetrHeight\" Value=\"10\" Unit=\"cm\" />", backup);
                Assert.True(screen.TaskList.Last().IsClosed);
            }
        }

        [Fact]
        public void CalibrateDrivesFromTheScreenCalibratesAndHomesTheDrivesAndEndsMarkedClosed()
        {
            using (var terminal = new Terminal())
            {
                // Update returns each drive's reference. All three drives start uncalibrated and
                // unhomed, which keeps task 5 blocked.
                var drives = new[] { "X Drive", "Y Drive", "Z Drive" }.Select(name => terminal.Update(name, drive => { drive.SetValue("IsCalibrated", false); drive.SetValue("IsHomed", false); })).ToList();
                var screen = Show(terminal, AccessLevels.Service);
                Assert.False(screen.TaskList.ElementAt(5).IsExecutable);
                OpenTask(terminal, screen, 4);
                terminal.Press(Keys.F1);
                // The exact type test matches only the plain closing instruction page, not a
                // screen derived from it.
                terminal.Pump(() => terminal.Controller.CurrentScreen.GetType() == typeof(InstructionScreenModelBase));
                terminal.Press(Keys.F1);
                // The same screen instance is back, so the task states checked next are those of
                // the list shown before the workflow.
                Assert.Same(screen, terminal.Controller.CurrentScreen);
                Assert.True(screen.TaskList.ElementAt(4).IsClosed);
                Assert.All(drives, drive => Assert.Equal(new object[] { true, true }, new[] { "IsCalibrated", "IsHomed" }.Select(flag => terminal.Controller.MachineServices.DataService.GetMachineObject(drive).GetParameter(flag).Value)));
                // Calibrating the drives unblocks the next task.
                Assert.True(screen.TaskList.ElementAt(5).IsExecutable);
            }
        }

        private static InstallationScreenModel Show(Terminal terminal, AccessLevels role)
        {
            terminal.Controller.UserRole = role;
            var screen = new InstallationScreenModel();
            terminal.Controller.ActivateNextScreen(new TaskListScreenView(), screen);
            return screen;
        }

        private static void OpenTask(Terminal terminal, TaskListScreenModel screen, int index)
        {
            // Moves down from the current selection, so only a task at or below it can be opened.
            // A smaller index gives a negative count, and Enumerable.Repeat throws.
            terminal.Press(Enumerable.Repeat(Keys.Down, index - screen.SelectedIndex).Concat(new[] { Keys.Enter }).ToArray());
        }
    }
}
