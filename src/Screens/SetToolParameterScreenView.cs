/*
 * Draws the tool-parameter model as one formatted line per editable parameter and sends knob turns
 * to TurnKnob, which either moves the selection or changes a value. Every notification rebuilds
 * the whole list, so a changed value shows at once.
 */
using System.ComponentModel;
using System.Linq;
using System.Windows.Forms;

namespace Telbezo.Palplus.LocalTerminal.Application.Screens
{
    /// <summary>
    /// Lists the tool's parameters; the knob selects one, Enter starts/ends its edit, turning changes it.
    /// </summary>
    public class SetToolParameterScreenView : ApplicationScreenViewBase
    {
        private readonly ListBox parameterList = new ListBox { Dock = DockStyle.Fill, TabStop = false };

        public SetToolParameterScreenView()
        {
            Controls.Add(parameterList);
        }

        private SetToolParameterScreenModel Model
        {
            get { return ScreenModel as SetToolParameterScreenModel; }
        }

        public override void HandleKnobTurned(int steps)
        {
            Model.TurnKnob(steps);
        }

        protected override void HandlePropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            parameterList.Items.Clear();
            parameterList.Items.AddRange(Model.Parameters.Select(parameter => (object)Model.Format(parameter)).ToArray());
            // Skipped when the list is empty, where the model's index 0 would be out of range.
            if (parameterList.Items.Count > 0)
            {
                parameterList.SelectedIndex = Model.SelectedIndex;
            }
        }
    }
}
