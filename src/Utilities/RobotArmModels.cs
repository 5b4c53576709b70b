using System.Linq;
using Telbezo.Palplus.Base;
using Telbezo.Palplus.Base.Mathematics;
using Telbezo.Palplus.Base.ParameterFramework;
using Telbezo.Palplus.PalPlusApi;
using Telbezo.Palplus.PalPlusObjects.MachineObjects;

namespace Telbezo.Palplus.LocalTerminal.Application.Utilities
{
    /// <summary>
    /// A robot arm with a plunger (eject) drive and an eject position, where its syringe or tool is exchanged.
    /// </summary>
    public abstract class RobotArmPlungerModel : RobotArmBasicModel, IRobotArmModel
    {
        private const string DriveEjectDescription = "DriveEjectDescription";

        protected RobotArmPlungerModel(IMachineDataService dataService, RobotResources robotResource)
            : base(dataService, robotResource)
        {
            DataService = dataService;
        }

        public Vector EjectPosition
        {
            get { return (Vector)GetRobotArm().GetParameter("EjectPosition").Value; }
        }

        protected IMachineDataService DataService { get; private set; }

        /// <summary>
        /// The drives of the basic arm and the eject drive.
        /// </summary>
        public new IMachineObjectData GetAxis(RobotAxis axis)
        {
            return axis == RobotAxis.Eject ? GetChild(DriveEjectDescription) : base.GetAxis(axis);
        }

        protected IMachineObjectData GetChild(string descriptionName)
        {
            var child = GetRobotArm().Children.FirstOrDefault(reference => reference.DescriptionName == descriptionName);
            return child == null ? null : DataService.GetMachineObject(child, ParameterFragment.Children);
        }
    }

    /// <summary>
    /// The model of an LSI robot arm (a syringe on the adapter).
    /// </summary>
    public class RobotArmLsiModel : RobotArmPlungerModel
    {
        public RobotArmLsiModel(IMachineDataService dataService, RobotResources robotResource)
            : base(dataService, robotResource)
        {
        }

        public AdapterControl AdapterControl
        {
            get { return GetChild(AdapterControl.TypeName).ToModelObject<AdapterControl>(); }
        }
    }

    /// <summary>
    /// The model of an RSI robot arm (tools changed on the adapter).
    /// </summary>
    public class RobotArmRsiModel : RobotArmPlungerModel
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
