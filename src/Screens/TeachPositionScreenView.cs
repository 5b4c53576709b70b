/*
 * Shows the teach model's instruction and, below it, the selected axis with the live head
 * position. Knob turns jog the head through the model, and presses switch to the next axis. The
 * instruction is refreshed on every notification, but the position line only on PositionChanged.
 */
using System.ComponentModel;
using System.Windows.Forms;

namespace Telbezo.Palplus.LocalTerminal.Application.Screens
{
    /// <summary>
    /// Shows the instruction, the axis the knob jogs and the head position.
    /// </summary>
    public class TeachPositionScreenView : ApplicationScreenViewBase
    {
        private readonly Label infoTextLabel = new Label { Dock = DockStyle.Fill };
        private readonly Label positionLabel = new Label { Dock = DockStyle.Bottom, Height = 24 };

        public TeachPositionScreenView()
        {
            Controls.Add(infoTextLabel);
            // Added after the fill label, so it is docked first and keeps the bottom 24 pixels.
            Controls.Add(positionLabel);
        }

        private TeachPositionScreenModel Model
        {
            get { return ScreenModel as TeachPositionScreenModel; }
        }

        public override void HandleKnobTurned(int steps)
        {
            Model.Jog(steps);
        }

        public override void HandleKnobPressed()
        {
            Model.SelectNextAxis();
        }

        protected override void HandlePropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            infoTextLabel.Text = Model.InfoText;
            if (e.PropertyName == TeachPositionScreenModel.PositionChanged)
            {
                // Each redraw reads the position from the execution service again.
                positionLabel.Text = Model.SelectedAxis + ": " + Model.Position;
            }
        }
    }
}
