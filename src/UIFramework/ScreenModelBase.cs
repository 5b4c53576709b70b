/*
 * Defines the contract between the framework and a screen's model, plus a base class that
 * implements it. The base stores the title, description, info text, default action and edit state,
 * and raises PropertyChanged or ActionsChanged whenever one is set so views and menus redraw. The
 * life-cycle Raise methods fire events that the constructor wires to overridable Handle methods,
 * so subclasses override those instead of subscribing. Attach must run before anything that uses
 * Controller; until then the back and home buttons do nothing.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;

namespace Telbezo.Palplus.LocalTerminal.UIFramework
{
    /// <summary>
    /// A screen's model: its texts, its actions, its life-cycle and the terminal's buttons.
    /// </summary>
    public interface IScreenModel : INotifyPropertyChanged
    {
        /// <summary>
        /// Raised when the default action or the edit mode changes, so menus can rebuild.
        /// </summary>
        event EventHandler ActionsChanged;

        string Title { get; }

        string TitleDescription { get; }

        string StatusText { get; }

        string InfoText { get; }

        IUserAction DefaultUserAction { get; }

        IEnumerable<IUserAction> UserActions { get; }

        bool CanBeEdited { get; }

        bool IsInEditMode { get; set; }

        void Attach(ControllerBase controller);

        void RaiseScreenCreated();

        void RaiseScreenShown();

        void RaiseScreenActivated();

        void RaiseScreenDeactivated();

        void HandleBothFunctionButtonsPressed();

        void HandleCancelRequested();

        void HandleBackButtonPressed();

        void HandleHomeButtonPressed();
    }

    /// <summary>
    /// Base of all screen models.
    /// </summary>
    public abstract class ScreenModelBase : IScreenModel
    {
        /// <summary>Property change names the views listen to.</summary>
        public const string TitleChanged = "TitleText";
        /// <summary>
        /// These are the names OnPropertyChanged passes. The title and its description share
        /// TitleChanged, so a view rebuilds on either one.
        /// </summary>
        public const string InfoTextChanged = "InfoText";
        public const string TeachPointChanged = "TeachPoint";
        public const string ParameterEditCancelled = "ParameterEditCancelled";
        public const string StatusTextChanged = "StatusText";

        private string title;
        private string titleDescription;
        private string infoText;
        private IUserAction defaultUserAction;
        private bool isInEditMode;

        /// <summary>
        /// Every life-cycle event gets this subscriber here, so the Raise methods below can invoke
        /// the events without a null check.
        /// </summary>
        protected ScreenModelBase()
        {
            ScreenCreated += HandleScreenCreated;
            ScreenShown += HandleScreenShown;
            ScreenActivated += HandleScreenActivated;
            ScreenDeactivated += HandleScreenDeactivated;
        }

        public event PropertyChangedEventHandler PropertyChanged;

        public event EventHandler ActionsChanged;

        public event EventHandler ScreenCreated;

        public event EventHandler ScreenShown;

        public event EventHandler ScreenActivated;

        public event EventHandler ScreenDeactivated;

        public ControllerBase Controller { get; private set; }

        public virtual string Title
        {
            get { return title; }
            set
            {
                // Raises the notification even when the value is unchanged.
                title = value;
                OnPropertyChanged(TitleChanged);
            }
        }

        public virtual string TitleDescription
        {
            get { return titleDescription; }
            set
            {
                titleDescription = value;
                OnPropertyChanged(TitleChanged);
            }
        }

        public virtual string StatusText
        {
            // No status text by default; screens that show one override this.
            get { return null; }
        }

        public virtual string InfoText
        {
            get { return infoText; }
            protected set
            {
                infoText = value;
                OnPropertyChanged(InfoTextChanged);
            }
        }

        public virtual IUserAction DefaultUserAction
        {
            get { return defaultUserAction; }
            protected set
            {
                defaultUserAction = value;
                // A new default action is announced through ActionsChanged, not PropertyChanged.
                OnActionsChanged(EventArgs.Empty);
            }
        }

        public virtual IEnumerable<IUserAction> UserActions
        {
            // Empty by default; screens with their own menu entries override this.
            get { return Enumerable.Empty<IUserAction>(); }
        }

        /// <summary>
        /// A plain flag with no notification, unlike IsInEditMode.
        /// </summary>
        public bool CanBeEdited { get; set; }

        public bool IsInEditMode
        {
            get { return isInEditMode; }
            set
            {
                // Announced through ActionsChanged because action predicates can read
                // IsInEditMode, as the tool-parameter screen's Next action does.
                isInEditMode = value;
                OnActionsChanged(EventArgs.Empty);
            }
        }

        public virtual void Attach(ControllerBase controller)
        {
            // Only stores the controller; a later Attach replaces it.
            Controller = controller;
        }

        public void RaiseScreenCreated()
        {
            ScreenCreated(this, EventArgs.Empty);
        }

        public void RaiseScreenShown()
        {
            ScreenShown(this, EventArgs.Empty);
        }

        public void RaiseScreenActivated()
        {
            ScreenActivated(this, EventArgs.Empty);
        }

        public void RaiseScreenDeactivated()
        {
            ScreenDeactivated(this, EventArgs.Empty);
        }

        public virtual void HandleBothFunctionButtonsPressed()
        {
        }

        public virtual void HandleCancelRequested()
        {
        }

        public virtual void HandleBackButtonPressed()
        {
            if (Controller != null)
            {
                // Without an attached controller the button does nothing.
                Controller.ActivatePreviousScreen();
            }
        }

        public virtual void HandleHomeButtonPressed()
        {
            if (Controller != null)
            {
                // Guarded like the back button.
                Controller.ActivateHomeScreen();
            }
        }

        protected virtual void HandleScreenCreated(object sender, EventArgs e)
        {
        }

        protected virtual void HandleScreenShown(object sender, EventArgs e)
        {
        }

        protected virtual void HandleScreenActivated(object sender, EventArgs e)
        {
        }

        protected virtual void HandleScreenDeactivated(object sender, EventArgs e)
        {
        }

        protected void OnPropertyChanged(string propertyName)
        {
            // Copied to a local so that a handler removed between the check and the call cannot
            // cause a null invocation.
            var handler = PropertyChanged;
            if (handler != null)
            {
                handler(this, new PropertyChangedEventArgs(propertyName));
            }
        }

        protected void OnActionsChanged(EventArgs e)
        {
            // Same local-copy pattern as for PropertyChanged.
            var handler = ActionsChanged;
            if (handler != null)
            {
                handler(this, e);
            }
        }
    }
}
