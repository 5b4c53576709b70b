using Telbezo.Palplus.Base;
using Telbezo.Palplus.Base.Mathematics;
using Telbezo.Palplus.PalPlusApi;

namespace Telbezo.Palplus.LocalTerminal.Application.Utilities
{
    /// <summary>
    /// The model of a robot arm: its drives, its mounted tool and its calibration and homing state.
    /// </summary>
    public interface IRobotArmModel
    {
        bool IsValid { get; }

        bool IsToolMounted { get; }

        IMachineObjectData CurrentMountedTool { get; }

        bool IsRobotArmCalibrated { get; }

        bool IsRobotArmHomed { get; }

        Vector TeachingReference { get; }

        MachineObjectReference ReferencePointReference { get; }

        IMachineObjectData GetRobotArm();

        IMachineObjectData GetAxis(RobotAxis axis);

        void Reload();

        void ReloadTool();

        void RetrieveCalibrationAndHomingFlags();
    }
}
