using System.Collections.Generic;
using Telbezo.Palplus.Base;

namespace Telbezo.Palplus.LocalTerminal.UIFramework.ExtensionFramework
{
    /// <summary>
    /// Adds a user action to the options menu of the screens of the machine objects it targets.
    /// </summary>
    public interface ITerminalOptionsMenuExtension
    {
        IEnumerable<MachineObjectReference> Targets { get; }

        IUserAction GetUserAction(MachineObjectReference machineObjectReference, ControllerBase controller);
    }
}
