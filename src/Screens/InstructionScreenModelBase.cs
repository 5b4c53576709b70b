/*
 * Base for workflow pages that show a fixed title and status text. Their default OK action closes
 * the workflow as closed, and it is blocked while a utility activity runs.
 */
using Telbezo.Palplus.LocalTerminal.Application.Main;
using Telbezo.Palplus.LocalTerminal.Application.Utilities;
using Telbezo.Palplus.LocalTerminal.UIFramework;
using Telbezo.Palplus.Resources;

namespace Telbezo.Palplus.LocalTerminal.Application.Screens
{
    /// <summary>
    /// A workflow page with an instruction; its OK action (<see cref="ExitWorkflowUserAction"/>) ends the workflow.
    /// </summary>
    public class InstructionScreenModelBase : WorkflowScreenModelBase
    {
        private readonly string titleDescription;
        private readonly string statusText;

        public InstructionScreenModelBase(ApplicationWorkflowBase workflow, string titleDescription, string statusText)
            : base(workflow)
        {
            this.titleDescription = titleDescription;
            this.statusText = statusText;
            ExitWorkflowUserAction = new GenericUserAction(
                "Exit",
                TerminalResources.MenuItem_Ok,
                () => Controller.CloseWorkflow(new TaskListScreenModel.TaskStatus { IsClosed = true }, false),
                () => true,
                () => !IsUtilityActivityRunning);
        }

        /// <summary>
        /// Subclasses may replace this action, and DefaultUserAction follows the replacement
        /// because it reads through this property.
        /// </summary>
        public IUserAction ExitWorkflowUserAction { get; protected set; }

        public override IUserAction DefaultUserAction
        {
            get { return ExitWorkflowUserAction; }
        }

        public override string TitleDescription
        {
            get { return titleDescription; }
        }

        public override string StatusText
        {
            get { return statusText; }
        }

        protected WorkflowAssistant WorkflowAssistant
        {
            // A new assistant is built on each read, bound to the current arm model.
            get { return new WorkflowAssistant(Controller.MachineServices.DataService, RobotArmModel); }
        }
    }
}
