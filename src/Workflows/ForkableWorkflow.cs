using System.Collections.Generic;
using Telbezo.Palplus.PalPlusApi;
using Telbezo.Palplus.LocalTerminal.Application.Main;
using Telbezo.Palplus.LocalTerminal.UIFramework;



namespace Telbezo.Palplus.LocalTerminal.Application.Workflows
{
    /// <summary>
    /// ForkableWorkflow contains all function of the normal
    /// <see cref="ApplicationWorkflowBase"/> class
    /// plus the extra forking capability.
    /// </summary>
    public abstract class ForkableWorkflow : ApplicationWorkflowBase, IScreenWorkflow
    {
        /// <summary>
        /// Holds the index of the currently active workflow
        /// </summary>
        private int workFlowIdx;

        /// <summary>
        /// Container for the added sub-workflows
        /// </summary>
        protected List<ApplicationWorkflowBase> linearWorkflows =
            new List<ApplicationWorkflowBase>();
        /// <summary>
        /// Abstract forkable workflow class constructor. The forked
        /// workflow contains all the functions of the normal forkable one
        /// plus the forking capability.
        /// </summary>
        /// <param name="controller">
        /// The controller
        /// </param>
        protected ForkableWorkflow(ControllerBase controller)
            : base(controller)
        {
        }

        /// <summary>
        /// Gets a workflow.
        /// </summary>
        protected ApplicationWorkflowBase Workflow
        {
            // The index starts at 0, so linearWorkflows must hold at least one sub-workflow before
            // any member is used. Otherwise ArgumentOutOfRangeException is thrown.
            get { return this.linearWorkflows[this.workFlowIdx]; }
        }

        /// <summary>
        /// Navigates to the next page of the Workflow
        /// </summary>
        /// <returns>NavigateAction.ContinueWork and updates the Workflow to the next page of the Workflow</returns>
        public override NavigateAction NavigateNext()
        {
            // Navigation and all members below forward to the currently selected sub-workflow.
            // Changing workFlowIdx switches which sub-workflow they act on.
            return Workflow.NavigateNext();
        }

        /// <summary>
        /// Navigates to the previous page of the Workflow
        /// </summary>
        /// <returns>NavigateAction.ContinueWork and updates the Workflow to the previous page of the Workflow</returns>
        public override NavigateAction NavigatePrevious()
        {
            return Workflow.NavigatePrevious();
        }

        /// <summary>
        /// Starts only the current sub-workflow. The others are not started here.
        /// </summary>
        public bool StartWorkflow()
        {
            return Workflow.StartWorkflow();
        }

        /// <summary>
        /// Closes only the current sub-workflow. Call this before switching the index if the old
        /// one must be closed.
        /// </summary>
        public void CloseWorkflow()
        {
            Workflow.CloseWorkflow();
        }

        /// <summary>
        /// Gets the current active wizard page. That is the same <see cref="IScreenModel"/>
        /// as the last call to <see cref="UpdatePages"/>.
        /// </summary>
        public IScreenModel ActivePage
        {
            get
            {
                return Workflow.ActivePage;
            }
        }

        /// <summary>
        /// The last saved or checked <see cref="IMachineObjectData"/>
        /// </summary>
        public IMachineObjectData LastSavedOrCheckedMachineObject
        {
            get { return Workflow.LastSavedOrCheckedMachineObject; }
            set { Workflow.LastSavedOrCheckedMachineObject = value; }
        }

        public int LastSavedOrCheckedTeachPoint
        {
            get { return Workflow.LastSavedOrCheckedTeachPoint; }
            set { Workflow.LastSavedOrCheckedTeachPoint = value; }
        }

        public IMachineObjectData GetNextWorkflowMachineObject()
        {
            return Workflow.GetNextWorkflowMachineObject();
        }

        public IMachineObjectData GetPreviousWorkflowMachineObject()
        {
            return Workflow.GetPreviousWorkflowMachineObject();
        }
    }
}
