/*
 * Shows the tool dialog's instruction with the tool's name below it, rebuilt on every model
 * property change.
 */
using System.ComponentModel;
using System.Windows.Forms;

namespace Telbezo.Palplus.LocalTerminal.Application.Screens
{
    /// <summary>
    /// Shows the instruction of the tool dialog and the tool to take.
    /// </summary>
    public class ChangeToolScreenView : ApplicationScreenViewBase
    {
        private readonly Label instructionLabel = new Label { Dock = DockStyle.Fill };

        public ChangeToolScreenView()
        {
            Controls.Add(instructionLabel);
        }

        protected override void HandlePropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            var model = (ChangeToolScreenModel)ScreenModel;
            // Without a tool, only the instruction and two line breaks are shown.
            instructionLabel.Text = model.InstructionText + "\n\n" + (model.Tool != null ? model.Tool.Name : string.Empty);
        }
    }
}
