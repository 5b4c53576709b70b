using Telbezo.Palplus.LocalTerminal.Application.Utilities;

namespace Telbezo.Palplus.LocalTerminal.Application.Workflows
{
    /// <summary>
    /// A workflow that takes the robot arm it runs on.
    /// </summary>
    public interface IAssignRobotResource
    {
        IRobotArmModel RobotArmModel { set; }
    }
}
