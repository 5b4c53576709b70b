/*
 * Menu action that opens the change-user-role screen as a dialog. The constructor rejects a null
 * controller and passes a resource string and the menu path to the base class. Execute creates a
 * fresh ChangeUserRoleScreenView and ChangeUserRoleScreenModel on every call and hands them to the
 * controller's ActivateDialogScreen.
 */
using System;
using System.Collections.Generic;
using Telbezo.Palplus.LocalTerminal.Application.Main;
using Telbezo.Palplus.LocalTerminal.Application.Screens;
using Telbezo.Palplus.LocalTerminal.UIFramework;
using Telbezo.Palplus.Resources;
using NLog;
using TerminalResources = Telbezo.Palplus.Resources.TerminalResources;

namespace Telbezo.Palplus.LocalTerminal.Application.UserActions
{
   class ActivateChangeUserRoleScreenUserAction : AbstractUserAction
   {
      private static readonly Logger logger = LogManager.GetLogger("Telbezo.Palplus.LocalTerminal.Application.UserActions.ActivateChangeUserRoleScreenUserAction");
      private readonly TerminalController controller;

      public ActivateChangeUserRoleScreenUserAction(TerminalController controller, IEnumerable<string> menuPath)
      :base(TerminalResources.MenuItem_About, menuPath)
      {
         if (controller == null) throw new ArgumentNullException("controller");

         this.controller = controller;
      }

      #region implement IUserAction
      
      public override void Execute()
      {
         controller.ActivateDialogScreen(new ChangeUserRoleScreenView(), new ChangeUserRoleScreenModel());
      }
      #endregion
   }
}
