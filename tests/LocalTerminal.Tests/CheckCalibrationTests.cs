/*
 * Drives the tool-calibration check on the bench machine by simulated key presses. Start launches
 * the check workflow for the left arm with every tool of the park station. Each test then walks
 * its screens and checks where the head ends up or which message appears. Pump is called before
 * every assertion that needs a move to have finished.
 */
using System.Linq;
using System.Windows.Forms;
using Telbezo.Palplus.Base.Mathematics;
using Telbezo.Palplus.Base.Units;
using Telbezo.Palplus.LocalTerminal.Application.Screens;
using Telbezo.Palplus.LocalTerminal.Application.Workflows;
using Xunit;

namespace LocalTerminal.Tests
{
    /// <summary>
    /// Check the tool calibration, started by code.
    /// </summary>
    public class CheckCalibrationTests
    {
        [Fact]
        public void EachToolIsChangedAndCheckedAtTheReferencePointLessItsCompensation()
        {
            using (var terminal = new Terminal("bench.xml"))
            {
                Start(terminal);
                // One turn per tool, in the order GetTools returns them. The change-tool page
                // comes first, F1 opens the check page that shows the teach point, F1 moves there,
                // and F1 on Next goes on to the next tool.
                foreach (var expected in new[] { Terminal.Mm(199, 98, 47), Terminal.Mm(202, 100, 49) })
                {
                    Assert.IsType<ChangeToolScreenModel>(terminal.Controller.CurrentScreen);
                    terminal.Press(Keys.F1);
                    terminal.Pump(() => terminal.Controller.CurrentScreen is CheckCalibrationScreenModel);
                    // Compared as strings, so the shown point must match the expected one exactly
                    // as formatted, not within a tolerance.
                    Assert.Equal(expected.ToString(), terminal.Screen<CheckCalibrationScreenModel>().TeachPoint.ToString());

                    terminal.Press(Keys.F1);
                    terminal.Pump(() => terminal.Shell.LeftSoftKeyText == "Next");
                    // The head must reach the point the page showed, within 0.0001.
                    Assert.True(terminal.Head().EpsilonEquals(expected, 0.0001));
                    terminal.Press(Keys.F1);
                }

                Assert.Equal("Tool calibration checked", terminal.Shell.TitleDescriptionText);
                terminal.Press(Keys.F1);
                Assert.Null(terminal.Controller.ActiveWorkflow);
                // Both must succeed once the workflow has ended, which shows it no longer holds
                // the machine or the left head.
                Assert.True(terminal.Controller.StartMaintenanceMode());
                Assert.True(terminal.Controller.Locking.LockRoboterResource(Telbezo.Palplus.Base.RobotResources.LeftHead));
            }
        }

        [Fact]
        public void FailedCheckShowsTheReason()
        {
            using (var terminal = new Terminal("bench.xml"))
            {
                Start(terminal);
                terminal.Press(Keys.F1);
                terminal.Pump(() => terminal.Controller.CurrentScreen is CheckCalibrationScreenModel);
                // Clearing IsHomed on the Y drive after the check page is open makes the move
                // fail. In the simulator an arm counts as homed only when its X, Y and Z drives
                // all do.
                terminal.Update("Y", drive => drive.SetValue("IsHomed", false));

                terminal.Press(Keys.F1);
                // The failure arrives as a shell message, not as an exception in the test.
                terminal.Pump(() => terminal.Shell.MessageText != null);
                Assert.Contains("not homed", terminal.Shell.MessageText);
            }
        }

        private static void Start(Terminal terminal)
        {
            var controller = terminal.Controller;
            var tools = controller.ParkStationModel.GetTools().ToList();
            // Fails the test at once if the controller does not accept the workflow.
            Assert.True(controller.StartWorkflow(new CheckCalibrationsWorkflow(controller, controller.RobotResources.LeftRobotArm, controller.ParkStationModel, tools)));
        }
    }
}
