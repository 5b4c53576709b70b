using System;
using Telbezo.Palplus.LocalTerminal.Application.Main;
using Telbezo.Palplus.LocalTerminal.Application.Utilities;
using Telbezo.Palplus.LocalTerminal.UIFramework;
using Telbezo.Palplus.PalPlusApi;
using Telbezo.Palplus.PalPlusApi.Task;
using Telbezo.Palplus.Resources;

namespace Telbezo.Palplus.LocalTerminal.Application.Screens
{
    /// <summary>
    /// The tool dialog of a workflow: takes the named tool from the park station onto the arm, then
    /// continues the workflow in the direction it was going.
    /// </summary>
    public class ChangeToolScreenModel : ApplicationScreenModelBase
    {
        private readonly string statusText;

        public ChangeToolScreenModel(string statusText)
        {
            this.statusText = statusText;
            DefaultUserAction = new GenericUserAction("ChangeTool", TerminalResources.MenuItem_ChangeTool, ChangeToolAsync, () => true, () => Tool != null && !GetExecutor().IsBusy);
        }

        /// <summary>
        /// The direction the workflow goes once the tool is on the arm.
        /// </summary>
        public enum WorkflowNavigation
        {
            Next,
            Previous
        }

        public string InstructionText
        {
            get { return InfoText; }
            set { InfoText = value; }
        }

        public IMachineObjectData Tool { get; set; }

        public IRobotArmModel RobotArmModel { get; set; }

        public WorkflowNavigation NextNavigation { get; set; }

        public ApplicationWorkflowBase Workflow { get; set; }

        public override string StatusText
        {
            get { return statusText; }
        }

        /// <summary>
        /// Leaves the dialog (not while the tool is being changed); a workflow that has not shown a page yet ends.
        /// </summary>
        public override void HandleBackButtonPressed()
        {
            if (GetExecutor().IsBusy)
            {
                return;
            }

            Controller.ActivatePreviousScreen();
            if (Workflow.ActivePage == null)
            {
                Controller.AbortWorkflow();
            }
        }

        /// <summary>
        /// Like Back, Home and Stop are ignored while the tool is being changed; Stop otherwise ends the workflow.
        /// </summary>
        public override void HandleHomeButtonPressed()
        {
            if (!GetExecutor().IsBusy)
            {
                base.HandleHomeButtonPressed();
            }
        }

        public override void HandleCancelRequested()
        {
            if (!GetExecutor().IsBusy)
            {
                Controller.AbortWorkflow();
            }
        }

        private ActivityTaskScheduler GetExecutor()
        {
            return Controller.GetAppropriateExecutor(RobotArmModel);
        }

        private void ChangeToolAsync()
        {
            var task = new WorkflowAssistant(Controller.MachineServices.DataService, RobotArmModel).CreateChangeToolTask(Tool.GetReference());
            task.ContinueWith(new Continuation<IActivityResultData>
            {
                OnFail = ShowRuntimeError,
                OnSucceed = succeeded =>
                {
                    RobotArmModel.ReloadTool();
                    if (NextNavigation == WorkflowNavigation.Next)
                    {
                        // The next page takes the place of this dialog and the page beneath it.
                        Controller.ActivateNextScreen();
                    }
                    else
                    {
                        Controller.ActivatePreviousScreen();
                        Controller.ActivatePreviousScreen();
                    }
                },
                OnTerminate = terminated => OnActionsChanged(EventArgs.Empty)
            }, TaskScheduler.FromCurrentSynchronizationContext());
            task.Start(GetExecutor());
            OnActionsChanged(EventArgs.Empty);
        }
    }
}
