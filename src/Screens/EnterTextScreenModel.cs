using System;
using System.Collections.Generic;
using Telbezo.Palplus.LocalTerminal.Application.UserActions;
using Telbezo.Palplus.LocalTerminal.UIFramework;
using Telbezo.Palplus.Resources;

namespace Telbezo.Palplus.LocalTerminal.Application.Screens
{
    /// <summary>
    /// Enters a text with the knob: pressing it starts a new character, turning it chooses the character,
    /// pressing again ends the edit. OK hands the text on and returns to the previous screen.
    /// </summary>
    public class EnterTextScreenModel : ApplicationScreenModelBase
    {
        public const string Characters = "0123456789ABCDEFGHIJKLMNOPQRSTUVWXYZabcdefghijklmnopqrstuvwxyz-.:";
        public const string TextChanged = "Text";

        private readonly string statusText;
        private readonly Action<string> confirm;
        private string text;
        private int characterIndex;

        public EnterTextScreenModel(string title, string statusText, string text, Action<string> confirm)
        {
            Title = title;
            this.statusText = statusText;
            this.text = text ?? string.Empty;
            this.confirm = confirm;
            CanBeEdited = true;
            DefaultUserAction = new GenericUserAction("Ok", TerminalResources.MenuItem_Ok, Confirm, () => true, () => !IsInEditMode);
        }

        public string Text
        {
            get { return text; }
            protected set
            {
                text = value;
                OnPropertyChanged(TextChanged);
            }
        }

        public override string StatusText
        {
            get { return statusText; }
        }

        public override IEnumerable<IUserAction> UserActions
        {
            get
            {
                var menuPath = new string[0];
                return new IUserAction[]
                {
                    new InsertCharacterUserAction(this, menuPath),
                    new DeleteCharacterUserAction(this, menuPath),
                    new ClearTextUserAction(this, menuPath)
                };
            }
        }

        /// <summary>
        /// Starts a new character at the end of the text, or ends its edit.
        /// </summary>
        public void ToggleEditMode()
        {
            if (!IsInEditMode && CanBeEdited)
            {
                IsInEditMode = true;
                Text += Characters[characterIndex];
            }
            else
            {
                IsInEditMode = false;
            }
        }

        /// <summary>
        /// In edit mode, turns the character being edited through <see cref="Characters"/>.
        /// </summary>
        public void TurnCharacter(int steps)
        {
            if (IsInEditMode)
            {
                characterIndex = ((characterIndex + steps) % Characters.Length + Characters.Length) % Characters.Length;
                Text = Text.Substring(0, Text.Length - 1) + Characters[characterIndex];
            }
        }

        public virtual void HandleUserActionFired(string actionName)
        {
            switch (actionName)
            {
                case "InsertCharacter":
                    Text += " ";
                    break;
                case "DeleteCharacter":
                    Text = Text.Length > 0 ? Text.Substring(0, Text.Length - 1) : Text;
                    break;
                case "ClearText":
                    Text = string.Empty;
                    break;
            }
        }

        /// <summary>
        /// OK: returns to the previous screen and hands the text on.
        /// </summary>
        protected virtual void Confirm()
        {
            Controller.ActivatePreviousScreen();
            confirm(Text);
        }
    }
}
