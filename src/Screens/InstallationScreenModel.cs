/*
 * Builds the installation task list, where each task either opens a settings screen or starts a
 * robot workflow, and keeps its prerequisites current. HandleScreenCreated takes the controller's
 * robot arm model, builds a park-station model and collects the incubator and valve-drive modules.
 * HandleScreenActivated reloads those models and refreshes the cached flags: park station present,
 * tool present, primary park station, calibrated, homed, and role above user. The task delegates
 * built by CreateTasks read those flags each time they are called, so their gates follow the
 * latest activation. SetNotExecutableInfo then attaches a message for the first unmet prerequisite
 * to blocked robot tasks, and FinishInstallation closes the screen.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Telbezo.Palplus.Base;
using Telbezo.Palplus.Base.Exceptions;
using Telbezo.Palplus.Base.ParameterFramework;
using Telbezo.Palplus.LocalTerminal.Application.Main;
using Telbezo.Palplus.LocalTerminal.Application.UserActions;
using Telbezo.Palplus.LocalTerminal.Application.Utilities;
using Telbezo.Palplus.LocalTerminal.Application.Workflows;
using Telbezo.Palplus.LocalTerminal.UIFramework;
using Telbezo.Palplus.PalPlusApi;
using Telbezo.Palplus.Resources;
using NLog;
using Vector = Telbezo.Palplus.Base.Mathematics.Vector;
using TerminalResources = Telbezo.Palplus.Resources.TerminalResources;

namespace Telbezo.Palplus.LocalTerminal.Application.Screens
{
   public class InstallationScreenModel : TaskListScreenModel
   {
      /// <summary>
      /// True when the current role has the Service or Admin bit set; every task's last predicate
      /// requires it, and it is recomputed on each activation.
      /// </summary>
      private bool isAccessLevelAboveUser;
      /// <summary>
      /// Filled in HandleScreenCreated and handed as this same list instance to
      /// SetupModulesWorkflow; its count decides the Setup Modules task's fifth delegate.
      /// </summary>
      private readonly List<IMachineObjectData> palModules = new List<IMachineObjectData>();
      private IRobotArmModel robotArmModel;
      private ParkStationModel parkStationModel;
      /// <summary>
      /// These prerequisite flags are cached by HandleScreenActivated and read by the task
      /// delegates and SetNotExecutableInfo, so they reflect the models only as of the last
      /// activation.
      /// </summary>
      private bool hasParkStation;
      private bool hasTool;
      private bool hasPrimaryParkstation;
      private bool isRobotArmCalibrated;
      private bool isRobotArmHomed;

      #region IScreenModel Members

      public override string StatusText
      {
         get { return TerminalResources.StatusText_InstallationTasks; }
      }

      public override IUserAction DefaultUserAction
      {
         // Returns a new action on each get, with an empty menu path; that action finishes the
         // installation once no open task remains.
         get { return new DeactivateInstallationScreenUserAction(this, new string[0]); }
      }

      public override string InstructionText
      {
         get { return TerminalResources.InfoText_InstallationTasks; }
      }

      #endregion

      #region implement ListScreenModel

      /// <summary>
      /// Builds thirteen tasks in a fixed order. SetNotExecutableInfo skips the first four
      /// positions (regional settings, date/time, machine name, network), so inserting or moving a
      /// task changes which items get the prerequisite message. Returns an empty list when no
      /// controller is attached.
      /// </summary>
      protected override IEnumerable<TaskItem> CreateTasks()
      {
         // The lambdas capture this local rather than the Controller property, so every task keeps
         // using the controller present when the list was built.
         TerminalController controllerCopy = Controller;

         if (controllerCopy == null)
         {
            return new List<TaskItem>();
         }

         // Each TaskItem receives an action and two predicate delegates; because they are
         // delegates, they read the fields when called, so flags refreshed on activation take
         // effect without rebuilding the list.
         var taskList = new List<TaskItem>();

         // #1 Set Regional Settings
         var taskRegionalSettings = new TaskItem(
            "Set Regional Settings",
            TerminalResources.Task_SetRegionalSettings,
            () => controllerCopy.ActivateNextScreen(new SetRegionalSettingsScreenView(), new SetRegionalSettingsScreenModel()),
            null,
            () => true,
            () => CanBeEdited && isAccessLevelAboveUser);

         taskList.Add(taskRegionalSettings);

         // #2 Set Date Time
         var taskDateTime = new TaskItem(
            "Set Date Time",
            TerminalResources.Task_SetDateTime,
            () => controllerCopy.ActivateNextScreen(new SetDateTimeScreenView(), new SetDateTimeScreenModel()),
            null,
            () => true,
            () => CanBeEdited && isAccessLevelAboveUser);

         taskList.Add(taskDateTime);

         // #3 set machine name
         var taskSetMachineName = new TaskItem(
            "Set Machine Name",
            TerminalResources.Task_SetMachineName,
            () => controllerCopy.ActivateNextScreen(new SetMachineNameScreenView(), new SetMachineNameScreenModel()),
            null,
            () => true,
            () => CanBeEdited && isAccessLevelAboveUser);

         taskList.Add(taskSetMachineName);

         // #4 setup network
         var taskSetupNetwork = new TaskItem(
            "Setup Network",
            TerminalResources.Task_SetupNetwork,
            () => controllerCopy.ActivateNextScreen(new SetupNetworkScreenView(), new SetupNetworkScreenModel()),
            null,
            () => true,
            () => CanBeEdited && AppEnvironment.IsWindowsCE && isAccessLevelAboveUser);

         // The network task also requires AppEnvironment.IsWindowsCE, so on any other platform its
         // last predicate is always false.
         taskList.Add(taskSetupNetwork);

         // #5 calibrate and home drives
         var taskCalibrateDrives = new TaskItem(
            "Calibrate Drives",
            TerminalResources.Task_CalibrateDrives,
            () =>
               {
                  // The workflows share this screen's arm and park-station models. Drive
                  // calibration is gated only on an arm, a park station, editability and role, not
                  // on prior calibration or homing.
                  var workflow = new CalibrateDrivesWorkflow(controllerCopy, robotArmModel, parkStationModel);
                  controllerCopy.StartWorkflow(workflow);
               },
            null,
            () => true,
            () =>
            CanBeEdited &&
            controllerCopy.RobotResources.HasLeftRobotArm &&
            hasParkStation &&
            isAccessLevelAboveUser
            );

         taskList.Add(taskCalibrateDrives);

         // #6 teach parkstation
         var taskTeachParkstation = new TaskItem(
            "Teach Parkstation",
            TerminalResources.Task_TeachParkstation,
            () =>
               {
                  var workflow = new TeachParkstationWorkflow(controllerCopy, robotArmModel, parkStationModel);
                  controllerCopy.StartWorkflow(workflow);
               },
            null,
            () => true,
            () =>
               CanBeEdited&&
               controllerCopy.RobotResources.HasLeftRobotArm &&
               hasParkStation &&
               isRobotArmCalibrated &&
               isRobotArmHomed &&
               isAccessLevelAboveUser
               );

         taskList.Add(taskTeachParkstation);

         // #7 start upwizard for SpmeToolUpWizard
         var taskConfigureSpmeTool = new TaskItem(
            "Configure Spme Tool",
            TerminalResources.Task_ConfigureSpmeTool,
            () =>
               {
                  // GetSpmeTools runs when the task starts, not when the list is built, so it
                  // reloads and filters the tools at that moment.
                  var workflow = new ConfigureSpmeWorkflow(controllerCopy, robotArmModel, parkStationModel, GetSpmeTools());
                  controllerCopy.StartWorkflow(workflow);

               },
            null,
            () => true,
            () =>
               CanBeEdited &&
               controllerCopy.RobotResources.HasLeftRobotArm &&
               hasParkStation  &&
               isRobotArmCalibrated && 
               isRobotArmHomed && 
               hasTool &&
               isAccessLevelAboveUser
               );

         taskList.Add(taskConfigureSpmeTool);

         // #8 Set Reference Position workflow
         var taskReferenceTool = new TaskItem(
            "Set Reference Position",
            TerminalResources.Task_ReferenceTool,
            () =>
               {
                  // FirstOrDefault picks the mounted tool when there is one, because GetTools adds
                  // it before the park-station tools; with no tools at all the workflow receives
                  // null.
                  var workflow = new ReferenceToolWorkflow(controllerCopy, robotArmModel, parkStationModel, GetTools().FirstOrDefault());
                  controllerCopy.StartWorkflow(workflow);
               },
            null,
            () => true,
            () =>
            CanBeEdited &&
            controllerCopy.RobotResources.HasLeftRobotArm &&
            hasParkStation && 
            isRobotArmCalibrated && 
            isRobotArmHomed && 
            hasTool &&
            isAccessLevelAboveUser
            );

         taskList.Add(taskReferenceTool);

         // #9 start upwizard for all tools
         var taskCalibrateTools = new TaskItem(
            "Calibrate Tools",
            TerminalResources.Task_CalibrateTools,
            () =>
               {
                  // Calibrate Tools is the only task also gated on hasPrimaryParkstation.
                  var workflow = new CalibrateToolsWorkflow(controllerCopy, robotArmModel, parkStationModel, GetTools());
                  controllerCopy.StartWorkflow(workflow);
               },
            null,
            () => true,
            () =>
            CanBeEdited &&
            controllerCopy.RobotResources.HasLeftRobotArm &&
            hasParkStation && 
            isRobotArmCalibrated && 
            isRobotArmHomed && 
            hasPrimaryParkstation &&
            hasTool &&
            isAccessLevelAboveUser
            );

         taskList.Add(taskCalibrateTools);

         // #10
         var taskSetupModules = new TaskItem(
            "Setup Modules",
            TerminalResources.Task_SetupModules,
            () =>
               {
                  // Setup Modules is the only task whose fifth delegate is not constant: it is
                  // false while no incubator or valve-drive module was found. It also does not
                  // require calibration, homing or a tool.
                  var workflow = new SetupModulesWorkflow(controllerCopy, palModules);
                  controllerCopy.StartWorkflow(workflow);
               },
            null,
            () => palModules.Count > 0,
            () =>
            CanBeEdited &&
            controllerCopy.RobotResources.HasLeftRobotArm &&
            hasParkStation &&
            isAccessLevelAboveUser
            );

         taskList.Add(taskSetupModules);

         // #11 - start UpWizard for all modules
         var taskTeachModules = new TaskItem(
            "Teach Modules",
            TerminalResources.Task_TeachModule,
            () =>
               {
                  // Teach Modules and Check Teaching both call GetTeachablePalModules at start, so
                  // the module set follows the user role at that moment.
                  var workflow = new TeachModulesWorkflow(controllerCopy, robotArmModel, parkStationModel, GetTeachablePalModules());
                  controllerCopy.StartWorkflow(workflow);
               },
            null,
            () => true,
            () =>
            CanBeEdited &&
            controllerCopy.RobotResources.HasLeftRobotArm &&
            hasParkStation &&
            isRobotArmCalibrated &&
            isRobotArmHomed &&
            hasTool &&
            isAccessLevelAboveUser
            );

         taskList.Add(taskTeachModules);

         // #12 - start upWizard for all modules
         var taskCheckTeachingModules = new TaskItem(
            "Check Teaching",
            TerminalResources.Task_CheckTeachingModules,
            () =>
            {
               var workflow = new CheckModulesWorkflow(controllerCopy, robotArmModel, parkStationModel, GetTeachablePalModules());
               controllerCopy.StartWorkflow(workflow);
            },
            null,
            () => true,
            () =>
            CanBeEdited &&
            controllerCopy.RobotResources.HasLeftRobotArm &&
            hasParkStation &&
            isRobotArmCalibrated &&
            isRobotArmHomed &&
            hasTool &&
            isAccessLevelAboveUser
            );

         taskList.Add(taskCheckTeachingModules);

         // #13
         var taskMakeBackup = new TaskItem(
            "Create Backup File",
            TerminalResources.Task_MakeBackup,
            () => controllerCopy.ActivateNextScreen(new MakeUserBackupScreenView(), new MakeUserBackupScreenModel(TerminalResources.MakeUserBackupCommentAfterInstallation)), 
            null,
            () => true, 
            () => CanBeEdited && isAccessLevelAboveUser);

         taskList.Add(taskMakeBackup);

         return taskList;
      }

      /// <summary>
      /// Runs before activation reads robotArmModel and parkStationModel, and this is where both
      /// are set; with no controller it returns without calling the base handler.
      /// </summary>
      protected override void HandleScreenCreated(object sender, EventArgs e)
      {
         TerminalController controllerCopy = Controller;

         if (controllerCopy == null)
         {
            return;
         }

         robotArmModel = controllerCopy.RobotArmModel;
         parkStationModel = new ParkStationModel(controllerCopy.MachineServices.DataService);

         GetIIncubatorAndIValveDriveModules();

         base.HandleScreenCreated(sender, e);
      }

      protected override void HandleScreenDeactivated(object sender, EventArgs e)
      {
         TerminalController controllerCopy = Controller;

         if (controllerCopy == null)
         {
            return;
         }

       
         controllerCopy.TerminalShell.Optimize();

      }

      /// <summary>
      /// Refreshes every cached flag on each activation and then recomputes the blocked-task
      /// messages before handing over to the base handler.
      /// </summary>
      protected override void HandleScreenActivated(object sender, EventArgs e)
      {
         TerminalController controllerCopy = Controller;

         if (controllerCopy == null)
         {
            return;
         }

         // The reload comes before the park stations and tools are queried, so the counts below
         // come from fresh data.
         parkStationModel.Reload();

         AccessLevels userRole = controllerCopy.UserRole;

         // ReloadTool precedes IsToolMounted for the same reason. hasTool is true if a tool is
         // mounted or the park station holds at least one tool.
         robotArmModel.ReloadTool();

         hasParkStation = parkStationModel.GetAllParkStations().Count() > 0;
         hasTool = robotArmModel.IsToolMounted || parkStationModel.GetTools().Count() > 0;
         hasPrimaryParkstation = parkStationModel.HasPrimaryParkstation;
        
         // The calibration and homing flags are fetched first and only then read into the fields.
         robotArmModel.RetrieveCalibrationAndHomingFlags();

         isRobotArmCalibrated = robotArmModel.IsRobotArmCalibrated;
         isRobotArmHomed = robotArmModel.IsRobotArmHomed;
         // Bit test: a role with the Service or Admin bit gives a nonzero AND and therefore true;
         // a role with neither bit gives 0 and therefore false.
         isAccessLevelAboveUser = (userRole & (AccessLevels.Service | AccessLevels.Admin)) > 0;

         // Runs after all flags are updated, so the messages match the new state.
         SetNotExecutableInfo();

         base.HandleScreenActivated(sender, e);
      }

      #endregion

      /// <summary>
      /// Called by DeactivateInstallationScreenUserAction. Closes the screen by returning to the
      /// previous one, and does nothing without a controller.
      /// </summary>
      public void FinishInstallation()
      {
         TerminalController controllerCopy = Controller;

         if (controllerCopy == null)
         {
            return;
         }
         // closing this screen
         controllerCopy.ActivatePreviousScreen();

      }

      /// <summary>
      /// Reloads both models, then lists the mounted tool first and the park-station tools after
      /// it. On PalException the error is logged and whatever was collected so far is returned; for
      /// example, a failure after the mounted tool was added yields a list holding just that tool.
      /// </summary>
      private IEnumerable<IMachineObjectData> GetTools()
      {
         var tools = new List<IMachineObjectData>();

         try
         {
            robotArmModel.ReloadTool();
            parkStationModel.Reload();

            if (robotArmModel.IsToolMounted)
            {
               tools.Add(robotArmModel.CurrentMountedTool);
            }

            if (parkStationModel.GetTools().FirstOrDefault() != null)
            {
               tools.AddRange(parkStationModel.GetTools());
            }
         }
         catch (PalException ex)
         {
            logger.ErrorException("unable to define tools to calibrate: ", ex);
         }
         return tools;
      }

      /// <summary>
      /// Walks every machine object tree and keeps teach targets that have exactly one teach point
      /// and whose description access level shares a bit with the user role. A target with two
      /// teach points, or with no access bit in common with the role, is left out. Returns an empty
      /// list without a controller; on PalException it returns the targets gathered so far.
      /// </summary>
      private IEnumerable<IMachineObjectData> GetTeachablePalModules()
      {
         var terminalController = Controller;

         if (terminalController == null)
         {
            return new List<IMachineObjectData>();
         }

         var palModulesToTeach = new List<IMachineObjectData>();

         try
         {
            var machineObjectTrees = terminalController.MachineServices.DataService.GetMachineObjectTrees();

            foreach (var tree in machineObjectTrees)
            {
               var teachTargets = FindITeachTargetCapability(tree);
               if (teachTargets.Count() > 0)
               {
                  foreach (var teachTarget in teachTargets)
                  {
                     var teachPointNumber = teachTarget.TeachPoints.Count();
                     var accessLevel = (teachTarget.MachineObjectDescription.AccessLevel & terminalController.UserRole);
                     
                     if (teachPointNumber == 1 && accessLevel > 0)
                     {
                        palModulesToTeach.Add(teachTarget);
                     }
                  }
               }
            }
         }
         catch (PalException ex)
         {
            logger.ErrorException("unable to define tachable PALmodules: ", ex);
         }

         return palModulesToTeach;
      }

      /// <summary>
      /// Like GetTools, but keeps only tools whose description has the IToolFiber capability. The
      /// mounted tool is checked only when the arm model is valid and a tool is present. ToArray
      /// takes a snapshot of the park-station tools before filtering.
      /// </summary>
      private IEnumerable<IMachineObjectData> GetSpmeTools()
      {
         var spmeTools = new List<IMachineObjectData>();

         try
         {
            robotArmModel.ReloadTool();
            parkStationModel.Reload();

            if (robotArmModel.IsValid && robotArmModel.CurrentMountedTool != null && robotArmModel.CurrentMountedTool.MachineObjectDescription.HasCapability("IToolFiber"))
            {
               spmeTools.Add(robotArmModel.CurrentMountedTool);
            }

            foreach (var tool in parkStationModel.GetTools().ToArray())
            {
               if (tool.MachineObjectDescription.HasCapability("IToolFiber"))
               {
                  spmeTools.Add(tool);
               }
            }
         }
         catch (PalException ex)
         {
            logger.ErrorException("unable to get SPME tool(s): ", ex);
         }

         return spmeTools;
      }

      /// <summary>
      /// Picks one message for the first unmet prerequisite, in the order arm, park station,
      /// calibration, homing, tool, primary park station. For example, an arm with no park station
      /// gives the park-station message even if the arm is also uncalibrated. If every prerequisite
      /// holds, the message stays empty.
      /// </summary>
      private void SetNotExecutableInfo()
      {
         TerminalController controllerCopy = Controller;

         if (controllerCopy == null)
         {
            return;
         }

         string notExecutableInfo = string.Empty;

         // set text for not executable items
         if (!controllerCopy.RobotResources.HasLeftRobotArm)
         {
            notExecutableInfo = ModelTranslations.FormatMessage(
               MessagesKeys.MessageNoRobotArmForInstallation);
         }
         else if (!hasParkStation)
         {
            notExecutableInfo = ModelTranslations.FormatMessage(
               MessagesKeys.MessageParkstationNeededForInstallation);
         }
         else if (!isRobotArmCalibrated)
         {
            notExecutableInfo = ModelTranslations.FormatMessage(
               MessagesKeys.MessageDrivesNotCalibrated);
         }
         else if (!isRobotArmHomed)
         {
            notExecutableInfo = ModelTranslations.FormatMessage(
               MessagesKeys.MessageDrivesNotHomed);
         }
         else if (!hasTool)
         {
            notExecutableInfo = ModelTranslations.FormatMessage(
               MessagesKeys.MessageNoToolForInstallation);
         }
         else if (!hasPrimaryParkstation)
         {
            notExecutableInfo = ModelTranslations.FormatMessage(
               MessagesKeys.MessageReferencePointNotDefined);
         }

         // The message is cleared only when editing is not allowed and the role flag is false at
         // the same time; either condition alone keeps it.
         if (!CanBeEdited && !isAccessLevelAboveUser)
         {
            notExecutableInfo = String.Empty;
         }
                  
         // Indexes 0 to 3 are the general settings tasks, whose info is never touched. From index
         // 4 on, a blocked task gets the message and an executable one has it cleared.
         int taskNumber = 0;

         foreach (TaskItem taskItem in TaskList)
         {
            if (taskNumber >= 4)
            {
               if (!taskItem.IsExecutable)
               {
                  taskItem.NotExecutableInfo = notExecutableInfo;
               }
               else
               {
                  taskItem.NotExecutableInfo = string.Empty;
               }
            }
            taskNumber++;
         }
      }

      /// <summary>
      /// Depth-first search. A node whose description has ITeachTarget is added and its children
      /// are not searched; otherwise each child subtree is searched recursively. Each call catches
      /// its own PalException, so a failing node loses only its own subtree while its siblings are
      /// still searched.
      /// </summary>
      private IEnumerable<IMachineObjectData> FindITeachTargetCapability(ITree<MachineObjectReference> moTree)
      {
         var terminalController = Controller;

         var moDataList = new List<IMachineObjectData>();

         if (terminalController == null)
         {
            return moDataList;
         }

         try
         {
            // get MachineObjectDescription
            var isTeachTarget = terminalController.MachineServices.DataService.GetMachineObjectDescription(moTree.Node.DescriptionName).HasCapability("ITeachTarget");

            if (isTeachTarget)
            {
               moDataList.Add(terminalController.MachineServices.DataService.GetMachineObject(moTree.Node));
            }
            else
            {
               foreach (ITree<MachineObjectReference> childTree in moTree.Children)
               {
                  moDataList.AddRange(FindITeachTargetCapability(childTree));
               }
            }
         }
         catch (PalException ex)
         {
            logger.ErrorException("could not get machine object", ex);
         }

         return moDataList;
      }

      /// <summary>
      /// fill palModules list with IIncubator and IValveDrive objects
      /// </summary>
      private void GetIIncubatorAndIValveDriveModules()
      {
         var terminalController = Controller;

         if (terminalController == null)
         {
            return;
         }

         // Cleared first so a repeated call does not duplicate entries. A module with both
         // capabilities is still added only once, because the test is an OR.
         palModules.Clear();

         var moList = terminalController.MachineServices.DataService.GetMachineObjects(ParameterFragment.Empty);

         foreach (var machineObject in moList)
         {
            if (machineObject.MachineObjectDescription.HasCapability("IIncubator") || machineObject.MachineObjectDescription.HasCapability("IValveDrive"))
            {
               palModules.Add(machineObject);
            }
         }
      }

      private static readonly Logger logger = LogManager.GetLogger("Telbezo.Palplus.LocalTerminal.Application.Screens.InstallationTasksScreenModel");
   }
}
