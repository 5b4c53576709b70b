using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

namespace Telbezo.Palplus.LocalTerminal.UIFramework
{
    /// <summary>
    /// Base of the screen views: shows one screen model and takes the knob (Up/Down turn, Enter press).
    /// </summary>
    public class ScreenViewBase : UserControl
    {
        private static readonly Font smallDefaultFontRegular = new Font(FontFamily.GenericSansSerif, 8.25f, FontStyle.Regular);
        private IScreenModel screenModel;

        public ScreenViewBase()
        {
            UseScreenControlNavigation = true;
            Dock = DockStyle.Fill;
        }

        /// <summary>
        /// Whether turning the knob moves the focus between the screen's controls.
        /// </summary>
        public bool UseScreenControlNavigation { get; set; }

        public Font SmallDefaultFontRegular
        {
            get { return smallDefaultFontRegular; }
        }

        public IScreenModel ScreenModel
        {
            get { return screenModel; }
            set
            {
                if (screenModel != null)
                {
                    screenModel.PropertyChanged -= OnModelPropertyChanged;
                }

                screenModel = value;
                if (screenModel != null)
                {
                    screenModel.PropertyChanged += OnModelPropertyChanged;
                    UpdateView();
                }
            }
        }

        /// <summary>
        /// Fills the view from the model; called when the model is set.
        /// </summary>
        protected virtual void UpdateView()
        {
            HandlePropertyChanged(this, new PropertyChangedEventArgs(ScreenModelBase.TitleChanged));
            HandlePropertyChanged(this, new PropertyChangedEventArgs(ScreenModelBase.InfoTextChanged));
        }

        protected virtual void HandlePropertyChanged(object sender, PropertyChangedEventArgs e)
        {
        }

        /// <summary>
        /// The knob was turned by <paramref name="steps"/> (positive = down).
        /// </summary>
        public virtual void HandleKnobTurned(int steps)
        {
            if (UseScreenControlNavigation)
            {
                SelectNextControl(ActiveControl, steps > 0, true, true, true);
            }
        }

        /// <summary>
        /// The knob was pressed: starts or ends the edit mode of an editable screen.
        /// </summary>
        public virtual void HandleKnobPressed()
        {
            if (screenModel != null && (screenModel.CanBeEdited || screenModel.IsInEditMode))
            {
                screenModel.IsInEditMode = !screenModel.IsInEditMode;
            }
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                ScreenModel = null;
            }

            base.Dispose(disposing);
        }

        private void OnModelPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (InvokeRequired)
            {
                BeginInvoke(new PropertyChangedEventHandler(OnModelPropertyChanged), sender, e);
                return;
            }

            HandlePropertyChanged(sender, e);
        }
    }
}
