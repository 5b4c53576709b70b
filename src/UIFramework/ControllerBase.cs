/*
 * Keeps a stack of screen view/model pairs, with the first entry as the home screen and the last
 * as the shown screen. Push and Pop are the only places that change the stack and raise the
 * models' lifecycle events. The public navigation methods call them and then use ShowTop to show
 * whatever ends up on top. A running workflow records the stack height at its start, and every
 * page change pops back to that height before pushing the new page, so the workflow takes one slot
 * above it. Going back on a workflow page is handed to the workflow instead of popping.
 */
using System.Collections.Generic;
using System.Linq;
using System.Threading;

namespace Telbezo.Palplus.LocalTerminal.UIFramework
{
    /// <summary>
    /// Runs the terminal's screens: a stack of screens (the home screen at the bottom) and at most
    /// one workflow whose pages take one place on that stack.
    /// </summary>
    public abstract class ControllerBase
    {
        private readonly List<ScreenEntry> screens = new List<ScreenEntry>();
        private IScreenWorkflow workflow;
        /// <summary>
        /// The stack height when the workflow started, which is the index its page occupies. For
        /// example, a workflow started over the home screen plus one screen gives 2.
        /// </summary>
        private int workflowDepth;

        protected ControllerBase(TerminalShell shell)
        {
            TerminalShell = shell;
            MainMenuUserActions = new List<IUserAction>();
            // Hands the shell a reference back to this controller as soon as the controller is
            // constructed.
            shell.Controller = this;
        }

        public TerminalShell TerminalShell { get; private set; }

        /// <summary>
        /// The actions of the main menu, offered in the options menu of the home screen.
        /// </summary>
        public IList<IUserAction> MainMenuUserActions { get; private set; }

        public IScreenModel CurrentScreen
        {
            get { return screens.Count == 0 ? null : screens[screens.Count - 1].Model; }
        }

        public ScreenViewBase CurrentView
        {
            get { return screens.Count == 0 ? null : screens[screens.Count - 1].View; }
        }

        public bool IsHomeScreenActive
        {
            // True only for exactly one entry, so it is false both on an empty stack and when any
            // screen lies above home.
            get { return screens.Count == 1; }
        }

        public IScreenWorkflow ActiveWorkflow
        {
            get { return workflow; }
        }

        public bool IsMessageDialogActive
        {
            get { return TerminalShell.IsMessageDialogActive; }
        }

        /// <summary>
        /// The actions the options menu offers now: the screen's, on the home screen also the main menu.
        /// </summary>
        public IEnumerable<IUserAction> GetMenuUserActions()
        {
            var actions = CurrentScreen == null ? Enumerable.Empty<IUserAction>() : CurrentScreen.UserActions;
            if (IsHomeScreenActive)
            {
                actions = actions.Concat(MainMenuUserActions);
            }

            // Null entries and unavailable actions are dropped, and ToList captures availability
            // at the moment of the call.
            return actions.Where(action => action != null && action.IsAvailable).ToList();
        }

        public void ActivateNextScreen(ScreenViewBase view, IScreenModel model)
        {
            Push(view, model);
        }

        public void ActivateDialogScreen(ScreenViewBase view, IScreenModel model)
        {
            Push(view, model);
        }

        public void ActivatePreviousScreen()
        {
            // The home screen is never popped, so going back with one or zero entries does
            // nothing.
            if (screens.Count <= 1)
            {
                return;
            }

            if (screens[screens.Count - 1].IsWorkflowPage)
            {
                // On a workflow page the workflow decides what happens: ContinueWork reshows its
                // new page, CloseWorkflow unwinds it, and NoAction leaves the stack as it is.
                NavigateWorkflow(workflow.NavigatePrevious());
                return;
            }

            Pop();
            ShowTop();
        }

        public void ActivateHomeScreen()
        {
            if (workflow != null)
            {
                AbortWorkflow();
            }

            while (screens.Count > 1)
            {
                Pop();
            }

            ShowTop();
        }

        /// <summary>
        /// Starts a workflow and navigates to its first page; a workflow that refuses to start shows nothing.
        /// </summary>
        public bool StartWorkflow(IScreenWorkflow screenWorkflow)
        {
            // Only one workflow runs at a time, and screenWorkflow.StartWorkflow is not even
            // called while another is active.
            if (workflow != null || !screenWorkflow.StartWorkflow())
            {
                return false;
            }

            workflow = screenWorkflow;
            workflowDepth = screens.Count;
            NavigateWorkflow(workflow.NavigateNext());
            return true;
        }

        /// <summary>
        /// Moves the running workflow to its next page, or closes it after the last one.
        /// </summary>
        public void ActivateNextScreen()
        {
            if (workflow != null)
            {
                NavigateWorkflow(workflow.NavigateNext());
            }
        }

        public void CloseWorkflow()
        {
            if (workflow == null)
            {
                return;
            }

            var closing = workflow;
            // The field is cleared before the pops and before the workflow's own CloseWorkflow, so
            // ActiveWorkflow is already null while those run.
            workflow = null;
            // Removes the workflow page and any screens pushed above it.
            while (screens.Count > workflowDepth)
            {
                Pop();
            }

            closing.CloseWorkflow();
            ShowTop();
        }

        public void AbortWorkflow()
        {
            CloseWorkflow();
        }

        /// <summary>
        /// Runs an action on the terminal's action queue (the UI thread's message queue).
        /// </summary>
        public void ExecuteAsyncAction(SendOrPostCallback action, object state)
        {
            TerminalShell.BeginInvoke(action, state);
        }

        private void NavigateWorkflow(NavigateAction action)
        {
            if (action == NavigateAction.ContinueWork)
            {
                ShowWorkflowPage();
            }
            else if (action == NavigateAction.CloseWorkflow)
            {
                CloseWorkflow();
            }
        }

        private void ShowWorkflowPage()
        {
            // Drops the previous page and anything pushed over it, so pages never stack on one
            // another.
            while (screens.Count > workflowDepth)
            {
                Pop();
            }

            Push(workflow.ActivePageView, workflow.ActivePage);
            screens[screens.Count - 1].IsWorkflowPage = true;
        }

        private void Push(ScreenViewBase view, IScreenModel model)
        {
            if (screens.Count > 0)
            {
                // The old top is deactivated but stays on the stack below the new entry.
                CurrentScreen.RaiseScreenDeactivated();
            }

            model.Attach(this);
            // The entry is added before RaiseScreenCreated, so CurrentScreen already returns the
            // new model inside its handlers. Setting ScreenModel afterwards subscribes the view
            // and fills it.
            screens.Add(new ScreenEntry { View = view, Model = model });
            model.RaiseScreenCreated();
            view.ScreenModel = model;
            TerminalShell.ShowScreen(view, model);
            model.RaiseScreenShown();
            model.RaiseScreenActivated();
        }

        private void Pop()
        {
            // Callers check Count first. Pop does not reactivate the screen below; ShowTop does
            // that.
            var entry = screens[screens.Count - 1];
            screens.RemoveAt(screens.Count - 1);
            entry.Model.RaiseScreenDeactivated();
            TerminalShell.RemoveScreen(entry.View);
        }

        private void ShowTop()
        {
            if (screens.Count > 0)
            {
                var top = screens[screens.Count - 1];
                TerminalShell.ShowScreen(top.View, top.Model);
                // Only activation is raised again, because the created and shown events came from
                // the Push that placed this entry.
                top.Model.RaiseScreenActivated();
            }
        }

        private class ScreenEntry
        {
            public ScreenViewBase View;
            public IScreenModel Model;
            public bool IsWorkflowPage;
        }
    }
}
