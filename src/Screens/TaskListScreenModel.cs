using System;
using System.Collections.Generic;
using System.Linq;

namespace Telbezo.Palplus.LocalTerminal.Application.Screens
{
    /// <summary>
    /// A screen that lists tasks in order; pressing the knob starts the chosen task when it is executable.
    /// A task counts as closed once its screen or workflow reports a closed <see cref="TaskStatus"/>.
    /// </summary>
    public abstract class TaskListScreenModel : ApplicationScreenModelBase
    {
        public const string TasksChanged = "Tasks";

        private List<TaskItem> taskList = new List<TaskItem>();
        private TaskItem runningTask;
        private TaskStatus statusBeforeTask;

        protected TaskListScreenModel()
        {
            CanBeEdited = true;
        }

        public IEnumerable<TaskItem> TaskList
        {
            get { return taskList; }
        }

        public virtual string InstructionText
        {
            get { return null; }
        }

        public int SelectedIndex { get; private set; }

        public void Select(int steps)
        {
            SelectedIndex = Math.Max(0, Math.Min(taskList.Count - 1, SelectedIndex + steps));
            OnPropertyChanged(TasksChanged);
        }

        /// <summary>
        /// Starts the selected task when it is available and executable.
        /// </summary>
        public void StartSelectedTask()
        {
            var task = taskList.ElementAtOrDefault(SelectedIndex);
            if (task != null && task.IsAvailable && task.IsExecutable)
            {
                runningTask = task;
                statusBeforeTask = Controller.LastTaskStatus;
                task.Execute();
            }
        }

        protected abstract IEnumerable<TaskItem> CreateTasks();

        protected override void HandleScreenCreated(object sender, EventArgs e)
        {
            taskList = CreateTasks().ToList();
        }

        protected override void HandleScreenActivated(object sender, EventArgs e)
        {
            var status = Controller.LastTaskStatus;
            if (runningTask != null && status != statusBeforeTask && status.IsClosed)
            {
                runningTask.IsClosed = true;
            }

            runningTask = null;
            OnPropertyChanged(TasksChanged);
            OnActionsChanged(EventArgs.Empty);
        }

        /// <summary>
        /// What a task's screen or workflow reports when it closes.
        /// </summary>
        public class TaskStatus
        {
            public bool IsClosed { get; set; }
        }

        /// <summary>
        /// One task: its text, how it starts, whether it is available and executable, why not, and whether it is done.
        /// </summary>
        public class TaskItem
        {
            private readonly Action execute;
            private readonly Func<bool> isAvailable;
            private readonly Func<bool> isExecutable;

            public TaskItem(string name, string text, Action execute, Action<TaskStatus> statusReported, Func<bool> isAvailable, Func<bool> isExecutable)
            {
                Name = name;
                Text = text;
                this.execute = execute;
                this.isAvailable = isAvailable;
                this.isExecutable = isExecutable;
            }

            public string Name { get; private set; }

            public string Text { get; private set; }

            public bool IsAvailable
            {
                get { return isAvailable(); }
            }

            public bool IsExecutable
            {
                get { return isExecutable(); }
            }

            public bool IsClosed { get; set; }

            public string NotExecutableInfo { get; set; }

            public void Execute()
            {
                execute();
            }
        }
    }
}
