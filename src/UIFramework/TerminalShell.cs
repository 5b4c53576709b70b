/*
 * Hosts the terminal's single window and turns key events into terminal button presses. F1 and F2
 * are tracked as held function buttons. Every other key goes first to an open message box, then to
 * the open menu, then to the current screen model or view. ShowScreen swaps in a view with its
 * IScreenModel and moves the event subscriptions, so only the shown model refreshes the title,
 * description, status, info and left soft-key texts. Messages are queued and shown one at a time.
 * The handlers call the model and Controller without checks, so ShowScreen must have run and
 * Controller must be set before keys arrive.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;

namespace Telbezo.Palplus.LocalTerminal.UIFramework
{
    /// <summary>
    /// The terminal's window: title, the current screen, info and status text, the soft-key bar,
    /// the options menu and the message boxes. Keys stand for the terminal's buttons and knob.
    /// </summary>
    public class TerminalShell : Form
    {
        private readonly Label titleLabel = new Label { Dock = DockStyle.Top, Height = 22, Font = new Font(FontFamily.GenericSansSerif, 10f, FontStyle.Bold) };
        private readonly Label titleDescriptionLabel = new Label { Dock = DockStyle.Top, Height = 20 };
        private readonly Panel screenHost = new Panel { Dock = DockStyle.Fill };
        private readonly Label infoLabel = new Label { Dock = DockStyle.Bottom, Height = 40 };
        private readonly Label statusLabel = new Label { Dock = DockStyle.Bottom, Height = 20, ForeColor = Color.DimGray };
        private readonly Label leftKeyLabel = new Label { Dock = DockStyle.Left, Width = 200 };
        private readonly Label rightKeyLabel = new Label { Dock = DockStyle.Right, Width = 100, TextAlign = ContentAlignment.TopRight };
        private readonly ListBox menuList = new ListBox { Visible = false, Dock = DockStyle.Right, Width = 240 };
        private readonly Label messageLabel = new Label { Visible = false, Dock = DockStyle.Fill, BorderStyle = BorderStyle.FixedSingle, TextAlign = ContentAlignment.MiddleCenter, BackColor = SystemColors.Info };
        /// <summary>
        /// Pending message box texts, first in first out: ShowMessage adds to it and
        /// ShowNextMessage takes the next one when Enter dismisses the current one.
        /// </summary>
        private readonly Queue<string> messages = new Queue<string>();
        /// <summary>
        /// Function buttons currently down; being a set, auto-repeated key-down events of a held
        /// button add nothing.
        /// </summary>
        private readonly HashSet<Keys> heldFunctionKeys = new HashSet<Keys>();
        /// <summary>
        /// Actions behind the menu entries, in the same order as menuList.Items, so the selected
        /// index picks the matching action.
        /// </summary>
        private List<IUserAction> menuActions = new List<IUserAction>();
        /// <summary>
        /// Set when F1 and F2 were both down, and kept until both are released, so that neither
        /// release counts as a single-button press.
        /// </summary>
        private bool bothFunctionKeysPressed;
        /// <summary>
        /// Model of the shown screen, source of all texts and of the button handling; replaced by
        /// ShowScreen.
        /// </summary>
        private IScreenModel model;

        public TerminalShell()
        {
            Text = "Local Terminal";
            ClientSize = new Size(480, 300);
            // KeyPreview lets the form see key-up events before the focused control, which OnKeyUp
            // relies on.
            KeyPreview = true;
            var softKeyBar = new Panel { Dock = DockStyle.Bottom, Height = 20, BackColor = SystemColors.ControlDark };
            softKeyBar.Controls.Add(leftKeyLabel);
            softKeyBar.Controls.Add(rightKeyLabel);
            rightKeyLabel.Text = "Menu";
            // Docked controls are laid out in reverse of the order they are added, so the title
            // label sits at the very top, with its description below it, and the soft-key bar is
            // the bottom-most strip under status and info.
            Controls.Add(screenHost);
            Controls.Add(menuList);
            Controls.Add(infoLabel);
            Controls.Add(statusLabel);
            Controls.Add(softKeyBar);
            Controls.Add(titleDescriptionLabel);
            Controls.Add(titleLabel);
            Controls.Add(messageLabel);
            // Raised so that, when made visible, the message box is drawn over the screen instead
            // of under it.
            messageLabel.BringToFront();
        }

        public ControllerBase Controller { get; set; }

        public bool IsMessageDialogActive
        {
            get { return messageLabel.Visible; }
        }

        public bool IsMenuOpen
        {
            get { return menuList.Visible; }
        }

        public string TitleText
        {
            get { return titleLabel.Text; }
        }

        public string TitleDescriptionText
        {
            get { return titleDescriptionLabel.Text; }
        }

        public string StatusText
        {
            get { return statusLabel.Text; }
        }

        public string InfoText
        {
            get { return infoLabel.Text; }
        }

        public string LeftSoftKeyText
        {
            get { return leftKeyLabel.Text; }
        }

        /// <summary>
        /// Null, not empty, while no message box is shown.
        /// </summary>
        public string MessageText
        {
            get { return IsMessageDialogActive ? messageLabel.Text : null; }
        }

        public IEnumerable<string> MenuItems
        {
            get { return menuList.Items.Cast<string>(); }
        }

        public void ShowScreen(ScreenViewBase view, IScreenModel screenModel)
        {
            // Unsubscribing the previous model keeps its later changes from rewriting the texts of
            // the new screen.
            if (model != null)
            {
                model.PropertyChanged -= HandleModelPropertyChanged;
                model.ActionsChanged -= HandleModelActionsChanged;
            }

            model = screenModel;
            model.PropertyChanged += HandleModelPropertyChanged;
            model.ActionsChanged += HandleModelActionsChanged;
            // A menu built for the old screen is closed so its actions cannot run on the new one.
            CloseMenu();
            screenHost.Controls.Clear();
            screenHost.Controls.Add(view);
            view.Focus();
            // Texts are read from the new model at once instead of waiting for its first change
            // event.
            RefreshTexts();
        }

        public void RemoveScreen(ScreenViewBase view)
        {
            screenHost.Controls.Remove(view);
        }

        public void ShowMessage(string title, string text, bool isError)
        {
            // Error messages get an "Error: " prefix, and the title and text are separated by a
            // blank line.
            messages.Enqueue((isError ? "Error: " : string.Empty) + title + Environment.NewLine + Environment.NewLine + text);
            // While a message is already shown, the new one waits in the queue until Enter reaches
            // it.
            if (!messageLabel.Visible)
            {
                ShowNextMessage();
            }
        }

        /// <summary>
        /// Lays the screen out again (after its content changed size).
        /// </summary>
        public void Optimize()
        {
            PerformLayout();
        }

        /// <summary>
        /// A button or the knob went down: F1 left soft key, F2 menu, F1+F2 both function buttons,
        /// Escape back, Home home, Pause stop, Up/Down turn, Enter press.
        /// </summary>
        public void HandleKeyDown(Keys key)
        {
            // F1 and F2 never act on key-down alone. Only the two-button chord acts: once, when
            // the second of them goes down and no message box is open. Example: F1 down then F2
            // down fires HandleBothFunctionButtonsPressed; repeated key-downs while both are held
            // do not fire it again, because the flag is already set.
            if (key == Keys.F1 || key == Keys.F2)
            {
                heldFunctionKeys.Add(key);
                if (heldFunctionKeys.Count == 2 && !bothFunctionKeysPressed && !IsMessageDialogActive)
                {
                    bothFunctionKeysPressed = true;
                    CloseMenu();
                    model.HandleBothFunctionButtonsPressed();
                }

                return;
            }

            // An open message box takes every other key; only Enter moves on to the next queued
            // message, or hides the box when the queue is empty.
            if (IsMessageDialogActive)
            {
                if (key == Keys.Enter)
                {
                    ShowNextMessage();
                }

                return;
            }

            // An open menu takes all remaining keys, so Escape closes the menu rather than going
            // back.
            if (IsMenuOpen)
            {
                HandleMenuKey(key);
                return;
            }

            switch (key)
            {
                case Keys.Escape:
                    model.HandleBackButtonPressed();
                    break;
                case Keys.Home:
                    model.HandleHomeButtonPressed();
                    break;
                case Keys.Pause:
                    model.HandleCancelRequested();
                    break;
                // Turning the knob up is one step of -1 and turning it down is one step of +1,
                // both passed to the view of the controller's current screen.
                case Keys.Up:
                    Controller.CurrentView.HandleKnobTurned(-1);
                    break;
                case Keys.Down:
                    Controller.CurrentView.HandleKnobTurned(1);
                    break;
                case Keys.Enter:
                    Controller.CurrentView.HandleKnobPressed();
                    break;
            }
        }

        /// <summary>
        /// A function button came up: alone it is the left soft key (F1) or the menu (F2).
        /// </summary>
        public void HandleKeyUp(Keys key)
        {
            // Only F1 and F2 are ever added to the set, so every other key stops here; a release
            // without a matching press stops here too.
            if (!heldFunctionKeys.Remove(key))
            {
                return;
            }

            // After a chord, each release only clears the flag once no function button is held.
            // Example: with F1 and F2 down, F1 up leaves F2 held, so the flag stays true; F2 up
            // then clears it. Neither release opens the menu or runs the soft key.
            if (bothFunctionKeysPressed)
            {
                bothFunctionKeysPressed = heldFunctionKeys.Count > 0;
                return;
            }

            if (IsMessageDialogActive)
            {
                return;
            }

            // A lone F1 runs the screen's default action when it is both available and executable,
            // and otherwise only closes the menu. A lone F2 closes an open menu or opens a new
            // one.
            if (key == Keys.F1)
            {
                CloseMenu();
                var action = model.DefaultUserAction;
                if (action != null && action.IsAvailable && action.IsExecutable)
                {
                    action.Execute();
                }
            }
            else if (IsMenuOpen)
            {
                CloseMenu();
            }
            else
            {
                OpenMenu();
            }
        }

        /// <summary>
        /// Presses and releases a key, as the terminal's button would.
        /// </summary>
        public void PressKey(Keys key)
        {
            // Down then up, so a single key behaves as a lone press: F1 runs the default action
            // and F2 toggles the menu.
            HandleKeyDown(key);
            HandleKeyUp(key);
        }

        protected override bool ProcessCmdKey(ref Message msg, Keys keyData)
        {
            // Arrow keys, Enter and Escape reach the terminal instead of the focused control.
            HandleKeyDown(keyData);
            // Returning true marks every command key as handled, so the focused control never
            // receives it and the terminal handlers are its only consumers.
            return true;
        }

        protected override void OnKeyUp(KeyEventArgs e)
        {
            HandleKeyUp(e.KeyCode);
            base.OnKeyUp(e);
        }

        private void HandleMenuKey(Keys key)
        {
            if (key == Keys.Escape)
            {
                CloseMenu();
            }
            else if ((key == Keys.Up || key == Keys.Down) && menuList.Items.Count > 0)
            {
                // The selection moves one entry and is clamped to the list. Example: with 3
                // entries and entry 2 selected, Down gives 3, clamped to 2; with entry 0 selected,
                // Up gives -1, clamped to 0.
                var index = menuList.SelectedIndex + (key == Keys.Up ? -1 : 1);
                menuList.SelectedIndex = Math.Max(0, Math.Min(menuList.Items.Count - 1, index));
            }
            else if (key == Keys.Enter && menuList.SelectedIndex >= 0)
            {
                // An entry that is not executable leaves the menu open and does nothing. The menu
                // is closed before Execute runs the action.
                var action = menuActions[menuList.SelectedIndex];
                if (action.IsExecutable)
                {
                    CloseMenu();
                    action.Execute();
                }
            }
        }

        private void OpenMenu()
        {
            // The actions are fetched from the controller each time the menu opens, so the entries
            // reflect the current state.
            menuActions = Controller.GetMenuUserActions().ToList();
            menuList.Items.Clear();
            foreach (var action in menuActions)
            {
                var path = string.Join(" > ", action.MenuPath);
                // Entry text is the menu path joined by " > ", then the action text, with " (-)"
                // for actions that cannot run now. Example: path Service, Tools and text Calibrate
                // give "Service > Tools > Calibrate"; an empty path gives just "Calibrate".
                menuList.Items.Add((path.Length > 0 ? path + " > " : string.Empty) + action.Text + (action.IsExecutable ? string.Empty : " (-)"));
            }

            // The first entry is preselected so Enter works at once; with no entries nothing is
            // selected and Enter does nothing.
            if (menuList.Items.Count > 0)
            {
                menuList.SelectedIndex = 0;
            }

            menuList.Visible = true;
            menuList.BringToFront();
        }

        private void CloseMenu()
        {
            menuList.Visible = false;
        }

        private void ShowNextMessage()
        {
            // Hides the box and clears its text when the queue is empty; otherwise shows the next
            // message in arrival order.
            messageLabel.Visible = messages.Count > 0;
            messageLabel.Text = messages.Count > 0 ? messages.Dequeue() : string.Empty;
            if (messageLabel.Visible)
            {
                messageLabel.BringToFront();
            }
        }

        private void RefreshTexts()
        {
            titleLabel.Text = model.Title;
            titleDescriptionLabel.Text = model.TitleDescription;
            statusLabel.Text = model.StatusText;
            infoLabel.Text = model.InfoText;
            var action = model.DefaultUserAction;
            // The left soft-key label is blank when there is no default action or it is not
            // available, and greyed out when it cannot be executed.
            leftKeyLabel.Text = action != null && action.IsAvailable ? action.Text : string.Empty;
            leftKeyLabel.Enabled = action != null && action.IsExecutable;
        }

        private void HandleModelPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Any property change refreshes all texts, the same as an actions change.
            HandleModelActionsChanged(sender, e);
        }

        private void HandleModelActionsChanged(object sender, EventArgs e)
        {
            // Model events may come from another thread, so they are re-posted to the window's
            // thread before any label is touched.
            if (InvokeRequired)
            {
                BeginInvoke(new EventHandler(HandleModelActionsChanged), sender, e);
                return;
            }

            // An event posted before the screen changed may come from a model that is no longer
            // shown; such events are ignored.
            if (sender == model)
            {
                RefreshTexts();
            }
        }
    }
}
