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
    /// An action to reset the service password to its default value.
    /// </summary>
    /// <seealso cref="AbstractMenuUserAction"/>
    internal class ResetPasswordUserAction : AbstractUserAction
    {
        /// <summary>
        /// Logger for this action; Execute writes no log entries itself.
        /// </summary>
        private static readonly Logger logger =
            LogManager.GetLogger(typeof(SetPasswordUserAction).FullName);

        private readonly ChangeUserRoleScreenModel changeUserRoleScreenModel;

        /// <summary>
        /// Initializes a new instance of the <see cref="ResetPasswordUserAction"/> class.
        /// </summary>
        /// <param name="changeUserRoleScreenModel">The change password screen model on that this instance should act on.</param>
        /// <param name="menuPath">The menu path to this user action.</param>
        public ResetPasswordUserAction(ChangeUserRoleScreenModel changeUserRoleScreenModel, IEnumerable<string> menuPath)
            : base(TerminalResources.MenuItem_ResetPassword, menuPath)
        {
            // Fail at construction, so every property below can dereference the screen model.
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
            // Role is a flag set. Any overlap with ServicePlus or Service grants permission, e.g.
            // a role holding only ServicePlus passes.
            return ((role & (AccessLevels.ServicePlus | AccessLevels.Service)) > 0);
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
                // Without a controller there is no current user role, so the action is treated as
                // unavailable.
                var controller = changeUserRoleScreenModel.Controller;

                if (controller == null)
                {
                    return false;
                }

                // Offered only for a permitted user and only while the Service role is selected on
                // the screen.
                return HasPermission(controller.UserRole) && changeUserRoleScreenModel.SelectedUserRole == AccessLevels.Service;
            }
        }

        /// <summary>
        /// Gets a value indicating whether this instance is executable.
        /// </summary>
        /// <value><c>true</c> if this instance is executable; otherwise, <c>false</c>.</value>
        public override bool IsExecutable
        {
            get
            {
                // Same null guard as IsAvailable, because the two properties may be queried
                // independently.
                var controller = changeUserRoleScreenModel.Controller;

                if (controller == null)
                {
                    return false;
                }
                // Executable only while the stored password is not "0000". SetPasswordUserAction
                // is available only when it is "0000", so at most one of the two can be used at a
                // time.
                return HasPermission(controller.UserRole) && !Settings.Default.Password.Equals("0000");
            }
        }

        /// <summary>
        /// Execute this action 
        /// </summary>
        public override void Execute()
        {
             // The screen model performs the reset and persistence; this action only triggers it.
             changeUserRoleScreenModel.ResetPassword();
        }
    }
}
