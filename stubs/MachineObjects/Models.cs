// Part of the stand-in for the PAL+ machine and its API (not the maker's code).
using Telbezo.Palplus.Base;
using Telbezo.Palplus.Base.ParameterFramework;
using Telbezo.Palplus.PalPlusApi;

namespace Telbezo.Palplus.PalPlusObjects.MachineObjects
{
    /// <summary>Model of a robot arm (RobotArmBasicDescription and derived).</summary>
    public class RobotArmBasic : MachineObjectModel
    {
        public const string TypeName = "RobotArmBasicDescription";

        internal RobotArmBasic(IMachineObjectData data)
            : base(data)
        {
        }

        public Parameter<double> MinRetrHeight => Get<double>("MinRetrHeight");
    }

    /// <summary>Model of a X drive (DriveXDescription and derived).</summary>
    public class DriveX : MachineObjectModel
    {
        public const string TypeName = "DriveXDescription";

        internal DriveX(IMachineObjectData data)
            : base(data)
        {
        }

        public Parameter<double> UpperAxisLimit => Get<double>("UpperAxisLimit");
        public Parameter<double> LowerAxisLimit => Get<double>("LowerAxisLimit");
        public Parameter<bool> IsCalibrated => Get<bool>("IsCalibrated");
        public Parameter<bool> IsHomed => Get<bool>("IsHomed");
    }

    /// <summary>Model of a Y drive (DriveYDescription and derived).</summary>
    public class DriveY : MachineObjectModel
    {
        public const string TypeName = "DriveYDescription";

        internal DriveY(IMachineObjectData data)
            : base(data)
        {
        }

        public Parameter<double> UpperAxisLimit => Get<double>("UpperAxisLimit");
        public Parameter<double> LowerAxisLimit => Get<double>("LowerAxisLimit");
        public Parameter<bool> IsCalibrated => Get<bool>("IsCalibrated");
        public Parameter<bool> IsHomed => Get<bool>("IsHomed");
    }

    /// <summary>Model of a Z drive (DriveZBasicDescription and derived).</summary>
    public class DriveZBasic : MachineObjectModel
    {
        public const string TypeName = "DriveZBasicDescription";

        internal DriveZBasic(IMachineObjectData data)
            : base(data)
        {
        }

        public Parameter<double> UpperAxisLimit => Get<double>("UpperAxisLimit");
        public Parameter<double> LowerAxisLimit => Get<double>("LowerAxisLimit");
        public Parameter<bool> IsCalibrated => Get<bool>("IsCalibrated");
        public Parameter<bool> IsHomed => Get<bool>("IsHomed");
    }

    /// <summary>Model of a W drive (DriveWBasicDescription and derived).</summary>
    public class DriveWBasic : MachineObjectModel
    {
        public const string TypeName = "DriveWBasicDescription";

        internal DriveWBasic(IMachineObjectData data)
            : base(data)
        {
        }

        public Parameter<bool> IsCalibrated => Get<bool>("IsCalibrated");
        public Parameter<bool> IsHomed => Get<bool>("IsHomed");
    }

    /// <summary>Model of a tool adapter (AdapterControlDescription and derived).</summary>
    public class AdapterControl : MachineObjectModel
    {
        public const string TypeName = "AdapterControlDescription";

        internal AdapterControl(IMachineObjectData data)
            : base(data)
        {
        }

        public Parameter<bool> ToolEepromAccess => Get<bool>("ToolEepromAccess");
    }

    /// <summary>Model of a rack (RackDescription and derived).</summary>
    public class Rack : MachineObjectModel
    {
        public const string TypeName = "RackDescription";

        internal Rack(IMachineObjectData data)
            : base(data)
        {
        }

        public Parameter<MachineObjectReference> RackType => Get<MachineObjectReference>("RackType");
        public Parameter<MachineObjectReference> RackItemType => Get<MachineObjectReference>("RackItemType");
    }

    /// <summary>Model of a vial type (VialTypeDescription and derived).</summary>
    public class VialType : MachineObjectModel
    {
        public const string TypeName = "VialTypeDescription";

        internal VialType(IMachineObjectData data)
            : base(data)
        {
        }

        public Parameter<double> MaxNdlPenetrDepth => Get<double>("MaxNdlPenetrDepth");
    }

    /// <summary>Model of a rectangular rack type (RackTypeRectangleDescription and derived).</summary>
    public class RackTypeRectangle : MachineObjectModel
    {
        public const string TypeName = "RackTypeRectangleDescription";

        internal RackTypeRectangle(IMachineObjectData data)
            : base(data)
        {
        }

        public Parameter<int> PenetrationItemIndex => Get<int>("PenetrationItemIndex");
    }

    /// <summary>Model of a SPME tool (ToolSPMEDescription and derived).</summary>
    public class ToolSPME : MachineObjectModel
    {
        public const string TypeName = "ToolSPMEDescription";

        internal ToolSPME(IMachineObjectData data)
            : base(data)
        {
        }

        public Parameter<double> NeedlePenetrationDepth => Get<double>("NeedlePenetrationDepth");
        public Parameter<MachineObjectReference> SyringeType => Get<MachineObjectReference>("SyringeType");
    }

    /// <summary>Model of a SPME tool (ToolSPME2Description and derived).</summary>
    public class ToolSPME2 : MachineObjectModel
    {
        public const string TypeName = "ToolSPME2Description";

        internal ToolSPME2(IMachineObjectData data)
            : base(data)
        {
        }

        public Parameter<double> NeedlePenetrationDepth => Get<double>("NeedlePenetrationDepth");
        public Parameter<MachineObjectReference> SyringeType => Get<MachineObjectReference>("SyringeType");
    }

    /// <summary>Model of a SPME tool (ToolSPMEArrowDescription and derived).</summary>
    public class ToolSPMEArrow : MachineObjectModel
    {
        public const string TypeName = "ToolSPMEArrowDescription";

        internal ToolSPMEArrow(IMachineObjectData data)
            : base(data)
        {
        }

        public Parameter<double> NeedlePenetrationDepth => Get<double>("NeedlePenetrationDepth");
        public Parameter<MachineObjectReference> SyringeType => Get<MachineObjectReference>("SyringeType");
    }

    /// <summary>Model of a SPME syringe type (SyringeTypeSPMEDescription and derived).</summary>
    public class SyringeTypeSPME : MachineObjectModel
    {
        public const string TypeName = "SyringeTypeSPMEDescription";

        internal SyringeTypeSPME(IMachineObjectData data)
            : base(data)
        {
        }

        public Parameter<double> PenDepthMax => Get<double>("PenDepthMax");
    }

    /// <summary>Model of a SPME syringe type (SyringeTypeSPME2Description and derived).</summary>
    public class SyringeTypeSPME2 : MachineObjectModel
    {
        public const string TypeName = "SyringeTypeSPME2Description";

        internal SyringeTypeSPME2(IMachineObjectData data)
            : base(data)
        {
        }

        public Parameter<double> PenDepthMax => Get<double>("PenDepthMax");
    }

    /// <summary>Model of a SPME syringe type (SyringeTypeSPMEArrowDescription and derived).</summary>
    public class SyringeTypeSPMEArrow : MachineObjectModel
    {
        public const string TypeName = "SyringeTypeSPMEArrowDescription";

        internal SyringeTypeSPMEArrow(IMachineObjectData data)
            : base(data)
        {
        }

        public Parameter<double> PenDepthMax => Get<double>("PenDepthMax");
    }
}
