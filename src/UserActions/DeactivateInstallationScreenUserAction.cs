/*
 * OK action for the installation screen, which closes it through FinishInstallation. IsExecutable
 * is true only when every task is unavailable, not executable or closed. For example, one
 * available, executable, unclosed task blocks it, while an empty task list allows it because All
 * returns true on an empty sequence.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Telbezo.Palplus.LocalTerminal.Application.Screens;
using Telbezo.Palplus.LocalTerminal.UIFramework;
using Telbezo.Palplus.Resources;
using NLog;
using Telbezo.Palplus.PalPlusApi;
using System.Collections;
using TerminalResources = Telbezo.Palplus.Resources.TerminalResources;

namespace Telbezo.Palplus.LocalTerminal.Application.UserActions
{
   class DeactivateInstallationScreenUserAction : AbstractUserAction
   {
      private static readonly Logger logger = LogManager.GetLogger("Telbezo.Palplus.LocalTerminal.Application.UserActions.DeactivateInstallationScreenUserAction");
      private readonly InstallationScreenModel installationScreenModel;
      
      public DeactivateInstallationScreenUserAction(InstallationScreenModel installationScreenModel, IEnumerable<string> menuPath)
      :base(TerminalResources.MenuItem_Ok, menuPath)
      {
         if (installationScreenModel == null) throw new ArgumentNullException("installationScreenModel");
       
         this.installationScreenModel = installationScreenModel;
      }
      
      public override bool IsExecutable
      {
         get
         {
            return installationScreenModel.TaskList.All(x => !x.IsAvailable || !x.IsExecutable || x.IsClosed);
         }
      }

      #region implement IUserAction
      public override void Execute()
      {
         installationScreenModel.FinishInstallation();
      }
      #endregion
   }
}
