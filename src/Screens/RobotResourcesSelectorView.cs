/*
 * Presents the selector model's robot arms by name and forwards knob turns to Select and knob
 * presses to StartWorkflow. The names are loaded on the first property change, and every later
 * change only copies the model's Selection into the list.
 */
using System.ComponentModel;
using System.Linq;
using System.Windows.Forms;

namespace Telbezo.Palplus.LocalTerminal.Application.Screens
{
    /// <summary>
    /// Lists the robot arms; turning the knob selects one, pressing it starts the workflow on it.
    /// </summary>
    public class RobotResourcesSelectorView : ApplicationScreenViewBase
    {
        private readonly ListBox armList = new ListBox { Dock = DockStyle.Fill, TabStop = false };

        public RobotResourcesSelectorView()
        {
            Controls.Add(armList);
        }

        private RobotResourcesSelectorViewModel Model
        {
            get { return ScreenModel as RobotResourcesSelectorViewModel; }
        }

        public override void HandleKnobTurned(int steps)
        {
            Model.Select(steps);
        }

        public override void HandleKnobPressed()
        {
            Model.StartWorkflow();
        }

        protected override void HandlePropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Filled on the first notification only. Later notifications reuse these names and
            // just move the highlight.
            if (armList.Items.Count == 0)
            {
                armList.Items.AddRange(Model.SelectorItems.Select(arm => (object)arm.GetRobotArm().Name).ToArray());
            }

            armList.SelectedIndex = Model.Selection;
        }
    }
}
