/*
 * Two text-entry models that set the machine clock. Each parses its text with an exact invariant
 * format, writes only its own half of MachineTime, and returns to the previous screen. Invalid
 * text shows an error dialog and leaves the screen open.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using Telbezo.Palplus.LocalTerminal.Application.UserActions;
using Telbezo.Palplus.LocalTerminal.UIFramework;
using Telbezo.Palplus.Resources;

namespace Telbezo.Palplus.LocalTerminal.Application.Screens
{
    /// <summary>
    /// Enters the machine's date as yyyy-MM-dd; OK (Set date) validates and sets it.
    /// </summary>
    public class EnterDateScreenModel : EnterTextScreenModel
    {
        public const string Format = "yyyy-MM-dd";

        /// <summary>
        /// The format is passed to the base as the status text. The callback is null because OK
        /// runs SetDateUserAction instead.
        /// </summary>
        public EnterDateScreenModel(string date)
            : base(TerminalResources.Task_SetDateTime, Format, date, null)
        {
            DefaultUserAction = new SetDateUserAction(this, new string[0]);
        }

        public void SaveDate()
        {
            DateTime date;
            // The exact invariant parse needs a four-digit year and a two-digit month and day,
            // separated by dashes.
            if (!DateTime.TryParseExact(Text, Format, CultureInfo.InvariantCulture, DateTimeStyles.None, out date))
            {
                ScreenHelper.ShowErrorDialog(Controller.TerminalShell, Controller.DefaultDialogTitle, ModelTranslations.FormatMessage(MessagesKeys.MessageInvalidDateTime, Text));
                return;
            }

            var dataService = Controller.MachineServices.DataService;
            // Only the date changes; the machine's current time of day is kept.
            dataService.MachineTime = date + dataService.MachineTime.TimeOfDay;
            Controller.ActivatePreviousScreen();
        }
    }

    /// <summary>
    /// Enters the machine's time as HH:mm; OK (Set time) validates and sets it.
    /// </summary>
    public class EnterTimeScreenModel : EnterTextScreenModel
    {
        public const string Format = "HH:mm";

        public EnterTimeScreenModel(string time)
            : base(TerminalResources.Task_SetDateTime, Format, time, null)
        {
            DefaultUserAction = new SetTimeUserAction(this, new string[0]);
        }

        public void SaveTime()
        {
            DateTime time;
            if (!DateTime.TryParseExact(Text, Format, CultureInfo.InvariantCulture, DateTimeStyles.None, out time))
            {
                ScreenHelper.ShowErrorDialog(Controller.TerminalShell, Controller.DefaultDialogTitle, ModelTranslations.FormatMessage(MessagesKeys.MessageInvalidDateTime, Text));
                return;
            }

            var dataService = Controller.MachineServices.DataService;
            // Only the time changes and the date is kept. Seconds become zero, so 14:05 sets
            // 14:05:00.
            dataService.MachineTime = dataService.MachineTime.Date + time.TimeOfDay;
            Controller.ActivatePreviousScreen();
        }
    }
}
