/*
 * Shared frame for the installation workflows: subclasses supply their pages and status text. The
 * base appends a finish page, numbers every page's title, and brackets the run with maintenance
 * mode, an arm lock and a LeftHeadActivities session. Starting enters maintenance mode, then locks
 * the arm, then opens the session; closing undoes these in reverse order. NavigateWithTool and
 * SaveTeachPoint serve subclasses whose pages need a particular tool mounted or store a teach
 * point.
 */
using System.Linq;
using Telbezo.Palplus.LocalTerminal.Application.Main;
using Telbezo.Palplus.LocalTerminal.Application.Screens;
using Telbezo.Palplus.LocalTerminal.Application.Utilities;
using Telbezo.Palplus.LocalTerminal.UIFramework;
using Telbezo.Palplus.PalPlusApi;
using Telbezo.Palplus.Resources;

namespace Telbezo.Palplus.LocalTerminal.Application.Workflows
{
    /// <summary>
    /// Base of the installation workflows: their pages numbered "Step i of n" and a last page whose OK
    /// closes the workflow as done; the machine is in maintenance mode and the arm locked while they run.
    /// </summary>
    public abstract class InstallationWorkflowBase : ApplicationWorkflowBase
    {
        protected InstallationWorkflowBase(TerminalController controller, IRobotArmModel robotArmModel)
            : base(controller)
        {
            RobotArmModel = robotArmModel;
        }

        protected IRobotArmModel RobotArmModel { get; private set; }

        public override string Name
        {
            get { return GetType().Name; }
        }

        protected abstract string StatusText { get; }

        protected abstract void AddPages();

        protected sealed override void UpdatePages()
        {
            // The finish page is added after the subclass pages, so it is always last and is
            // counted in PageCount.
            AddPages();
            AddPage(new InstructionScreenViewBase(), new InstructionScreenModelBase(this, TerminalResources.TitleDescription_WorkflowFinish, StatusText) { RobotArmModel = RobotArmModel });
            // Titles are set after all pages exist, so the total is known, and every page model
            // must derive from ScreenModelBase for the cast. Example: two subclass pages plus the
            // finish page give the format arguments 1, 3, then 2, 3, then 3, 3.
            for (var index = 0; index < PageCount; index++)
            {
                ((ScreenModelBase)GetPage(index)).Title = string.Format(TerminalResources.Title_WorkflowPage, index + 1, PageCount);
            }
        }

        protected override bool StartWorkflowInternal()
        {
            if (!Controller.StartMaintenanceMode())
            {
                ScreenHelper.ShowInfoDialog(Controller.TerminalShell, Controller.DefaultDialogTitle, ModelTranslations.FormatMessage(MessagesKeys.MessageRobotBusy));
                return false;
            }

            // With no arm model nothing is locked. If the lock fails, maintenance mode is ended
            // again, so a refused start does not stay in maintenance mode.
            if (RobotArmModel != null && !Controller.LockRoboterResources(new[] { RobotArmModel }))
            {
                Controller.EndMaintenanceMode();
                ScreenHelper.ShowInfoDialog(Controller.TerminalShell, Controller.DefaultDialogTitle, ModelTranslations.FormatMessage(MessagesKeys.MessageRobotBusy));
                return false;
            }

            // The session is named after the workflow's type name.
            LeftHeadActivities.StartSession(Name);
            return true;
        }

        protected override void CloseWorkflowInternal()
        {
            // Reverse of the start order: the session, then the arm lock, then maintenance mode.
            LeftHeadActivities.EndSession();
            Controller.UnlockRoboterResources();
            Controller.EndMaintenanceMode();
        }

        /// <summary>
        /// Before a page that needs <paramref name="tool"/> on the arm, the tool dialog takes it there first.
        /// </summary>
        protected NavigateAction NavigateWithTool(IMachineObjectData tool, ChangeToolScreenModel.WorkflowNavigation direction)
        {
            // The mounted tool is reloaded first so the comparison uses the arm's current state.
            RobotArmModel.ReloadTool();
            // Tools match by ObjectId, and a null tool means the target page needs none.
            if (tool == null || (RobotArmModel.CurrentMountedTool != null && RobotArmModel.CurrentMountedTool.ObjectId == tool.ObjectId))
            {
                return direction == ChangeToolScreenModel.WorkflowNavigation.Next ? base.NavigateNext() : base.NavigatePrevious();
            }

            // Otherwise the tool-change dialog is shown, carrying the direction and this workflow,
            // and NoAction leaves the current page unchanged for now.
            Controller.ActivateDialogScreen(new ChangeToolScreenView(), new ChangeToolScreenModel(StatusText)
            {
                Title = StatusText,
                TitleDescription = tool.Name,
                InstructionText = TerminalResources.InfoText_PickTool,
                Tool = tool,
                RobotArmModel = RobotArmModel,
                NextNavigation = direction,
                Workflow = this
            });
            return NavigateAction.NoAction;
        }

        /// <summary>
        /// Saves <paramref name="position"/> as the first teach point of the object.
        /// </summary>
        protected void SaveTeachPoint(IMachineObjectData teachObject, Base.Mathematics.Vector position)
        {
            // The object is read fresh from the data service, and its teach points are cleared so
            // the given position becomes the only one.
            var update = Controller.MachineServices.DataService.GetMachineObject(teachObject.GetReference()).CreateUpdateObject();
            update.TeachPoints.Clear();
            update.TeachPoints.Add(position);
            Controller.MachineServices.DataService.SaveMachineObject(update);
        }
    }
}
