using System;
using System.Collections.Generic;
using System.Linq;
using Telbezo.Palplus.Base;
using Telbezo.Palplus.LocalTerminal.Application.Screens;
using Telbezo.Palplus.LocalTerminal.Application.Utilities;
using Telbezo.Palplus.LocalTerminal.UIFramework;
using Telbezo.Palplus.PalPlusApi;
using Telbezo.Palplus.PalPlusApi.Task;
using Telbezo.Palplus.Resources;

namespace Telbezo.Palplus.LocalTerminal.Application.Main
{
    /// <summary>
    /// The terminal's controller: the screens and workflows, the machine's services, the robot arms
    /// with their activity executors, the user role and maintenance mode.
    /// </summary>
    public class TerminalController : ControllerBase
    {
        private readonly Dictionary<RobotResources, IRobotArmModel> robotArms;
        private readonly Dictionary<RobotResources, ActivityTaskScheduler> executors = new Dictionary<RobotResources, ActivityTaskScheduler>();
        private readonly CancellationTokenSource cancellationTokenSource = new CancellationTokenSource();

        public TerminalController(PalMachineServices machineServices, TerminalShell shell, IDictionary<RobotResources, IRobotArmModel> robotArms)
            : base(shell)
        {
            MachineServices = machineServices;
            this.robotArms = new Dictionary<RobotResources, IRobotArmModel>(robotArms);
            foreach (var resource in new[] { Base.RobotResources.LeftHead, Base.RobotResources.RightHead })
            {
                executors[resource] = new ActivityTaskScheduler(machineServices, resource);
            }

            RobotResources = new RobotArmResources(this.robotArms);
            RobotArmModel = RobotResources.LeftRobotArm ?? new RobotArmBasicModel(machineServices.DataService, Base.RobotResources.LeftHead);
            ParkStationModel = new ParkStationModel(machineServices.DataService);
            ImageLocator = new ImageLocator();
            UserRole = AccessLevels.User;
            ClientId = Guid.NewGuid();
        }

        public PalMachineServices MachineServices { get; private set; }

        /// <summary>
        /// The terminal's identity towards the machine (teaching mode, direct moves).
        /// </summary>
        public Guid ClientId { get; private set; }

        /// <summary>
        /// The status the last closed task screen or workflow reported.
        /// </summary>
        public TaskListScreenModel.TaskStatus LastTaskStatus { get; private set; }

        public RobotArmResources RobotResources { get; private set; }

        /// <summary>
        /// The left arm's model; on a machine without a left arm, a model that is not valid.
        /// </summary>
        public IRobotArmModel RobotArmModel { get; private set; }

        public IEnumerable<IRobotArmModel> RobotArmModels
        {
            get { return robotArms.Values; }
        }

        public ParkStationModel ParkStationModel { get; private set; }

        public ImageLocator ImageLocator { get; private set; }

        public AccessLevels UserRole { get; set; }

        public string DefaultDialogTitle
        {
            get { return TerminalResources.DefaultDialogTitle; }
        }

        public CancellationToken CancellationToken
        {
            get { return cancellationTokenSource.Token; }
        }

        /// <summary>
        /// Locks the robot resources of the machine for the terminal.
        /// </summary>
        public IMachineExecutionService Locking
        {
            get { return MachineServices.ExecutionService; }
        }

        /// <summary>
        /// Closes the running workflow with the status it reports, then shows the home screen when asked.
        /// </summary>
        public void CloseWorkflow(TaskListScreenModel.TaskStatus status, bool showHomeScreen)
        {
            LastTaskStatus = status ?? LastTaskStatus;
            CloseWorkflow();
            if (showHomeScreen)
            {
                ActivateHomeScreen();
            }
        }

        /// <summary>
        /// A task screen reports it is done and returns to the screen that started it.
        /// </summary>
        public void CloseTaskScreen()
        {
            LastTaskStatus = new TaskListScreenModel.TaskStatus { IsClosed = true };
            ActivatePreviousScreen();
        }

        public bool StartMaintenanceMode()
        {
            return MachineServices.ExecutionService.EnterMaintenanceMode();
        }

        public void EndMaintenanceMode()
        {
            MachineServices.ExecutionService.LeaveMaintenanceMode();
        }

        /// <summary>
        /// The activity executor of the head that carries the given arm.
        /// </summary>
        public ActivityTaskScheduler GetAppropriateExecutor(IRobotArmModel robotArmModel)
        {
            return executors[GetResource(robotArmModel)];
        }

        public ActivityTaskScheduler GetExecutor(RobotResources resource)
        {
            return executors[resource];
        }

        public bool LockRoboterResources(IEnumerable<IRobotArmModel> robotArmModels)
        {
            foreach (var resource in robotArmModels.Select(GetResource))
            {
                if (!Locking.LockRoboterResource(resource))
                {
                    UnlockRoboterResources();
                    return false;
                }
            }

            return true;
        }

        /// <summary>
        /// Releases the robot resources the terminal locked.
        /// </summary>
        public void UnlockRoboterResources()
        {
            foreach (var resource in executors.Keys)
            {
                Locking.UnlockRoboterResource(resource);
            }
        }

        private RobotResources GetResource(IRobotArmModel robotArmModel)
        {
            return robotArms.First(pair => pair.Value == robotArmModel).Key;
        }
    }

    /// <summary>
    /// The robot arms of the machine by head.
    /// </summary>
    public class RobotArmResources
    {
        private readonly IDictionary<RobotResources, IRobotArmModel> robotArms;

        public RobotArmResources(IDictionary<RobotResources, IRobotArmModel> robotArms)
        {
            this.robotArms = robotArms;
        }

        public bool HasLeftRobotArm
        {
            get { return LeftRobotArm != null; }
        }

        public bool HasRightRobotArm
        {
            get { return RightRobotArm != null; }
        }

        public IRobotArmModel LeftRobotArm
        {
            get { return Get(RobotResources.LeftHead); }
        }

        public IRobotArmModel RightRobotArm
        {
            get { return Get(RobotResources.RightHead); }
        }

        private IRobotArmModel Get(RobotResources resource)
        {
            IRobotArmModel robotArm;
            return robotArms.TryGetValue(resource, out robotArm) ? robotArm : null;
        }
    }
}
