/*
 * Shows the entered text in a monospace box, with a trailing < while in edit mode. While editing,
 * it also shows the selectable characters. Knob turns and presses go straight to the model.
 */
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

namespace Telbezo.Palplus.LocalTerminal.Application.Screens
{
    /// <summary>
    /// Shows the text being entered and, in edit mode, the character the knob chooses.
    /// </summary>
    public class EnterTextScreenView : ApplicationScreenViewBase
    {
        private readonly Label textLabel = new Label { Dock = DockStyle.Top, Height = 30, BorderStyle = BorderStyle.FixedSingle, Font = new Font(FontFamily.GenericMonospace, 12f) };
        private readonly Label selectorLabel = new Label { Dock = DockStyle.Top, Height = 20 };

        public EnterTextScreenView()
        {
            // Both labels dock to the top. The text label is added last, so it is docked first and
            // sits above the selector.
            Controls.Add(selectorLabel);
            Controls.Add(textLabel);
        }

        private EnterTextScreenModel Model
        {
            get { return ScreenModel as EnterTextScreenModel; }
        }

        public override void HandleKnobTurned(int steps)
        {
            Model.TurnCharacter(steps);
        }

        public override void HandleKnobPressed()
        {
            Model.ToggleEditMode();
            selectorLabel.Text = Model.IsInEditMode ? EnterTextScreenModel.Characters : string.Empty;
            // Refreshed directly after the toggle. The override ignores its arguments, so null is
            // acceptable.
            HandlePropertyChanged(this, null);
        }

        protected override void HandlePropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            textLabel.Text = Model.Text + (Model.IsInEditMode ? "<" : string.Empty);
        }
    }
}
