namespace Telbezo.Palplus.LocalTerminal.Application.Screens
{
    /// <summary>
    /// A screen that lists tasks; each task's workflow reports its <see cref="TaskStatus"/> when it closes.
    /// </summary>
    public abstract class TaskListScreenModel : ApplicationScreenModelBase
    {
        /// <summary>
        /// What a task's workflow reports when it closes.
        /// </summary>
        public class TaskStatus
        {
            public bool IsClosed { get; set; }
        }
    }
}
