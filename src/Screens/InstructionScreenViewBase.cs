/*
 * Shows a workflow page's title, a blank line, and its info text.
 */
using System.ComponentModel;
using System.Windows.Forms;

namespace Telbezo.Palplus.LocalTerminal.Application.Screens
{
    /// <summary>
    /// Shows the instruction of a workflow page.
    /// </summary>
    public class InstructionScreenViewBase : ApplicationScreenViewBase
    {
        private readonly Label instructionLabel = new Label { Dock = DockStyle.Fill };

        public InstructionScreenViewBase()
        {
            Controls.Add(instructionLabel);
        }

        protected override void HandlePropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Rebuilt from the model on any property change.
            instructionLabel.Text = ScreenModel.TitleDescription + "\n\n" + ScreenModel.InfoText;
        }
    }
}
