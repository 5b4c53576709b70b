using Telbezo.Palplus.PalPlusApi;

namespace Telbezo.Palplus.LocalTerminal.Application.Activities
{
    /// <summary>
    /// An activity the terminal asks the machine to carry out: its name and arguments.
    /// </summary>
    public class Activity : IActivityData
    {
        /// <summary>Moves the head of the arm (argument) to its eject position.</summary>
        public const string MoveToEjectPosition = "MoveToEjectPosition";

        /// <summary>Moves the head of the arm (argument) to its home position.</summary>
        public const string MoveToHome = "MoveToHome";

        /// <summary>Homes the drive (argument).</summary>
        public const string HomeDrive = "HomeDrive";

        /// <summary>Moves the needle over the penetration vial of the rack (argument).</summary>
        public const string CheckPenetrationPosition = "CheckPenetrationPosition";

        /// <summary>Moves the SPME fibre into a vial (rack, index, depth).</summary>
        public const string SpmeCheckFiberExposure = "SpmeCheckFiberExposure";

        /// <summary>Pulls the SPME fibre out of the object.</summary>
        public const string SpmeLeaveObject = "SpmeLeaveObject";

        /// <summary>Pulls the needle out of the taught object (object, retract, move up).</summary>
        public const string LeaveTeachPosition = "LeaveTeachPosition";

        /// <summary>Takes a tool from the park station onto the arm (arm, tool).</summary>
        public const string ChangeTool = "ChangeTool";

        /// <summary>Moves the mounted tool to the reference point (argument) less its compensation.</summary>
        public const string CheckReferencePosition = "CheckReferencePosition";

        /// <summary>Calibrates and homes the drive (argument).</summary>
        public const string CalibrateDrive = "CalibrateDrive";

        /// <summary>Moves the head to the first teach point of the object (argument).</summary>
        public const string MoveToTeachPoint = "MoveToTeachPoint";

        public Activity(string name, params object[] arguments)
        {
            Name = name;
            Arguments = arguments;
        }

        public string Name { get; private set; }

        public object[] Arguments { get; private set; }

        public override string ToString()
        {
            return Name;
        }
    }
}
