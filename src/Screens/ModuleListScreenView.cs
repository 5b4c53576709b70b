/*
 * Binds a list box to the module-list model. Knob turns and presses go to the model, and the
 * model's property-change notifications rebuild the list or reselect an entry. The list shows only
 * the item names, and its highlighted entry is always copied from the model's SelectedIndex.
 */
using System.ComponentModel;
using System.Linq;
using System.Windows.Forms;

namespace Telbezo.Palplus.LocalTerminal.Application.Screens
{
    /// <summary>
    /// Shows the module list; turning the knob selects, pressing it opens the module.
    /// </summary>
    public class ModuleListScreenView : ApplicationScreenViewBase
    {
        /// <summary>
        /// Fills the screen and is left out of tab focus, since input comes from the knob.
        /// </summary>
        private readonly ListBox listBox = new ListBox { Dock = DockStyle.Fill, TabStop = false };

        public ModuleListScreenView()
        {
            Controls.Add(listBox);
        }

        private ModuleListScreenModel Model
        {
            get { return ScreenModel as ModuleListScreenModel; }
        }

        public override void HandleKnobTurned(int steps)
        {
            Model.SelectedIndex += steps;
        }

        public override void HandleKnobPressed()
        {
            Model.OpenSelectedModule();
        }

        protected override void HandlePropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Items are rebuilt only when the items or the title change. Any other notification
            // only resyncs the selection below.
            if (e.PropertyName == ModuleListScreenModel.ItemsChanged || e.PropertyName == UIFramework.ScreenModelBase.TitleChanged)
            {
                listBox.Items.Clear();
                listBox.Items.AddRange(Model.Items.Select(item => (object)item.Name).ToArray());
            }

            // An index outside the list box's items throws, so the selection is copied only when
            // there are items.
            if (listBox.Items.Count > 0)
            {
                listBox.SelectedIndex = Model.SelectedIndex;
            }
        }
    }
}
