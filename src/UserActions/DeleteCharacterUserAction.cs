/*
 * Menu action that sends a DeleteCharacter command to the text-entry screen model. Like the
 * clear-text action, it is executable only while the model can be edited and is not in edit mode.
 * Execute passes the command name as a string to HandleUserActionFired, so the literal must match
 * the name that method handles.
 */
using System;
using System.Collections.Generic;
using Telbezo.Palplus.Base.Exceptions;
using Telbezo.Palplus.LocalTerminal.Application.Screens;
using Telbezo.Palplus.LocalTerminal.UIFramework;
using NLog;
using TerminalResources = Telbezo.Palplus.Resources.TerminalResources;

namespace Telbezo.Palplus.LocalTerminal.Application.UserActions
{
   class DeleteCharacterUserAction : AbstractUserAction
   {
      private static readonly Logger logger = LogManager.GetLogger("Telbezo.Palplus.LocalTerminal.Application.UserActions.DeleteCharacterUserAction");
      private readonly EnterTextScreenModel enterTextScreenModel;

      public override bool IsExecutable
      {
         get { return enterTextScreenModel.CanBeEdited && !enterTextScreenModel.IsInEditMode; }
      }

      public DeleteCharacterUserAction(EnterTextScreenModel enterTextScreenModel, IEnumerable<string> menuPath)
      : base(TerminalResources.MenuItem_DeleteCharacter, menuPath)
      {
         if (enterTextScreenModel == null) throw new ArgumentNullException("enterTextScreenModel");

         this.enterTextScreenModel = enterTextScreenModel;
      }

      #region implement IUserAction

      public override void Execute()
      {
         enterTextScreenModel.HandleUserActionFired("DeleteCharacter");
      }
      #endregion
   }
}
