/*
 * Lists the fixed culture names once at construction and mirrors the model's SelectedIndex on
 * every notification. Knob turns go to the model's Select, which clamps the index and notifies
 * back.
 */
using System.ComponentModel;
using System.Linq;
using System.Windows.Forms;

namespace Telbezo.Palplus.LocalTerminal.Application.Screens
{
    /// <summary>
    /// Lists the cultures; turning the knob selects one.
    /// </summary>
    public class SetRegionalSettingsScreenView : ApplicationScreenViewBase
    {
        private readonly ListBox cultureList = new ListBox { Dock = DockStyle.Fill, TabStop = false };

        public SetRegionalSettingsScreenView()
        {
            // Filled once from the shared array, so positions here match the model's
            // SelectedIndex.
            cultureList.Items.AddRange(SetRegionalSettingsScreenModel.Cultures.Cast<object>().ToArray());
            Controls.Add(cultureList);
        }

        public override void HandleKnobTurned(int steps)
        {
            ((SetRegionalSettingsScreenModel)ScreenModel).Select(steps);
        }

        protected override void HandlePropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            cultureList.SelectedIndex = ((SetRegionalSettingsScreenModel)ScreenModel).SelectedIndex;
        }
    }
}
