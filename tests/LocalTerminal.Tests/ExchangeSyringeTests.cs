/*
 * Exercises the manual syringe exchange offered in the menu of an arm's module screen. OpenModule
 * selects the arm from the module list by key presses. The menu entry then starts a two-step
 * workflow that first moves the arm to the eject position and then homes it, and it ends on the
 * tool-parameter page before returning to the module screen. The tests check the role gate, the
 * refusal when drives are not homed, and that the right arm's own module moves the right arm.
 */
using System.Linq;
using System.Windows.Forms;
using Telbezo.Palplus.Base;
using Telbezo.Palplus.Base.Mathematics;
using Telbezo.Palplus.Base.Units;
using Telbezo.Palplus.LocalTerminal.Application.Screens;
using Telbezo.Palplus.PalPlusApi;
using Xunit;

namespace LocalTerminal.Tests
{
    /// <summary>
    /// Exchange the syringe manually from the module screen of an LSI arm.
    /// </summary>
    public class ExchangeSyringeTests
    {
        [Fact]
        public void ExchangeMovesToEjectPositionHomesThePlungerAndEndsAfterTheToolParameters()
        {
            using (var terminal = new Terminal())
            {
                // Update returns the plunger drive's reference, used at the end to read its saved
                // IsHomed flag. Starting it unhomed shows that the exchange is what homes it.
                var plunger = terminal.Update("Plunger Drive", data => data.SetValue("IsHomed", false));
                OpenModule(terminal, "Left Arm");
                // F2 opens the menu, which lacks the exchange entry at the role the terminal
                // starts with. The second F2 closes it again before the role is raised.
                terminal.Press(Keys.F2);
                Assert.DoesNotContain("Exchange syringe", terminal.Shell.MenuItems);
                terminal.Press(Keys.F2);

                terminal.Controller.UserRole = AccessLevels.Service;
                terminal.Menu("Exchange syringe");
                Assert.IsType<ChangeToolManuallyScreenModel>(terminal.Controller.CurrentScreen);
                Assert.Equal("Move", terminal.Shell.LeftSoftKeyText);
                Assert.Equal("Step 1 of 2", terminal.Shell.TitleText);

                // F1 moves to the eject position, and the page offers Next only once the move is
                // done, so the head check waits for that.
                terminal.Press(Keys.F1);
                terminal.Pump(() => terminal.Shell.LeftSoftKeyText == "Next");
                Assert.Equal("Exchange the syringe now. Press Next when done.", terminal.Shell.InfoText);
                Assert.True(terminal.Head().EpsilonEquals(Terminal.Mm(420, 35, 80), 0.0001));

                // Next homes the arm. The head returns to the origin and the plunger reports homed
                // before the tool-parameter page appears.
                terminal.Press(Keys.F1);
                terminal.Pump(() => terminal.Controller.CurrentScreen is SetToolParameterScreenModel);
                Assert.True(terminal.Head().EpsilonEquals(new Vector(), 0.0001));
                Assert.Equal(true, Data(terminal).GetMachineObject(plunger).GetParameter("IsHomed").Value);
                Assert.Equal("Syringe 10uL", terminal.Shell.TitleDescriptionText);

                // Confirming the parameter page closes the workflow and returns to the same arm's
                // module screen. Maintenance mode can then be started, so the machine is not left
                // reserved.
                terminal.Press(Keys.F1);
                Assert.Null(terminal.Controller.ActiveWorkflow);
                Assert.Equal("Left Arm", terminal.Screen<ModuleScreenModel>().MachineObject.Name);
                Assert.True(terminal.Controller.StartMaintenanceMode());
            }
        }

        [Fact]
        public void ExchangeIsRefusedWhileTheDrivesAreNotHomed()
        {
            using (var terminal = new Terminal())
            {
                // One unhomed drive is enough for the refusal. No workflow starts and only a
                // message is shown.
                terminal.Update("Y Drive", data => data.SetValue("IsHomed", false));
                terminal.Controller.UserRole = AccessLevels.Service;
                OpenModule(terminal, "Left Arm");
                terminal.Menu("Exchange syringe");
                Assert.Contains("The drives are not homed.", terminal.Shell.MessageText);
                Assert.Null(terminal.Controller.ActiveWorkflow);
            }
        }

        [Fact]
        public void RightArmModuleExchangesTheRightArmsSyringe()
        {
            using (var terminal = new Terminal("two-arms.xml"))
            {
                terminal.Controller.UserRole = AccessLevels.SuperUser;
                OpenModule(terminal, "Right Arm");
                terminal.Menu("Exchange syringe");
                var rightArm = terminal.Controller.RobotResources.RightRobotArm;
                Assert.Same(rightArm, terminal.Screen<ChangeToolManuallyScreenModel>().RobotArmModel);
                Assert.EndsWith("(Right Arm)", terminal.Shell.TitleDescriptionText);

                terminal.Press(Keys.F1);
                terminal.Pump(() => terminal.Shell.LeftSoftKeyText == "Next");
                // The right arm reaches the eject position, read through the execution service by
                // its own reference. The head that Terminal.Head reads stays at the origin, so
                // only the chosen arm moved.
                var execution = terminal.Controller.MachineServices.ExecutionService;
                Assert.True(execution.GetHeadPosition(rightArm.GetRobotArm().GetReference()).EpsilonEquals(Terminal.Mm(420, 35, 80), 0.0001));
                Assert.True(terminal.Head().EpsilonEquals(new Vector(), 0.0001));
            }
        }

        private static IMachineDataService Data(Terminal terminal)
        {
            return terminal.Controller.MachineServices.DataService;
        }

        private static void OpenModule(Terminal terminal, string name)
        {
            // Counts Down presses from the first entry, so the selection must start at the top of
            // the list. A name not in the list gives an index of -1, and Enumerable.Repeat then
            // throws.
            var index = terminal.Screen<ModuleListScreenModel>().Items.Select(item => item.Name).ToList().IndexOf(name);
            terminal.Press(Enumerable.Repeat(Keys.Down, index).Concat(new[] { Keys.Enter }).ToArray());
        }
    }
}
