/*
 * Keeps an ordered list of view and model pages for a workflow, with a cursor over the list.
 * StartWorkflow clears the list and lets the subclass fill it through AddPage in UpdatePages. It
 * then leaves the cursor at -1, so the first NavigateNext lands on page 0. NavigateNext and
 * NavigatePrevious move the cursor, and answer CloseWorkflow instead of leaving the list. The head
 * schedulers are fetched from the controller by robot resource on each read.
 */
using System;
using System.Collections.Generic;
using Telbezo.Palplus.Base;
using Telbezo.Palplus.LocalTerminal.UIFramework;
using Telbezo.Palplus.PalPlusApi.Task;

namespace Telbezo.Palplus.LocalTerminal.Application.Main
{
    /// <summary>
    /// Base of the terminal's workflows: a list of pages (view and model) that the controller shows one at a time.
    /// </summary>
    public abstract class ApplicationWorkflowBase : IScreenWorkflow
    {
        /// <summary>
        /// Key is the view and Value its model; a page's position in this list is its page index.
        /// </summary>
        private readonly List<KeyValuePair<ScreenViewBase, IScreenModel>> pages = new List<KeyValuePair<ScreenViewBase, IScreenModel>>();

        protected ApplicationWorkflowBase(TerminalController controller)
        {
            if (controller == null)
            {
                throw new ArgumentNullException("controller");
            }

            Controller = controller;
        }

        public TerminalController Controller { get; private set; }

        public abstract string Name { get; }

        /// <summary>
        /// Set to -1 by StartWorkflow, meaning no page is shown yet.
        /// </summary>
        public int ActivePageIndex { get; private set; }

        public ActivityTaskScheduler LeftHeadActivities
        {
            get { return Controller.GetExecutor(RobotResources.LeftHead); }
        }

        public ActivityTaskScheduler RightHeadActivities
        {
            get { return Controller.GetExecutor(RobotResources.RightHead); }
        }

        public int PageCount
        {
            get { return pages.Count; }
        }

        public IScreenModel ActivePage
        {
            get { return GetPage(ActivePageIndex); }
        }

        public ScreenViewBase ActivePageView
        {
            // Unlike GetPage, this indexes the list directly. It needs a valid ActivePageIndex, so
            // it fails at -1, before the first NavigateNext.
            get { return pages[ActivePageIndex].Key; }
        }

        public IScreenModel GetPage(int index)
        {
            // Any index out of range, including -1, gives null instead of throwing.
            return index >= 0 && index < pages.Count ? pages[index].Value : null;
        }

        /// <summary>
        /// Builds the pages and starts the workflow before its first page; false when it cannot start.
        /// </summary>
        public bool StartWorkflow()
        {
            pages.Clear();
            ActivePageIndex = -1;
            UpdatePages();
            // Because of the short-circuit, StartWorkflowInternal is not called when UpdatePages
            // added no page, and the result is false.
            return pages.Count > 0 && StartWorkflowInternal();
        }

        public void CloseWorkflow()
        {
            CloseWorkflowInternal();
        }

        public virtual NavigateAction NavigateNext()
        {
            // For example, with 3 pages at index 2 this returns CloseWorkflow and the index stays
            // at 2.
            if (ActivePageIndex + 1 >= pages.Count)
            {
                return NavigateAction.CloseWorkflow;
            }

            ActivePageIndex++;
            return NavigateAction.ContinueWork;
        }

        public virtual NavigateAction NavigatePrevious()
        {
            // At page 0, or before the first page, going back closes the workflow.
            if (ActivePageIndex <= 0)
            {
                return NavigateAction.CloseWorkflow;
            }

            ActivePageIndex--;
            return NavigateAction.ContinueWork;
        }

        protected void AddPage(ScreenViewBase view, IScreenModel model)
        {
            pages.Add(new KeyValuePair<ScreenViewBase, IScreenModel>(view, model));
        }

        protected abstract void UpdatePages();

        protected abstract bool StartWorkflowInternal();

        protected abstract void CloseWorkflowInternal();
    }
}
