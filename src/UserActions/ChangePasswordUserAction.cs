/*
 * Menu action that changes the password through the change-user-role screen model it wraps. It is
 * permitted only for roles with the Admin bit. It is offered only when a controller exists, the
 * model's selected role is Admin, and the stored password setting differs from the literal
 * compared below. Execute delegates to ChangePassword on the model.
 */
using System;
using System.Collections.Generic;
using Telbezo.Palplus.Base;
using Telbezo.Palplus.LocalTerminal.Application.Screens;
using Telbezo.Palplus.LocalTerminal.UIFramework;
using Telbezo.Palplus.Resources;
using NLog;
using TerminalResources = Telbezo.Palplus.Resources.TerminalResources;

namespace Telbezo.Palplus.LocalTerminal.Application.UserActions
{
   class ChangePasswordUserAction : AbstractUserAction
   {
      private static readonly Logger logger = LogManager.GetLogger("Telbezo.Palplus.LocalTerminal.Application.UserActions.SetPasswordUserAction");
      private readonly ChangeUserRoleScreenModel changeUserRoleScreenModel;
      public override bool HasPermission(AccessLevels role)
      {
         // Bit test: any role with the Admin bit set passes, whatever other bits it carries.
         return (role & AccessLevels.Admin) > 0;
      }

      public override bool IsAvailable
      {
         get
         {
            // The controller is read through the wrapped model, so the action is unavailable while
            // that model has no controller.
            var terminalController = changeUserRoleScreenModel.Controller;

            if (terminalController == null)
            {
               return false;
            }

            return HasPermission(terminalController.UserRole) 
               && changeUserRoleScreenModel.SelectedUserRole == AccessLevels.Admin 
               && !Properties.Settings.Default.Password.Equals("0000");
         }
      }

      public ChangePasswordUserAction(ChangeUserRoleScreenModel changeUserRoleScreenModel, IEnumerable<string> menuPath)
      :base(TerminalResources.MenuItem_ChangePassword, menuPath)
      {
         if (changeUserRoleScreenModel == null) throw new ArgumentNullException("changeUserRoleScreenModel");

        this.changeUserRoleScreenModel = changeUserRoleScreenModel;
      }

      #region implement IUserAction

      public override void Execute()
      {
         changeUserRoleScreenModel.ChangePassword();
      }
      #endregion
   }
}
