/*
 * Shows the task-list model's instruction above a list of its tasks, each drawn with a done marker
 * and its availability. Knob turns go to Select and presses to StartSelectedTask. Every
 * notification redraws the label and the whole list and reapplies the model's selection.
 */
using System.ComponentModel;
using System.Linq;
using System.Windows.Forms;

namespace Telbezo.Palplus.LocalTerminal.Application.Screens
{
    /// <summary>
    /// Lists the tasks with their state; turning the knob selects, pressing it starts the task.
    /// </summary>
    public class TaskListScreenView : ApplicationScreenViewBase
    {
        private readonly ListBox taskList = new ListBox { Dock = DockStyle.Fill, TabStop = false };
        private readonly Label instructionLabel = new Label { Dock = DockStyle.Top, Height = 20 };

        public TaskListScreenView()
        {
            Controls.Add(taskList);
            // Added after the fill-docked list. WinForms docks later-added controls first, so the
            // label takes the top strip and the list fills the rest.
            Controls.Add(instructionLabel);
        }

        private TaskListScreenModel Model
        {
            get { return ScreenModel as TaskListScreenModel; }
        }

        public override void HandleKnobTurned(int steps)
        {
            Model.Select(steps);
        }

        public override void HandleKnobPressed()
        {
            Model.StartSelectedTask();
        }

        protected override void HandlePropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            instructionLabel.Text = Model.InstructionText;
            taskList.Items.Clear();
            taskList.Items.AddRange(Model.TaskList.Select(task => (object)Describe(task)).ToArray());
            if (taskList.Items.Count > 0)
            {
                taskList.SelectedIndex = Model.SelectedIndex;
            }
        }

        private static string Describe(TaskListScreenModel.TaskItem task)
        {
            // [x] marks a closed task. Unavailable tasks end with (n/a), which takes precedence
            // over executability; otherwise a task that cannot execute ends with (-) and the
            // reason. For example, an open, available task that cannot execute reads "[ ] Text (-)
            // info".
            return (task.IsClosed ? "[x] " : "[ ] ") + task.Text + (!task.IsAvailable ? " (n/a)" : task.IsExecutable ? string.Empty : " (-) " + task.NotExecutableInfo);
        }
    }
}
