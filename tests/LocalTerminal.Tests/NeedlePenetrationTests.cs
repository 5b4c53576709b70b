/*
 * Each test drives the needle penetration adjustment through a Terminal by pressing keys and then
 * checks the current screen model, the log, or the needle height. Start finds the machine's single
 * Rack object, wraps it in an AdjustNeedlePenetrationWorkflow on the left arm, and returns whether
 * the controller accepted it. NeedleZ reads the arm's Z position at the needle tip in millimetres,
 * so the tests can check that the needle follows the edited depth. The tests follow a fixed key
 * order: F1 confirms, Enter toggles editing, Down changes the value, and Pump is given the
 * condition that the next assertion depends on.
 */
using System.Linq;
using System.Windows.Forms;
using Telbezo.Palplus.Base;
using Telbezo.Palplus.Base.ParameterFramework;
using Telbezo.Palplus.Base.Units;
using Telbezo.Palplus.LocalTerminal.Application.Screens;
using Telbezo.Palplus.LocalTerminal.Application.Workflows;
using Telbezo.Palplus.PalPlusApi;
using Telbezo.Palplus.PalPlusObjects.MachineObjects;
using Xunit;

namespace LocalTerminal.Tests
{
    /// <summary>
    /// Adjust the needle penetration depth, started by code.
    /// </summary>
    public class NeedlePenetrationTests
    {
        [Fact]
        public void NeedleFollowsTheEditedDepthAndLeavesTheVialOnOk()
        {
            using (var terminal = new Terminal())
            {
                Assert.True(Start(terminal));
                var page = terminal.Screen<AdjustNeedlePenetrationScreenModel>();
                // The limit is compared as a double to six decimal places.
                Assert.Equal(0.030, (double)page.PenetrationDepthDescription.MaxValue, 6);

                terminal.Press(Keys.F1);
                terminal.Pump(() => terminal.Shell.LeftSoftKeyText == "Next");
                // Before any edit, the needle stands at 90 mm.
                Assert.Equal(90, NeedleZ(terminal), 6);

                // Enter starts editing and two Down presses change the depth; the needle is
                // expected to move 1 mm, to 91.
                terminal.Press(Keys.Enter, Keys.Down, Keys.Down);
                // The wait threshold is 90.9 rather than 91 so it doesn't hinge on exact float
                // equality; the next line checks 91 to six places.
                terminal.Pump(() => NeedleZ(terminal) > 90.9);
                Assert.Equal(91, NeedleZ(terminal), 6);
                // Enter ends editing, and F1 leaves the depth screen for the instruction screen.
                terminal.Press(Keys.Enter, Keys.F1);
                Assert.IsType<AdjustNeedlePenetrationInstructionScreenModel>(terminal.Controller.CurrentScreen);

                // F1 on the instruction screen ends the workflow, after which the needle is back
                // at 0 and the task is closed.
                terminal.Press(Keys.F1);
                terminal.Pump(() => terminal.Controller.ActiveWorkflow == null);
                Assert.Equal(0, NeedleZ(terminal), 6);
                Assert.True(terminal.Controller.LastTaskStatus.IsClosed);
            }
        }

        [Fact]
        public void ZDriveLosingItsHomeWhileTheNeedleFollowsIsLoggedForTheMoveAndTheZReading()
        {
            // The layout keeps only the message text, so the prefix check on the last line can
            // match from the start.
            var log = new NLog.Targets.MemoryTarget { Layout = "${message}" };
            // Only Error and higher messages reach the memory target.
            NLog.Config.SimpleConfigurator.ConfigureForTargetLogging(log, NLog.LogLevel.Error);
            using (var terminal = new Terminal())
            {
                Assert.True(Start(terminal));
                terminal.Press(Keys.F1);
                terminal.Pump(() => terminal.Shell.LeftSoftKeyText == "Next");

                terminal.Press(Keys.Enter, Keys.Down, Keys.Down);
                // The Z drive loses its homed flag while the needle is following the edit.
                terminal.Update("Z Drive", drive => drive.SetValue("IsHomed", false));
                // The wait gives the timer-driven follow time to run into the unhomed drive before
                // the queued work is pumped.
                System.Threading.Thread.Sleep(1500);
                terminal.Pump();
                // The homed flag is restored before the assertions; the needle has stayed at 90
                // and the depth screen is still shown.
                terminal.Update("Z Drive", drive => drive.SetValue("IsHomed", true));
                Assert.Equal(90, NeedleZ(terminal), 6);
                Assert.IsType<AdjustNeedlePenetrationScreenModel>(terminal.Controller.CurrentScreen);
            }

            // The memory target is detached from logging before the lines are counted.
            NLog.LogManager.Configuration = null;
            // Exactly two errors are expected, one for the move and one for the Z reading.
            Assert.Equal(2, log.Logs.Count(line => line.StartsWith("Retention-timer callback")));
        }

        [Fact]
        public void MissingVialTypeIsReportedAndTheMachineIsReleased()
        {
            using (var terminal = new Terminal("bench.xml"))
            {
                // This machine file has no rack or vial type set, so the workflow doesn't start
                // and the reason is shown.
                Assert.False(Start(terminal));
                Assert.Contains("The rack type or the vial type of the rack is not set.", terminal.Shell.MessageText);
                // Maintenance mode can start again, which shows the failed start released the
                // machine.
                Assert.True(terminal.Controller.StartMaintenanceMode());
            }
        }

        [Fact]
        public void ArmWithoutToolTakesTheFirstParkedToolInTheToolDialog()
        {
            using (var terminal = new Terminal("bench.xml"))
            {
                // Pointing the rack's item type at the syringe type makes the workflow open the
                // tool dialog first.
                terminal.Update("Rack", rack => rack.SetValue("RackItemType", terminal.Named("Syringe Type").GetReference()));

                Assert.True(Start(terminal));
                var dialog = terminal.Screen<ChangeToolScreenModel>();
                Assert.Equal("Tool A", dialog.Tool.Name);
                terminal.Press(Keys.F1);
                // F1 accepts the proposed tool, and the test waits until the depth screen follows.
                terminal.Pump(() => terminal.Controller.CurrentScreen is AdjustNeedlePenetrationScreenModel);
                Assert.Equal("Tool A", terminal.Controller.RobotResources.LeftRobotArm.CurrentMountedTool.Name);
            }
        }

        private static bool Start(Terminal terminal)
        {
            var controller = terminal.Controller;
            // Single throws unless the machine holds exactly one Rack object.
            var rack = controller.MachineServices.DataService
                .GetMachineObjects(MachineObjectReference.FromDescription(Rack.TypeName), ParameterFragment.All).Single().ToModelObject<Rack>();
            return controller.StartWorkflow(new AdjustNeedlePenetrationWorkflow(controller, rack) { RobotArmModel = controller.RobotResources.LeftRobotArm });
        }

        private static double NeedleZ(Terminal terminal)
        {
            var arm = terminal.Controller.RobotResources.LeftRobotArm.GetRobotArm().GetReference();
            // The needle-tip Z position is converted to millimetres before its number is taken.
            return terminal.Controller.MachineServices.ExecutionService.GetPosition(arm, RobotAxis.Z, RobotPart.NeedleTipout).ConvertTo("mm").Value;
        }
    }
}
