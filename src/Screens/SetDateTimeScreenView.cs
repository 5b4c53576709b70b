/*
 * Shows the machine date on the first line and the time on the second, highlighting whichever one
 * the model has selected. Knob turns choose between them through the model, and presses open the
 * matching entry screen. Every notification rebuilds both lines from a fresh read of the machine
 * time.
 */
using System.ComponentModel;
using System.Windows.Forms;

namespace Telbezo.Palplus.LocalTerminal.Application.Screens
{
    /// <summary>
    /// Shows the machine's date and time; the knob chooses which to enter.
    /// </summary>
    public class SetDateTimeScreenView : ApplicationScreenViewBase
    {
        private readonly ListBox itemList = new ListBox { Dock = DockStyle.Fill, TabStop = false };

        public SetDateTimeScreenView()
        {
            Controls.Add(itemList);
        }

        private SetDateTimeScreenModel Model
        {
            get { return (SetDateTimeScreenModel)ScreenModel; }
        }

        public override void HandleKnobTurned(int steps)
        {
            Model.Select(steps);
        }

        public override void HandleKnobPressed()
        {
            Model.EnterSelected();
        }

        protected override void HandlePropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // MachineTime is read through the controller, so notifications that arrive before the
            // model is attached are ignored.
            if (Model.Controller == null)
            {
                return;
            }

            itemList.Items.Clear();
            itemList.Items.Add(Model.MachineTime.ToShortDateString());
            itemList.Items.Add(Model.MachineTime.ToShortTimeString());
            // Index 1 is the time line and 0 the date line, in the order they are added above.
            itemList.SelectedIndex = Model.IsTimeSelected ? 1 : 0;
        }
    }
}
