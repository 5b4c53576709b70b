using Telbezo.Palplus.Base;
using Telbezo.Palplus.PalPlusApi;

namespace Telbezo.Palplus.LocalTerminal.Application.Utilities
{
    /// <summary>
    /// The model of an LSI robot arm (a syringe on the adapter).
    /// </summary>
    public class RobotArmLsiModel : RobotArmBasicModel
    {
        public RobotArmLsiModel(IMachineDataService dataService, RobotResources robotResource)
            : base(dataService, robotResource)
        {
        }
    }

    /// <summary>
    /// The model of an RSI robot arm (tools changed on the adapter).
    /// </summary>
    public class RobotArmRsiModel : RobotArmBasicModel
    {
        public RobotArmRsiModel(IMachineDataService dataService, RobotResources robotResource)
            : base(dataService, robotResource)
        {
        }
    }

    /// <summary>
    /// The model of an RTC robot arm (tools taken from the park station automatically).
    /// </summary>
    public class RobotArmRtcModel : RobotArmBasicModel
    {
        public RobotArmRtcModel(IMachineDataService dataService, RobotResources robotResource)
            : base(dataService, robotResource)
        {
        }
    }
}
