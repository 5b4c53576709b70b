/*
 * Workflow page for teaching a position. On activation it sets the instruction and the Next action
 * and, when the object has teach points, first runs a move to its teach point. The knob jogs the
 * arm's head along X, Y or Z in fixed millimetre steps, and pressing it cycles the axis. Next
 * passes the current head position to the save callback before moving on. Position is read live
 * from the execution service, so every redraw reflects the arm.
 */
using System;
using Telbezo.Palplus.Base.Mathematics;
using Telbezo.Palplus.Base.Units;
using Telbezo.Palplus.LocalTerminal.Application.Main;
using Telbezo.Palplus.LocalTerminal.Application.Utilities;
using Telbezo.Palplus.LocalTerminal.UIFramework;
using Telbezo.Palplus.PalPlusApi;
using Telbezo.Palplus.Resources;

namespace Telbezo.Palplus.LocalTerminal.Application.Screens
{
    /// <summary>
    /// Teaches a position: moves to the object's teach point, the knob jogs the head along the chosen axis
    /// (pressing it chooses the next axis), Next saves the head position.
    /// </summary>
    public class TeachPositionScreenModel : WorkflowScreenModelBase
    {
        public const string PositionChanged = "Position";
        private static readonly RobotAxis[] Axes = { RobotAxis.X, RobotAxis.Y, RobotAxis.Z };
        /// <summary>
        /// Each knob step moves the head 0.1 mm, so 5 steps move it 0.5 mm.
        /// </summary>
        private const double JogStepMillimetres = 0.1;

        private readonly IMachineObjectData teachObject;
        private readonly Action<Vector> save;
        private readonly string statusText;
        private int axisIndex;

        public TeachPositionScreenModel(ApplicationWorkflowBase workflow, string statusText, IMachineObjectData teachObject, Action<Vector> save)
            : base(workflow)
        {
            this.statusText = statusText;
            this.teachObject = teachObject;
            this.save = save;
            TitleDescription = teachObject.Name;
        }

        public RobotAxis SelectedAxis
        {
            get { return Axes[axisIndex]; }
        }

        public Vector Position
        {
            get { return Controller.MachineServices.ExecutionService.GetHeadPosition(ArmReference); }
        }

        public override string StatusText
        {
            get { return statusText; }
        }

        private Telbezo.Palplus.Base.MachineObjectReference ArmReference
        {
            get { return RobotArmModel.GetRobotArm().GetReference(); }
        }

        public void SelectNextAxis()
        {
            // Cycles X, Y, Z and back to X.
            axisIndex = (axisIndex + 1) % Axes.Length;
            OnPropertyChanged(PositionChanged);
        }

        public void Jog(int steps)
        {
            var execution = Controller.MachineServices.ExecutionService;
            // Reads the axis position in millimetres and adds the steps. At 120.0 mm, -3 steps
            // target 119.7 mm.
            var position = execution.GetPosition(ArmReference, SelectedAxis, RobotPart.Head).ConvertTo("mm").Value + steps * JogStepMillimetres;
            execution.MoveToPosition(ClientId, ArmReference, SelectedAxis, RobotPart.Head, new Quantity(position, "mm"), true);
            OnPropertyChanged(PositionChanged);
        }

        public override void ExecuteNextPage()
        {
            // The callback receives the live head position at the moment Next is pressed, before
            // the workflow advances.
            save(Position);
            base.ExecuteNextPage();
        }

        protected override void HandleScreenActivated(object sender, EventArgs e)
        {
            InfoText = TerminalResources.InfoText_TeachPosition;
            // Recreated on every activation. Its last predicate follows IsUtilityActivityRunning,
            // which ties Next to the move started below.
            DefaultUserAction = new GenericUserAction("Next", TerminalResources.MenuItem_NextStep, ExecuteNextPage, () => true, () => !IsUtilityActivityRunning);
            // Without teach points there is no point to move to, so the head stays where it is.
            if (teachObject.TeachPoints.Count == 0)
            {
                return;
            }

            var task = new WorkflowAssistant(Controller.MachineServices.DataService, RobotArmModel).CreateMoveToTeachPointTask(teachObject.GetReference());
            // The callback raises PositionChanged so the view shows the head's position after the
            // move.
            RunActivity(task, null, () => OnPropertyChanged(PositionChanged));
        }
    }
}
