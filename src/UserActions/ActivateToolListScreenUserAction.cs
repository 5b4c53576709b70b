/*
 * Menu action that opens the module list screen for tools. The constructor rejects a null
 * controller. On each call, Execute builds a new ModuleListScreenView and a ModuleListScreenModel
 * with the arguments "Tools", "Tools" and true, and pushes them with ActivateNextScreen rather
 * than as a dialog.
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
   class ActivateToolListScreenUserAction : AbstractUserAction
   {
      
      private static readonly Logger logger = LogManager.GetLogger("Telbezo.Palplus.LocalTerminal.Application.UserActions.ActivateToolListScreenUserAction");
      private readonly TerminalController controller;
      
      public ActivateToolListScreenUserAction(TerminalController controller, IEnumerable<string> menuPath)
      :base(TerminalResources.MenuItem_Tools, menuPath)
      {
         if (controller == null) throw new ArgumentNullException("controller");

         this.controller = controller;
      }
          
      #region implement IUserAction

      public override void Execute()
      {
         controller.ActivateNextScreen(new ModuleListScreenView(), new ModuleListScreenModel("Tools", "Tools", true));
      }
      #endregion

   }
}
