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
    /// An action to insert an underscore on a <see cref="SetModuleNameScreenModel"/>.
    /// </summary>
    /// <seealso cref="AbstractMenuUserAction"/>
    internal class InsertUnderscoreUserAction : AbstractUserAction
    {
        /// <summary>
        /// Logger for this action; Execute writes no log entries itself.
        /// </summary>
        private static readonly Logger logger = LogManager.GetLogger(typeof(InsertCharacterUserAction).FullName);
        private readonly SetModuleNameScreenModel enterTextScreenModel;

        /// <summary>
        /// Initializes a new instance of the <see cref="InsertUnderscoreUserAction"/> class.
        /// </summary>
        /// <param name="enterTextScreenModel">The enter text screen model on that this instance should act on.</param>
        /// <param name="menuPath">The menu path to this user action.</param>
        public InsertUnderscoreUserAction(SetModuleNameScreenModel enterTextScreenModel, IEnumerable<string> menuPath)
            : base(TerminalResources.MenuItem_InsertUnderscore, menuPath)
        {
            // Fail at construction, so IsExecutable and Execute can dereference the screen model
            // without null checks.
            if (enterTextScreenModel == null)
            {
                throw new ArgumentNullException("enterTextScreenModel");
            }

            this.enterTextScreenModel = enterTextScreenModel;
        }

        /// <summary>
        /// Gets a value indicating whether this instance is executable.
        /// </summary>
        /// <value><c>true</c> if this instance is executable; otherwise, <c>false</c>.</value>
        public override bool IsExecutable
        {
            // Same gating as the character insert: only while editable and not in active edit
            // mode.
            get
            {
                // To avoid an unexpected behavior interacting with the input GUI stop all actions
                // if the input mechanism is active
                return enterTextScreenModel.CanBeEdited && !enterTextScreenModel.IsInEditMode;
            }
        }

        /// <summary>
        /// Execute this action 
        /// </summary>
        public override void Execute()
        {
            // The module-name screen model interprets this command string, so the literal must
            // match the name it expects.
            enterTextScreenModel.HandleUserActionFired("InsertUnderscore");
        }
    }
}
