/*
 * Drives the penetration-depth edit from the knob. A press starts or saves an edit, a turn changes
 * the depth, and the model holds the edit state and moves the needle. Every model property change
 * refreshes the instruction, the teaching image and the depth readout. A cancel reported by the
 * model ends the edit without saving.
 */
using System;
using System.ComponentModel;
using System.Globalization;
using System.Windows.Forms;
using Telbezo.Palplus.Base.Units;

namespace Telbezo.Palplus.LocalTerminal.Application.Screens
{
    /// <summary>
    /// Shows the penetration depth with its instruction and image. Enter starts editing, Up/Down change the
    /// depth by the description's increment within its limits (the needle follows), Enter ends the edit and
    /// Back cancels it.
    /// </summary>
    public class AdjustNeedlePenetrationScreenView : ApplicationScreenViewBase
    {
        private readonly Label infoTextLabel = new Label { Dock = DockStyle.Fill };
        private readonly Label depthLabel = new Label { Dock = DockStyle.Bottom, Height = 24 };
        private readonly PictureBox pictureBox = new PictureBox { Dock = DockStyle.Right, Width = 120 };

        public AdjustNeedlePenetrationScreenView()
        {
            UseScreenControlNavigation = false;
            // The fill label is added first, so it is docked last and takes the space left by the
            // picture on the right and the depth label at the bottom.
            Controls.Add(infoTextLabel);
            Controls.Add(pictureBox);
            Controls.Add(depthLabel);
        }

        private AdjustNeedlePenetrationScreenModel Model
        {
            get { return ScreenModel as AdjustNeedlePenetrationScreenModel; }
        }

        public override void HandleKnobPressed()
        {
            // A press while editing saves and ends the edit. Otherwise an edit starts only when
            // the model allows one.
            if (Model.IsInEditMode)
            {
                EndEdit(true);
            }
            else if (Model.CanBeEdited)
            {
                // Edit mode is set before the editing position is started, as the model's own
                // order.
                Model.IsInEditMode = true;
                Model.StartEditingPosition();
            }
        }

        public override void HandleKnobTurned(int steps)
        {
            if (!Model.IsInEditMode)
            {
                return;
            }

            var description = Model.PenetrationDepthDescription;
            // For example, depth 0.0100 m, increment 0.0005 and 3 steps give 0.0115. With a
            // maximum of 0.0110, this is clamped to 0.0110 and shown as 11.0 mm.
            var depth = Model.PenetrationDepth.ValueSI + steps * (double)description.IncrementValue;
            // The limits are used as metres, since the result is built with the unit m.
            depth = Math.Max((double)description.MinValue, Math.Min((double)description.MaxValue, depth));
            Model.PenetrationDepth = new Quantity(depth, "m");
            // The needle follows every turn, not just the final save.
            Model.AdjustNeedlePenetration();
            ShowDepth();
        }

        protected override void HandlePropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == AdjustNeedlePenetrationScreenModel.PenetrationImageChanged)
            {
                pictureBox.Image = Model.TeachingImage;
            }
            else if (e.PropertyName == AdjustNeedlePenetrationScreenModel.ParameterEditCancelled)
            {
                // A cancel from the model ends the edit without saving; the labels are refreshed
                // below either way.
                EndEdit(false);
            }

            infoTextLabel.Text = Model.InfoText;
            ShowDepth();
        }

        private void EndEdit(bool save)
        {
            Model.EndEditingPosition(save);
            Model.IsInEditMode = false;
        }

        private void ShowDepth()
        {
            var depth = Model.PenetrationDepth.ConvertTo("mm");
            // Shown in millimetres with one decimal, using the current culture.
            depthLabel.Text = string.Format(CultureInfo.CurrentCulture, "{0}: {1:0.0} {2}", Model.PenetrationDepthFieldName, depth.Value, depth.Unit.Symbol);
        }
    }
}
