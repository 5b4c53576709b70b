using System;
using System.Collections.Generic;
using Telbezo.Palplus.Base;
using Telbezo.Palplus.LocalTerminal.UIFramework;
using NLog;
using Telbezo.Palplus.LocalTerminal.Application.Screens;
using Telbezo.Palplus.Resources;

namespace Telbezo.Palplus.LocalTerminal.Application.UserActions
{
    /// <summary>
    /// An action to save the date on a <see cref="EnterDateScreenModel"/>.
    /// </summary>
    /// <seealso cref="AbstractMenuUserAction"/>
    internal class SetDateUserAction : AbstractUserAction
    {
        /// <summary>
        /// Logger for this action; Execute writes no log entries itself.
        /// </summary>
        private static readonly Logger logger =
            LogManager.GetLogger(typeof(SetDateUserAction).FullName);

        private readonly EnterDateScreenModel screenModel;

        /// <summary>
        /// Initializes a new instance of the <see cref="SetDateUserAction"/> class.
        /// </summary>
        /// <param name="screenModel">The enter date screen model on that this instance should act on.</param>
        /// <param name="menuPath">The menu path to this user action.</param>
        public SetDateUserAction(EnterDateScreenModel screenModel, IEnumerable<string> menuPath)
            : base(TerminalResources.MenuItem_Ok, menuPath)
        {
            // Fail at construction, so IsExecutable and Execute can use the screen model directly.
            if (screenModel == null)
            {
                throw new ArgumentNullException("screenModel");
            }

            this.screenModel = screenModel;
        }

        /// <summary>
        /// Gets a value indicating whether this instance is executable.
        /// </summary>
        /// <value>
        /// <c>true</c> if this instance is executable; otherwise, <c>false</c>.
        /// </value>
        public override bool IsExecutable
        {
            get
            {
                // Saving is blocked while the screen is read-only or while input is still in
                // progress, so a half-entered date is not saved.
                return screenModel.CanBeEdited && !screenModel.IsInEditMode;
            }
        }

        /// <summary>
        /// Execute this action 
        /// </summary>
        public override void Execute()
        {
            // Validation and applying the date happen inside the screen model.
            screenModel.SaveDate();
        }
    }
}
