using System;
using Telbezo.Palplus.Base;
using Telbezo.Palplus.LocalTerminal.Application.Activities;
using Telbezo.Palplus.PalPlusApi;
using Telbezo.Palplus.PalPlusApi.Task;

namespace Telbezo.Palplus.LocalTerminal.Application.Utilities
{
    /// <summary>
    /// Builds the activity tasks that the workflows run on a robot arm.
    /// </summary>
    public class WorkflowAssistant
    {
        private readonly IMachineDataService dataService;
        private readonly IRobotArmModel robotArm;

        public WorkflowAssistant(IMachineDataService dataService, IRobotArmModel robotArm)
        {
            if (dataService == null)
            {
                throw new ArgumentNullException("dataService");
            }

            this.dataService = dataService;
            this.robotArm = robotArm;
        }

        public Task<IActivityResultData> CreateMoveToEjectPositionTask(MachineObjectReference robotArmReference)
        {
            return Create(Activity.MoveToEjectPosition, robotArmReference);
        }

        public Task<IActivityResultData> CreateMoveToHomeTask()
        {
            return Create(Activity.MoveToHome, robotArm.GetRobotArm().GetReference());
        }

        public Task<IActivityResultData> CreateHomeDriveUtilityTask(MachineObjectReference drive)
        {
            return Create(Activity.HomeDrive, drive);
        }

        private static Task<IActivityResultData> Create(string name, params object[] arguments)
        {
            return ActivityTaskScheduler.CreateActivityTask(new IActivityData[] { new Activity(name, arguments) });
        }
    }
}
