/*
 * Contributes a user action to the options menu of the machine object described by
 * "RobotArmLsiDescription". When the controller's current screen is a module screen, it returns an
 * ExchangeSyringeManuallyUserAction bound to that screen with an empty string array. For any other
 * screen it logs a warning and returns null, so no option is added.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using Telbezo.Palplus.Base;
using Telbezo.Palplus.LocalTerminal.Application.Screens;
using Telbezo.Palplus.LocalTerminal.Application.UserActions;
using Telbezo.Palplus.LocalTerminal.UIFramework;
using Telbezo.Palplus.LocalTerminal.UIFramework.ExtensionFramework;

namespace Telbezo.Palplus.LocalTerminal.Application.Extensions
{
    /// <summary>
    /// Adds the <c>Exchange syringe</c> option to the options menu of the module screen.
    /// </summary>
    public class ExchangeSyringeScreenMenuOption : ITerminalOptionsMenuExtension
    {
        private static readonly NLog.Logger logger = NLog.LogManager.GetLogger(typeof(ExchangeSyringeScreenMenuOption).FullName);

        /// <inheritdoc />
        public IEnumerable<MachineObjectReference> Targets
        {
            // Yields exactly one target reference, built from a description name rather than from
            // a concrete machine object.
            get { yield return MachineObjectReference.FromDescription("RobotArmLsiDescription"); }
        }

        /// <inheritdoc />
        public IUserAction GetUserAction(MachineObjectReference machineObjectReference, ControllerBase controller)
        {
            if (machineObjectReference == null) { throw new ArgumentNullException("machineObjectReference"); }
            if (controller == null) { throw new ArgumentNullException("controller"); }

            // The "as" cast gives null for every other screen type, which selects the warning
            // branch below.
            var screen = controller.CurrentScreen as ModuleScreenModel;
            if (screen != null)
            {
                logger.Debug(CultureInfo.InvariantCulture, "Adding an extension ExchangeSyringeScreenMenuOption to module screen for {0}.", screen.MachineObject.Name);
                // The logged name comes from the module screen's machine object, not from the
                // machineObjectReference argument.
                return new ExchangeSyringeManuallyUserAction(screen, new string[0]);
            }
            else
            {
                logger.Warn(CultureInfo.InvariantCulture, "Context for extension ExchangeSyringeScreenMenuOption invalid: {0}. Screen ModuleScreen is expected. No menu option extension is added.", controller.CurrentScreen.GetType());
                return null;
            }
        }
    }
}
