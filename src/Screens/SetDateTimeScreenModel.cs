/*
 * Two-item model: the first item stands for the machine date and the second for its time, and
 * IsTimeSelected records which one is chosen. Pressing the knob opens a text-entry screen filled
 * with the current machine time in the matching invariant format. OK closes the task screen.
 */
using System;
using System.Globalization;
using Telbezo.Palplus.LocalTerminal.UIFramework;
using Telbezo.Palplus.Resources;

namespace Telbezo.Palplus.LocalTerminal.Application.Screens
{
    /// <summary>
    /// Shows the machine's date and time; pressing the knob enters the date (first) or the time (second
    /// item); OK ends the task.
    /// </summary>
    public class SetDateTimeScreenModel : ApplicationScreenModelBase
    {
        public const string SelectionChanged = "Selection";

        public SetDateTimeScreenModel()
        {
            Title = TerminalResources.Task_SetDateTime;
            // Both predicates return true, so OK is offered in every state.
            DefaultUserAction = new GenericUserAction("Ok", TerminalResources.MenuItem_Ok, () => Controller.CloseTaskScreen(), () => true, () => true);
        }

        public bool IsTimeSelected { get; private set; }

        public override string StatusText
        {
            get { return TerminalResources.StatusText_InstallationTasks; }
        }

        public DateTime MachineTime
        {
            get { return Controller.MachineServices.DataService.MachineTime; }
        }

        public void Select(int steps)
        {
            // The direction decides, not the distance: any positive turn selects the time, and
            // zero or a negative turn selects the date. For example, +3 gives the time and -1
            // gives the date.
            IsTimeSelected = steps > 0;
            OnPropertyChanged(SelectionChanged);
        }

        public void EnterSelected()
        {
            var now = MachineTime;
            // The entry model starts from the machine's time rather than the terminal's clock. It
            // is formatted invariantly with the entry model's own Format.
            var model = IsTimeSelected
                ? (EnterTextScreenModel)new EnterTimeScreenModel(now.ToString(EnterTimeScreenModel.Format, CultureInfo.InvariantCulture))
                : new EnterDateScreenModel(now.ToString(EnterDateScreenModel.Format, CultureInfo.InvariantCulture));
            Controller.ActivateNextScreen(new EnterTextScreenView(), model);
        }

        protected override void HandleScreenActivated(object sender, EventArgs e)
        {
            // Raised on activation so the view redraws the date and time, which may have moved on
            // while another screen was shown.
            OnPropertyChanged(SelectionChanged);
        }
    }
}
