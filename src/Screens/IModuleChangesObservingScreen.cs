using Telbezo.Palplus.Base;
using Telbezo.Palplus.LocalTerminal.Application.Main;
using Telbezo.Palplus.PalPlusApi;

namespace Telbezo.Palplus.LocalTerminal.Application.Screens
{
    /// <summary>
    /// Represents the screen to obserb a machine object
    /// </summary>
    public interface IModuleChangesObservingScreen : IDataLoggerObservingScreen
    {
        /// <summary>
        /// Executes when chages occures to the machine object
        /// </summary>
        /// <param name="machineObject">Represents chacnged machine object</param>
        /// <param name="changeType">Represents the tape of the chages</param>
        void OnMachineObjectChanged(IMachineObjectData machineObject, MachineObjectChangedType changeType);
    }

}
