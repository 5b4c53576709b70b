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
    /// An action to insert a character on a <see cref="EnterTextScreenModel"/>.
    /// </summary>
    /// <seealso cref="AbstractMenuUserAction"/>
    internal class InsertCharacterUserAction : AbstractUserAction
    {
        /// <summary>
        /// Logger for this action; Execute writes no log entries itself.
        /// </summary>
        private static readonly Logger logger = LogManager.GetLogger(typeof(InsertCharacterUserAction).FullName);
        private readonly EnterTextScreenModel enterTextScreenModel;

        /// <summary>
        /// Initializes a new instance of the <see cref="InsertCharacterUserAction"/> class.
        /// </summary>
        /// <param name="enterTextScreenModel">The enter text screen model on that this instance should act on.</param>
        /// <param name="menuPath">The menu path to this user action.</param>
        public InsertCharacterUserAction(EnterTextScreenModel enterTextScreenModel, IEnumerable<string> menuPath)
            : base(TerminalResources.MenuItem_InsertSpace, menuPath)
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
            // Disabled while the screen is read-only or an edit is in progress, so the insert
            // cannot interfere with input already being typed.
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
            // The screen model interprets this command string, so the literal must match the name
            // the model expects.
            enterTextScreenModel.HandleUserActionFired("InsertCharacter");
        }
    }
}
