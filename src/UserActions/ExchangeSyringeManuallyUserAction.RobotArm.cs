namespace Telbezo.Palplus.LocalTerminal.Application.UserActions {
    using System.Linq;

    using Telbezo.Palplus.LocalTerminal.Application.Screens;
    using Telbezo.Palplus.LocalTerminal.Application.Utilities;

    /// <summary>
    /// The screen of the action and the robot arm shown on it.
    /// </summary>
    internal partial class ExchangeSyringeManuallyUserAction {
        private readonly ModuleScreenModel screenModel;

        /// <summary>
        /// Finds the arm model whose arm is the screen's machine object.
        /// </summary>
        private bool TryGetRobotArmModel(out IRobotArmModel robotArmModel) {
            var objectId = this.screenModel.MachineObject.ObjectId;
            robotArmModel = this.screenModel.Controller.RobotArmModels.FirstOrDefault(
                arm => arm.GetRobotArm() != null && arm.GetRobotArm().ObjectId == objectId);
            return robotArmModel != null;
        }
    }
}
