/*
 * Shows the instruction, the teach point and the teaching image, all re-read from the model on any
 * property change.
 */
using System.ComponentModel;
using System.Windows.Forms;

namespace Telbezo.Palplus.LocalTerminal.Application.Screens
{
    /// <summary>
    /// Shows the instruction, the teach point to check and the teaching image.
    /// </summary>
    public class CheckTeachingScreenViewBase : ApplicationScreenViewBase
    {
        private readonly Label infoTextLabel = new Label { Dock = DockStyle.Fill };
        private readonly Label teachPointLabel = new Label { Dock = DockStyle.Bottom, Height = 24 };
        private readonly PictureBox pictureBox = new PictureBox { Dock = DockStyle.Right, Width = 120 };

        public CheckTeachingScreenViewBase()
        {
            // The fill label is added first, so it is docked last and fills the space left by the
            // picture and the bottom label.
            Controls.Add(infoTextLabel);
            Controls.Add(pictureBox);
            Controls.Add(teachPointLabel);
        }

        protected override void HandlePropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            var model = (CheckTeachingScreenModelBase)ScreenModel;
            infoTextLabel.Text = model.InfoText;
            // A missing teach point is shown as an empty line.
            teachPointLabel.Text = model.TeachPoint == null ? string.Empty : model.TeachPoint.ToString();
            pictureBox.Image = model.TeachingImage;
        }
    }
}
