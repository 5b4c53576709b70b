using System;
using System.Collections.Generic;
using System.Linq;
using Telbezo.Palplus.LocalTerminal.Application.Utilities;
using Telbezo.Palplus.LocalTerminal.Application.Workflows;
using Telbezo.Palplus.LocalTerminal.UIFramework;

namespace Telbezo.Palplus.LocalTerminal.Application.Screens
{
    /// <summary>
    /// Lets the operator choose the robot arm a workflow runs on, then starts the workflow on it.
    /// </summary>
    public class RobotResourcesSelectorViewModel : ApplicationScreenModelBase
    {
        public const string SelectionChanged = "Selection";

        private readonly IAssignRobotResource workflow;
        private IRobotArmModel[] selectorItems = new IRobotArmModel[0];

        public RobotResourcesSelectorViewModel(IAssignRobotResource workflow)
        {
            if (workflow == null)
            {
                throw new ArgumentNullException("workflow");
            }

            this.workflow = workflow;
            Title = ((IScreenWorkflow)workflow).Name;
        }

        public IEnumerable<IRobotArmModel> SelectorItems
        {
            get { return selectorItems; }
            set { selectorItems = value.Where(item => item != null).ToArray(); }
        }

        public int DefaultSelection
        {
            set { Selection = value; }
        }

        public int Selection { get; private set; }

        public void Select(int steps)
        {
            Selection = Math.Max(0, Math.Min(selectorItems.Length - 1, Selection + steps));
            OnPropertyChanged(SelectionChanged);
        }

        /// <summary>
        /// Assigns the selected arm to the workflow and starts it in place of this screen.
        /// </summary>
        public void StartWorkflow()
        {
            workflow.RobotArmModel = selectorItems[Selection];
            Controller.ActivatePreviousScreen();
            Controller.StartWorkflow((IScreenWorkflow)workflow);
        }
    }
}
