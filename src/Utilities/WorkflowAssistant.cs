using System;
using System.Collections.Generic;
using System.Linq;
using Telbezo.Palplus.Base;
using Telbezo.Palplus.Base.Units;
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

        /// <summary>
        /// Moves the needle over the rack's penetration vial.
        /// </summary>
        public Task<IActivityResultData> CreateCheckPenetrationPositionTask(MachineObjectReference rack)
        {
            return Create(Activity.CheckPenetrationPosition, rack);
        }

        /// <summary>
        /// Moves the SPME fibre into vial <paramref name="index"/> of the rack, <paramref name="depth"/> deep.
        /// </summary>
        public Task<IActivityResultData> CreateSpmeCheckFiberExposureTask(MachineObjectReference rack, int index, Quantity depth)
        {
            return Create(Activity.SpmeCheckFiberExposure, rack, index, depth);
        }

        public Task<IActivityResultData> CreateSpmeLeaveObjectTask()
        {
            return Create(Activity.SpmeLeaveObject);
        }

        public Task<IActivityResultData> CreateLeaveTeachPositionTask(MachineObjectReference teachObject, bool retract, bool moveUp)
        {
            return Create(Activity.LeaveTeachPosition, teachObject, retract, moveUp);
        }

        /// <summary>
        /// Puts the mounted tool back to the park station and takes <paramref name="tool"/> onto the arm.
        /// </summary>
        public Task<IActivityResultData> CreateChangeToolTask(MachineObjectReference tool)
        {
            return Create(Activity.ChangeTool, robotArm.GetRobotArm().GetReference(), tool);
        }

        /// <summary>
        /// Moves the mounted tool to the reference point, shifted by the tool's compensation.
        /// </summary>
        public Task<IActivityResultData> CreateCheckReferencePositionTask(MachineObjectReference referencePoint)
        {
            return Create(Activity.CheckReferencePosition, referencePoint);
        }

        /// <summary>
        /// Calibrates and homes the given drives, one after the other.
        /// </summary>
        public Task<IActivityResultData> CreateCalibrateDrivesTask(IEnumerable<MachineObjectReference> drives)
        {
            return ActivityTaskScheduler.CreateActivityTask(drives.Select(drive => new Activity(Activity.CalibrateDrive, drive)).ToList());
        }

        public Task<IActivityResultData> CreateMoveToTeachPointTask(MachineObjectReference teachObject)
        {
            return Create(Activity.MoveToTeachPoint, teachObject);
        }

        private static Task<IActivityResultData> Create(string name, params object[] arguments)
        {
            return ActivityTaskScheduler.CreateActivityTask(new IActivityData[] { new Activity(name, arguments) });
        }
    }
}
