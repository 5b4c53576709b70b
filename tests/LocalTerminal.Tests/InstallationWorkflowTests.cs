/*
 * Runs each installation workflow, started directly by code for the left arm, and checks what it
 * saves to the machine's data. Start requires the controller to accept the workflow. Keys then
 * move the arm, adjust a position or edit text. Finish waits for the plain closing page, confirms
 * it with F1, and requires the workflow to be gone and the last task to be marked closed. Saved
 * values are read back by object name with Terminal.Named, or by reference where the workflow
 * renames the object.
 */
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using Telbezo.Palplus.Base;
using Telbezo.Palplus.Base.Mathematics;
using Telbezo.Palplus.Base.ParameterFramework;
using Telbezo.Palplus.Base.Units;
using Telbezo.Palplus.LocalTerminal.Application.Screens;
using Telbezo.Palplus.LocalTerminal.Application.Workflows;
using Telbezo.Palplus.PalPlusApi;
using Xunit;

namespace LocalTerminal.Tests
{
    /// <summary>
    /// The installation workflows, started by code as the installation screen starts them.
    /// </summary>
    public class InstallationWorkflowTests
    {
        [Fact]
        public void TeachParkstationSavesTheAdjustedPosition()
        {
            using (var terminal = new Terminal())
            {
                var c = terminal.Controller;
                Start(terminal, new TeachParkstationWorkflow(c, c.RobotResources.LeftRobotArm, c.ParkStationModel));
                // The arm first moves to the park station's stored point, and the keys then adjust
                // it and confirm. The saved point is 0.3 mm further in X and 0.1 mm less in Y than
                // the start, as the assertion below gives.
                terminal.Pump(() => terminal.Head().EpsilonEquals(Terminal.Mm(50, 250, 20), 0.00001));
                terminal.Press(Keys.Down, Keys.Down, Keys.Down, Keys.Enter, Keys.Up, Keys.F1);
                Finish(terminal);
                Assert.True(terminal.Named("Park Station").TeachPoints.Single().EpsilonEquals(Terminal.Mm(50.3, 249.9, 20), 0.00001));
            }
        }

        [Fact]
        public void ConfigureSpmeSavesTheToolParameters()
        {
            using (var terminal = new Terminal())
            {
                var c = terminal.Controller;
                // Only tools with the IToolFiber capability are passed to the workflow.
                var spmeTools = c.ParkStationModel.GetTools().Where(tool => tool.MachineObjectDescription.HasCapability("IToolFiber")).ToList();
                Start(terminal, new ConfigureSpmeWorkflow(c, c.RobotResources.LeftRobotArm, c.ParkStationModel, spmeTools));
                terminal.Press(Keys.Enter, Keys.Down, Keys.Enter, Keys.F1);
                Finish(terminal);
                // Compared to nine decimal places, so rounding in the stored double does not fail
                // the test.
                Assert.Equal(0.011, (double)terminal.Named("SPME Fiber 1").GetParameter("NeedlePenetrationDepth").Value, 9);
            }
        }

        [Fact]
        public void ReferenceToolTeachesTheReferencePointAndDefinesThePrimaryParkStation()
        {
            using (var terminal = new Terminal())
            {
                var c = terminal.Controller;
                // No primary park station exists before the reference point is taught.
                Assert.False(c.ParkStationModel.HasPrimaryParkstation);
                Start(terminal, new ReferenceToolWorkflow(c, c.RobotResources.LeftRobotArm, c.ParkStationModel, c.RobotResources.LeftRobotArm.CurrentMountedTool));
                terminal.Press(Keys.Down, Keys.Down, Keys.F1);
                Finish(terminal);
                // After the adjusting keys, the taught reference point lies 0.2 mm from the origin
                // in X.
                Assert.True(terminal.Named("Reference Point").TeachPoints.Single().EpsilonEquals(Terminal.Mm(0.2, 0, 0), 0.00001));
                // The park station model is reloaded before the check, so it reflects what the
                // workflow saved.
                c.ParkStationModel.Reload();
                Assert.True(c.ParkStationModel.HasPrimaryParkstation);
            }
        }

        [Fact]
        public void CalibrateToolsSavesEachToolsCompensationAgainstTheReference()
        {
            using (var terminal = new Terminal("bench.xml"))
            {
                var c = terminal.Controller;
                Start(terminal, new CalibrateToolsWorkflow(c, c.RobotResources.LeftRobotArm, c.ParkStationModel, c.ParkStationModel.GetTools().ToList()));
                // One entry per tool in GetTools order. Tool A gets two Down presses and tool B
                // none before F1 saves.
                foreach (var turns in new[] { 2, 0 })
                {
                    terminal.Press(Keys.F1);
                    // Each tool's page must be open with the head at the reference point Mm(200,
                    // 100, 50) before any adjustment.
                    terminal.Pump(() => terminal.Controller.CurrentScreen is TeachPositionScreenModel && terminal.Head().EpsilonEquals(Terminal.Mm(200, 100, 50), 0.00001));
                    terminal.Press(Enumerable.Repeat(Keys.Down, turns).Concat(new[] { Keys.F1 }).ToArray());
                }

                Finish(terminal);
                // Two presses give tool A a compensation of -0.2 mm in X, and no press leaves tool
                // B at zero.
                Assert.True(((Vector)terminal.Named("Tool A").GetParameter("CalibrationLeftHead").Value).EpsilonEquals(Terminal.Mm(-0.2, 0, 0), 0.00001));
                Assert.True(((Vector)terminal.Named("Tool B").GetParameter("CalibrationLeftHead").Value).EpsilonEquals(new Vector(), 0.00001));
            }
        }

        [Fact]
        public void SetupModulesSavesTheModuleNames()
        {
            using (var terminal = new Terminal())
            {
                // The data objects are taken before the changes, and their references still find
                // the objects after the rename.
                var modules = new List<IMachineObjectData> { terminal.Named("Incubator 1"), terminal.Named("Valve Drive 1") };
                // A single known teach point lets the test show that editing the name leaves it
                // untouched.
                terminal.Update("Incubator 1", data => { data.TeachPoints.Clear(); data.TeachPoints.Add(Terminal.Mm(1, 2, 3)); });
                Start(terminal, new SetupModulesWorkflow(terminal.Controller, modules));
                terminal.Press(Keys.F2);
                Assert.Equal(new[] { "Insert space", "Delete character", "Clear text", "Insert underscore" }, terminal.Shell.MenuItems);
                // Down three times and Enter pick the fourth menu entry, Insert underscore, which
                // turns the first name into "Incubator 1_". The two F1 presses pass both modules.
                terminal.Press(Keys.Down, Keys.Down, Keys.Down, Keys.Enter, Keys.F1, Keys.F1);
                Finish(terminal);
                // Read by reference, since the object no longer has the name Terminal.Named would
                // look for.
                Assert.Equal("Incubator 1_", Object(terminal, modules[0].GetReference()).Name);
                Assert.True(Object(terminal, modules[0].GetReference()).TeachPoints.Single().EpsilonEquals(Terminal.Mm(1, 2, 3), 0.00001));
            }
        }

        [Fact]
        public void TeachModulesSavesEachModulesTeachPoint()
        {
            using (var terminal = new Terminal())
            {
                var c = terminal.Controller;
                Start(terminal, new TeachModulesWorkflow(c, c.RobotResources.LeftRobotArm, c.ParkStationModel, new[] { terminal.Named("Incubator 1") }));
                // Waits until the arm stands at the module's stored teach point. The keys then
                // shift it by 0.1 mm in Y, which is what gets saved.
                terminal.Pump(() => terminal.Head().EpsilonEquals(Terminal.Mm(600, 120, 40), 0.00001));
                terminal.Press(Keys.Enter, Keys.Down, Keys.F1);
                Finish(terminal);
                Assert.True(terminal.Named("Incubator 1").TeachPoints.Single().EpsilonEquals(Terminal.Mm(600, 120.1, 40), 0.00001));
            }
        }

        [Fact]
        public void BackIsIgnoredWhileThePageMovesAndStopClosesTheWorkflowAndReleasesTheMachine()
        {
            using (var terminal = new Terminal())
            {
                var c = terminal.Controller;
                Start(terminal, new TeachModulesWorkflow(c, c.RobotResources.LeftRobotArm, c.ParkStationModel, new[] { terminal.Named("Incubator 1") }));
                // Escape is pressed while the arm is still on its way, and it must leave the teach
                // page open.
                terminal.Press(Keys.Escape);
                Assert.IsType<TeachPositionScreenModel>(c.CurrentScreen);
                terminal.Pump(() => terminal.Head().EpsilonEquals(Terminal.Mm(600, 120, 40), 0.00001));
                // After an adjustment, Pause stops the workflow. It ends, the head is back at the
                // origin, and the teach point keeps its old value because nothing was saved.
                terminal.Press(Keys.Enter, Keys.Down, Keys.Pause);
                terminal.Pump(() => c.ActiveWorkflow == null);
                Assert.Null(c.ActiveWorkflow);
                Assert.True(terminal.Head().EpsilonEquals(new Vector(), 0.00001));
                Assert.True(terminal.Named("Incubator 1").TeachPoints.Single().EpsilonEquals(Terminal.Mm(600, 120, 40), 0.00001));
                // Maintenance mode and locks on all arms must then be obtainable, which shows the
                // stopped workflow let the machine go.
                Assert.True(c.StartMaintenanceMode() && c.LockRoboterResources(c.RobotArmModels));
            }
        }

        [Fact]
        public void CheckModulesMovesToEachModulesTeachPoint()
        {
            using (var terminal = new Terminal())
            {
                var c = terminal.Controller;
                Start(terminal, new CheckModulesWorkflow(c, c.RobotResources.LeftRobotArm, c.ParkStationModel, new[] { terminal.Named("Incubator 1") }));
                // F1 moves to the module's teach point, and the page offers Next once the arm is
                // there.
                terminal.Press(Keys.F1);
                terminal.Pump(() => terminal.Shell.LeftSoftKeyText == "Next");
                Assert.True(terminal.Head().EpsilonEquals(Terminal.Mm(600, 120, 40), 0.00001));
                terminal.Press(Keys.F1);
                Finish(terminal);
            }
        }

        private static void Start(Terminal terminal, InstallationWorkflowBase workflow)
        {
            Assert.True(terminal.Controller.StartWorkflow(workflow));
        }

        /// <summary>
        /// The last page's OK closes the workflow as done.
        /// </summary>
        private static void Finish(Terminal terminal)
        {
            // Exact type, so only the plain closing instruction page matches and not a page
            // derived from it.
            terminal.Pump(() => terminal.Controller.CurrentScreen.GetType() == typeof(InstructionScreenModelBase));
            terminal.Press(Keys.F1);
            Assert.Null(terminal.Controller.ActiveWorkflow);
            // The workflow must leave its task recorded as closed.
            Assert.True(terminal.Controller.LastTaskStatus.IsClosed);
        }

        private static IMachineObjectData Object(Terminal terminal, MachineObjectReference reference)
        {
            // Reads the current data from the data service, not a copy taken earlier.
            return terminal.Controller.MachineServices.DataService.GetMachineObject(reference);
        }
    }
}
