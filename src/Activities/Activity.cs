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
