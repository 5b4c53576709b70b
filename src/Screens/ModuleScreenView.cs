/*
 * Displays a module model's parameter lines in a list box and lets the knob move the highlighted
 * line locally, without touching the model. The list is rebuilt when the model reports
 * ParametersChanged or a title change.
 */
using System.ComponentModel;
using System.Linq;
using System.Windows.Forms;

namespace Telbezo.Palplus.LocalTerminal.Application.Screens
{
    /// <summary>
    /// Shows a module's parameters; turning the knob scrolls through them.
    /// </summary>
    public class ModuleScreenView : ApplicationScreenViewBase
    {
        private readonly ListBox parameterList = new ListBox { Dock = DockStyle.Fill, TabStop = false };

        public ModuleScreenView()
        {
            Controls.Add(parameterList);
        }

        public override void HandleKnobTurned(int steps)
        {
            if (parameterList.Items.Count > 0)
            {
                // Clamped to the list range. With 5 items, selection 3 and +4 steps gives min(4,
                // 7) = 4. From no selection (-1), one step selects 0.
                parameterList.SelectedIndex = System.Math.Max(0, System.Math.Min(parameterList.Items.Count - 1, parameterList.SelectedIndex + steps));
            }
        }

        protected override void HandlePropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            var model = ScreenModel as ModuleScreenModel;
            if (e.PropertyName == ModuleScreenModel.ParametersChanged || e.PropertyName == UIFramework.ScreenModelBase.TitleChanged)
            {
                // Clearing drops the selection, so after a rebuild the knob starts again from no
                // selection.
                parameterList.Items.Clear();
                parameterList.Items.AddRange(model.Parameters.Cast<object>().ToArray());
            }
        }
    }
}
