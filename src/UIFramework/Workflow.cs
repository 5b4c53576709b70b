namespace Telbezo.Palplus.LocalTerminal.UIFramework
{
    /// <summary>
    /// What the controller does after a workflow navigated.
    /// </summary>
    public enum NavigateAction
    {
        /// <summary>The workflow stays where it is (e.g. a dialog took over).</summary>
        NoAction,

        /// <summary>The workflow moved to another page, which is shown.</summary>
        ContinueWork,

        /// <summary>There is no further page: the workflow closes.</summary>
        CloseWorkflow
    }

    /// <summary>
    /// A wizard of screen pages that the controller runs.
    /// </summary>
    public interface IScreenWorkflow
    {
        string Name { get; }

        IScreenModel ActivePage { get; }

        ScreenViewBase ActivePageView { get; }

        bool StartWorkflow();

        void CloseWorkflow();

        NavigateAction NavigateNext();

        NavigateAction NavigatePrevious();
    }
}
