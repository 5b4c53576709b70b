using System;
using System.Collections.Generic;
using Telbezo.Palplus.Base;
using Telbezo.Palplus.LocalTerminal.Application.Screens;
using Telbezo.Palplus.LocalTerminal.UIFramework;
using NLog;
using Telbezo.Palplus.Resources;

namespace Telbezo.Palplus.LocalTerminal.Application.UserActions
{
    /// <summary>
    /// An action to save the time on a <see cref="EnterTimeScreenModel"/>.
    /// </summary>
    /// <seealso cref="AbstractMenuUserAction"/>
    internal class SetTimeUserAction : AbstractUserAction
    {
        /// <summary>
        /// Logger for this action; Execute writes no log entries itself.
        /// </summary>
        private static readonly Logger logger =
            LogManager.GetLogger(typeof(SetTimeUserAction).FullName);

        private readonly EnterTimeScreenModel screenModel;

        /// <summary>
        /// Initializes a new instance of the <see cref="SetTimeUserAction"/> class.
        /// </summary>
        /// <param name="screenModel">The enter time screen model on that this instance should act on.</param>
        /// <param name="menuPath">The menu path to this user action.</param>
        public SetTimeUserAction(EnterTimeScreenModel screenModel, IEnumerable<string> menuPath)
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
        /// <value><c>true</c> if this instance is executable; otherwise, <c>false</c>.</value>
        public override bool IsExecutable
        {
            get
            {
                // Only active edit mode blocks saving here. CanBeEdited is not checked, unlike the
                // date action.
                return !screenModel.IsInEditMode;
            }
        }

        /// <summary>
        /// Execute this action 
        /// </summary>
        public override void Execute()
        {
            // Validation and applying the time happen inside the screen model.
            screenModel.SaveTime();
        }
    }
}
