/*
 * These tests cover changing the user role, which is reached from the About menu, the password
 * kept in Settings.Default, and editing text on EnterTextScreenModel. ChooseRole is the shared
 * helper that selects a role with the knob and then types a password. Settings.Default is shared
 * by every test, so each test that depends on the password sets it first, and the wrong-password
 * test puts back "0000" in a finally block.
 */
using System.Linq;
using System.Windows.Forms;
using Telbezo.Palplus.Base;
using Telbezo.Palplus.LocalTerminal.Application.Screens;
using Telbezo.Palplus.LocalTerminal.Properties;
using Xunit;

namespace LocalTerminal.Tests
{
    /// <summary>
    /// User role and password, text entry.
    /// </summary>
    public class UserRoleAndTextTests
    {
        [Fact]
        public void ServiceUserSetsThePasswordWhichIsKeptUntilReset()
        {
            // The password is set to a known value before the terminal starts.
            Settings.Default.Password = "0000";
            using (var terminal = new Terminal())
            {
                ChooseRole(terminal, AccessLevels.Service, "0000");
                Assert.Equal(AccessLevels.Service, terminal.Controller.UserRole);
                terminal.Press(Keys.F2);
                // An item that ends in "(-)" is offered but can't be chosen, so reset is
                // unavailable while the password is still the starting one.
                Assert.Equal(new[] { "Set password", "Reset password (-)" }, terminal.Shell.MenuItems);
                // A second F2 closes the menu again.
                terminal.Press(Keys.F2);

                terminal.Menu("Set password");
                terminal.Type("7b");
                // Reload reads the saved settings back, which shows the new password was stored
                // and not only held in memory.
                Settings.Default.Reload();
                Assert.Equal("7b", Settings.Default.Password);
                terminal.Press(Keys.F2);
                // Once a password has been set, reset is the only item offered, and it can be
                // chosen.
                Assert.Equal(new[] { "Reset password" }, terminal.Shell.MenuItems);
                terminal.Press(Keys.F2);

                terminal.Menu("Reset password");
                Settings.Default.Reload();
                // Reset puts the password back to "0000".
                Assert.Equal("0000", Settings.Default.Password);
            }
        }

        [Fact]
        public void WrongPasswordIsRefusedAndOnlyAnAdminMayChangeIt()
        {
            Settings.Default.Password = "1";
            try
            {
                using (var terminal = new Terminal())
                {
                    // The stored password is "1", so typing "0000" is refused and the role stays
                    // User.
                    ChooseRole(terminal, AccessLevels.Admin, "0000");
                    Assert.Contains("The password is wrong.", terminal.Shell.MessageText);
                    Assert.Equal(AccessLevels.User, terminal.Controller.UserRole);
                    // Enter closes the error message.
                    terminal.Press(Keys.Enter);

                    // The next Enter and the typed "1", which is the stored password, grant Admin.
                    terminal.Press(Keys.Enter);
                    terminal.Type("1");
                    Assert.Equal(AccessLevels.Admin, terminal.Controller.UserRole);
                    terminal.Press(Keys.F2);
                    // An admin is offered only a password change.
                    Assert.Equal(new[] { "Change password" }, terminal.Shell.MenuItems);
                }
            }
            finally
            {
                // The shared setting is put back so other tests see "0000" again.
                Settings.Default.Password = "0000";
            }
        }

        [Fact]
        public void TextActionsChangeTheTextOnlyOutsideEditMode()
        {
            using (var terminal = new Terminal())
            {
                // With a null password the helper stops on the text entry screen.
                ChooseRole(terminal, AccessLevels.SuperUser, null);
                var text = terminal.Screen<EnterTextScreenModel>();
                // This sequence leaves the text as "2".
                terminal.Press(Keys.Enter, Keys.Down, Keys.Down, Keys.Enter);
                Assert.Equal("2", text.Text);
                // These menu actions change the text only because edit mode is off.
                terminal.Menu("Insert space");
                Assert.Equal("2 ", text.Text);
                terminal.Menu("Delete character");
                Assert.Equal("2", text.Text);

                // In edit mode every menu item ends in "(-)", so none can be chosen.
                terminal.Press(Keys.Enter, Keys.F2);
                Assert.All(terminal.Shell.MenuItems, item => Assert.EndsWith("(-)", item));
                terminal.Press(Keys.Enter, Keys.F2);
                // After this sequence the text has a second "2" added, not a change from a menu
                // action.
                Assert.Equal("22", text.Text);

                // Enter leaves edit mode, so clearing the text works again.
                terminal.Press(Keys.Enter);
                terminal.Menu("Clear text");
                Assert.Equal(string.Empty, text.Text);
            }
        }

        /// <summary>
        /// Home Menu, About, the role with the knob, then the password (left on the text screen when null).
        /// </summary>
        internal static void ChooseRole(Terminal terminal, AccessLevels role, string password)
        {
            terminal.Menu("About");
            // The number of Down presses is the role's position in UserRoles; a role that is not
            // listed gives -1, and Enumerable.Repeat throws on a negative count.
            var steps = System.Array.IndexOf(ChangeUserRoleScreenModel.UserRoles, role);
            terminal.Press(Enumerable.Repeat(Keys.Down, steps).Concat(new[] { Keys.Enter }).ToArray());
            // Without a password the helper leaves the terminal on the text entry screen.
            if (password != null)
            {
                terminal.Type(password);
            }
        }
    }
}
