/*
 * Picks one of a fixed list of user roles for the terminal. The plain User role applies at once.
 * Any higher role first opens a password screen whose answer is compared with the stored setting.
 * Its menu sets, changes or resets that stored password, and each save raises ActionsChanged. When
 * the screen is created, the selection starts at the controller's current role.
 */
using System;
using System.Collections.Generic;
using Telbezo.Palplus.Base;
using Telbezo.Palplus.LocalTerminal.Application.UserActions;
using Telbezo.Palplus.LocalTerminal.Properties;
using Telbezo.Palplus.LocalTerminal.UIFramework;
using Telbezo.Palplus.Resources;

namespace Telbezo.Palplus.LocalTerminal.Application.Screens
{
    /// <summary>
    /// Chooses the user role of the terminal; a role above the plain user needs the password.
    /// Its menu sets, changes or resets the password.
    /// </summary>
    public class ChangeUserRoleScreenModel : ApplicationScreenModelBase
    {
        public const string SelectedUserRoleChanged = "SelectedUserRole";

        /// <summary>
        /// This order is both the knob order and the row order of the view's list, so an index here
        /// is a list position.
        /// </summary>
        public static readonly AccessLevels[] UserRoles =
        {
            AccessLevels.User, AccessLevels.SuperUser, AccessLevels.Service, AccessLevels.ServicePlus, AccessLevels.Admin
        };

        public ChangeUserRoleScreenModel()
        {
            Title = TerminalResources.MenuItem_About;
            SelectedUserRole = AccessLevels.User;
        }

        public AccessLevels SelectedUserRole { get; private set; }

        public override string StatusText
        {
            get { return string.Format(TerminalResources.StatusText_UserRole, Controller.UserRole); }
        }

        public override IEnumerable<IUserAction> UserActions
        {
            get
            {
                var menuPath = new string[0];
                // New action instances are built on every read.
                return new IUserAction[]
                {
                    new SetPasswordUserAction(this, menuPath),
                    new ChangePasswordUserAction(this, menuPath),
                    new ResetPasswordUserAction(this, menuPath)
                };
            }
        }

        public void SelectUserRole(int steps)
        {
            // For example, from Service (index 2), +5 gives 7, clamped to Admin at 4; -9 clamps to
            // User at 0. A role not in the list counts as index -1.
            var index = Math.Max(0, Math.Min(UserRoles.Length - 1, Array.IndexOf(UserRoles, SelectedUserRole) + steps));
            SelectedUserRole = UserRoles[index];
            OnPropertyChanged(SelectedUserRoleChanged);
        }

        /// <summary>
        /// Makes the selected role the terminal's; above the plain user only with the right password.
        /// </summary>
        public void ApplySelectedUserRole()
        {
            // The role is captured before the password screen opens, so the role set is the one
            // selected when the knob was pressed.
            var role = SelectedUserRole;
            if (role == AccessLevels.User)
            {
                SetUserRole(role);
                return;
            }

            EnterText(TerminalResources.Title_Password, string.Empty, password =>
            {
                // An exact string comparison with the saved password.
                if (password == Settings.Default.Password)
                {
                    SetUserRole(role);
                }
                else
                {
                    // On a wrong password, the error dialog shows and the role stays unchanged.
                    ScreenHelper.ShowErrorDialog(Controller.TerminalShell, Controller.DefaultDialogTitle, ModelTranslations.FormatMessage(MessagesKeys.MessageWrongPassword));
                }
            });
        }

        public void ChangePassword()
        {
            EnterText(TerminalResources.Title_NewPassword, string.Empty, SavePassword);
        }

        public void ResetPassword()
        {
            // Reset saves a fixed password the same way as an entered one.
            SavePassword("0000");
        }

        protected override void HandleScreenCreated(object sender, EventArgs e)
        {
            // This overrides the User selection set in the constructor with the role in effect.
            SelectedUserRole = Controller.UserRole;
        }

        private void EnterText(string title, string text, Action<string> confirm)
        {
            Controller.ActivateNextScreen(new EnterTextScreenView(), new EnterTextScreenModel(title, StatusText, text, confirm));
        }

        private void SetUserRole(AccessLevels role)
        {
            Controller.UserRole = role;
            // The status text shows the role, so it is refreshed.
            OnPropertyChanged(StatusTextChanged);
        }

        private void SavePassword(string password)
        {
            Settings.Default.Password = password;
            // The setting is persisted at once, and the menu is told that its actions may have
            // changed.
            Settings.Default.Save();
            OnActionsChanged(EventArgs.Empty);
        }
    }
}
