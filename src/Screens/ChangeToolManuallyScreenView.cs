/*
 * A Windows Forms view for the tool-change screen, built from a titled header label, an info text
 * label and a picture box. It listens for the screen model's property-change notifications by name
 * and copies the matching model value into its control. The model raises TitleChanged when the
 * screen is activated, and TeachingImageChanged each time its TeachingImage setter runs.
 * InitializeComponent creates and lays out the controls from resources, and the constructor
 * adjusts them afterwards.
 */
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using Telbezo.Palplus.LocalTerminal.UIFramework;

namespace Telbezo.Palplus.LocalTerminal.Application.Screens
{
    /// <summary>
    /// View for changing a tool
    /// </summary>
    public class ChangeToolManuallyScreenView : Telbezo.Palplus.LocalTerminal.Application.Screens.ApplicationScreenViewBase
    {
        #region Constructors

        /// <summary>
        /// Initializes a new instance of the <see cref="ChangeToolManuallyScreenView"/> class.
        /// </summary>
        public ChangeToolManuallyScreenView()
        {
            // Required for Windows Form Designer
            InitializeComponent();

            UseScreenControlNavigation = false;
            // Set after InitializeComponent, which is what creates the controls these lines
            // change.
            titledLabel.Font = SmallDefaultFontRegular;

            // work around for a bug in windows forms, dotnet 4.0 sets UseCompatibleTextRendering to false
            // this solves an issue on windows forms label not displaying first line of text correctly.
            infoTextLabel.UseCompatibleTextRendering = true;
        }

        #endregion

        public ChangeToolManuallyScreenModel ChangeToolManuallyScreenModel
        {
            // The as cast yields null when the attached screen model is of another type.
            get { return ScreenModel as ChangeToolManuallyScreenModel; }
        }

        #region ApplicationScreenViewBase members

        /// <summary>
        /// Names are matched exactly, and any other property name is ignored.
        /// </summary>
        protected override void HandlePropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName.Equals(ScreenModelBase.InfoTextChanged))
            {
                infoTextLabel.Text = ChangeToolManuallyScreenModel.InfoText;
            }
            else if (e.PropertyName.Equals(ScreenModelBase.TitleChanged))
            {
                titledLabel.Title = ChangeToolManuallyScreenModel.Title;
                // The description here is the model's description text followed by its
                // RobotArmSuffix.
                titledLabel.Text = ChangeToolManuallyScreenModel.TitleDescription;
            }
            else if (e.PropertyName.Equals(ChangeToolManuallyScreenModel.TeachingImageChanged))
            {
                Image image = ChangeToolManuallyScreenModel.TeachingImage;
                // A null image leaves the previous picture in place rather than clearing it.
                if (image != null)
                    pictureBox.Image = image;
            }
        }

        #endregion

        #region Component Designer

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(ChangeToolManuallyScreenView));
            this.infoTextLabel = new System.Windows.Forms.Label();
            this.titledLabel = new Telbezo.Palplus.LocalTerminal.CustomControls.TitledLabel();
            this.pictureBox = new System.Windows.Forms.PictureBox();
            this.SuspendLayout();
            //
            // infoTextLabel
            //
            resources.ApplyResources(this.infoTextLabel, "infoTextLabel");
            this.infoTextLabel.Name = "infoTextLabel";
            //
            // titledLabel
            //
            this.titledLabel.BackColor = System.Drawing.SystemColors.Window;
            resources.ApplyResources(this.titledLabel, "titledLabel");
            this.titledLabel.DrawLine = true;
            this.titledLabel.Name = "titledLabel";
            this.titledLabel.TabStop = false;
            this.titledLabel.TextMargin = 3;
            this.titledLabel.Title = "";
            //
            // pictureBox
            //
            resources.ApplyResources(this.pictureBox, "pictureBox");
            this.pictureBox.Name = "pictureBox";
            //
            // ChangeToolManuallyScreenView
            //
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Inherit;
            this.Controls.Add(this.pictureBox);
            this.Controls.Add(this.titledLabel);
            this.Controls.Add(this.infoTextLabel);
            this.Name = "ChangeToolManuallyScreenView";
            resources.ApplyResources(this, "$this");
            this.ResumeLayout(false);
        }

        private System.ComponentModel.IContainer components;
        private System.Windows.Forms.Label infoTextLabel;
        private Telbezo.Palplus.LocalTerminal.CustomControls.TitledLabel titledLabel;
        private System.Windows.Forms.PictureBox pictureBox;

        #endregion
    }
}
