/*
 * Lists the roles in model order and mirrors the model's selection. A knob turn moves the
 * selection and a press applies it.
 */
using System.ComponentModel;
using System.Linq;
using System.Windows.Forms;

namespace Telbezo.Palplus.LocalTerminal.Application.Screens
{
    /// <summary>
    /// Lists the user roles; turning the knob selects one, pressing it applies it.
    /// </summary>
    public class ChangeUserRoleScreenView : ApplicationScreenViewBase
    {
        private readonly ListBox roleList = new ListBox { Dock = DockStyle.Fill, TabStop = false };

        public ChangeUserRoleScreenView()
        {
            // Rows are added in UserRoles order, so a row index equals the role's index in that
            // array.
            roleList.Items.AddRange(ChangeUserRoleScreenModel.UserRoles.Select(role => (object)role.ToString()).ToArray());
            Controls.Add(roleList);
        }

        private ChangeUserRoleScreenModel Model
        {
            get { return ScreenModel as ChangeUserRoleScreenModel; }
        }

        public override void HandleKnobTurned(int steps)
        {
            Model.SelectUserRole(steps);
        }

        public override void HandleKnobPressed()
        {
            Model.ApplySelectedUserRole();
        }

        protected override void HandlePropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // A role missing from the list gives -1, which clears the selection.
            roleList.SelectedIndex = System.Array.IndexOf(ChangeUserRoleScreenModel.UserRoles, Model.SelectedUserRole);
        }
    }
}
