using System;
using System.Collections.Generic;
using Telbezo.Palplus.Base;
using Telbezo.Palplus.LocalTerminal.Application.Screens;
using Telbezo.Palplus.LocalTerminal.UIFramework;
using NLog;
using Telbezo.Palplus.LocalTerminal.Properties;
using Telbezo.Palplus.Resources;

namespace Telbezo.Palplus.LocalTerminal.Application.UserActions
{
    /// <summary>
    /// An action to change the service password.
    /// </summary>
    /// <seealso cref="AbstractMenuUserAction"/>
    internal class SetPasswordUserAction : AbstractUserAction
    {
        /// <summary>
        /// Logger for this action; Execute writes no log entries itself.
        /// </summary>
        private static readonly Logger logger =
            LogManager.GetLogger(typeof(SetPasswordUserAction).FullName);

        private readonly ChangeUserRoleScreenModel changeUserRoleScreenModel;

        /// <summary>
        /// Initializes a new instance of the <see cref="SetPasswordUserAction"/> class.
        /// </summary>
        /// <param name="changeUserRoleScreenModel">The change password screen model on that this instance should act on.</param>
        /// <param name="menuPath">The menu path to this user action.</param>
        public SetPasswordUserAction(ChangeUserRoleScreenModel changeUserRoleScreenModel, IEnumerable<string> menuPath)
            : base(TerminalResources.MenuItem_SetPassword, menuPath)
        {
            // Fail at construction, so the properties below can dereference the screen model.
            if (changeUserRoleScreenModel == null)
            {
                throw new ArgumentNullException("changeUserRoleScreenModel");
            }

            this.changeUserRoleScreenModel = changeUserRoleScreenModel;
        }

        /// <summary>
        /// Evaluates whether user have sufficient rights for specific action
        /// </summary>
        /// <param name="role"> Access Level to be checked</param>
        /// <returns></returns>
        public override bool HasPermission(AccessLevels role)
        {
            // Only the Service flag grants this, unlike reset, which also accepts ServicePlus.
            return ((role & AccessLevels.Service) > 0);
        }

        /// <summary>
        /// Gets a value indicating whether the user action is available.
        /// </summary>
        /// <value>
        /// <c>true</c> if this instance is available; otherwise, <c>false</c>.
        /// </value>
        public override bool IsAvailable
        {
            get
            {
                // Without a controller there is no user role to check, so the action is hidden.
                var controller = changeUserRoleScreenModel.Controller;

                if (controller == null)
                {
                    return false;
                }

                // Requires the Service role selected and the stored password equal to "0000". Once
                // a different password is stored, only reset is offered.
                return HasPermission(controller.UserRole) && changeUserRoleScreenModel.SelectedUserRole == AccessLevels.Service && Settings.Default.Password.Equals("0000");
            }
        }

        /// <summary>
        /// Execute this action 
        /// </summary>
        public override void Execute()
        {
            // The screen model collects and stores the new password.
            changeUserRoleScreenModel.ChangePassword();
        }
    }
}
