/*
 * These tests cover starting the terminal and browsing: the home module list, exit codes for bad
 * machine files, opening a module and going back, the tools menu, the natural-order comparer, and
 * the left arm model. Each test makes its own Terminal and disposes it with using, so no state is
 * carried from one test to the next.
 */
using System.IO;
using System.Linq;
using System.Windows.Forms;
using Telbezo.Palplus.Base;
using Telbezo.Palplus.LocalTerminal.Application.Main;
using Telbezo.Palplus.LocalTerminal.Application.Screens;
using Xunit;

namespace LocalTerminal.Tests
{
    /// <summary>
    /// Start on the home screen, browse the modules, the tool list.
    /// </summary>
    public class StartAndBrowseTests
    {
        [Fact]
        public void StartShowsTheMachinesModulesOnTheHomeScreen()
        {
            using (var terminal = new Terminal())
            {
                var home = terminal.Screen<ModuleListScreenModel>();
                Assert.Equal("Modules", terminal.Shell.TitleText);
                // At the default role, the home list shows these names in this order.
                Assert.Equal(new[] { "Left Arm", "Park Station", "Rack 1", "Rack Type VT54", "SPME Syringe Type", "Syringe Type 10uL", "Valve Drive 1", "Vial 2mL" }, home.Items.Select(item => item.Name));

                // The incubator is open to Service and above only.
                terminal.Controller.UserRole = AccessLevels.Service;
                // The home key rebuilds the same list model, so the same home object now starts
                // with the incubator.
                terminal.Press(Keys.Home);
                Assert.Equal("Incubator 1", home.Items.First().Name);
            }
        }

        [Fact]
        public void MissingOrMalformedMachineFileEndsWithExitCodeOne()
        {
            var malformed = Path.GetTempFileName();
            // The file holds XML that is cut off, so reading it fails.
            File.WriteAllText(malformed, "<Machine><Object");
            // Both a missing file and a malformed file make Main return 1.
            Assert.Equal(1, Program.Main(new[] { Terminal.MachinePath("missing.xml") }));
            Assert.Equal(1, Program.Main(new[] { malformed }));
        }

        [Fact]
        public void KnobOpensTheChosenModuleAndBackReturns()
        {
            using (var terminal = new Terminal())
            {
                // The knob opens the selected item, which is the first one, Left Arm.
                terminal.Press(Keys.Enter);
                var module = terminal.Screen<ModuleScreenModel>();
                Assert.Equal("Left Arm", terminal.Shell.TitleText);
                Assert.Equal(module.MachineObject.MachineObjectDescription.DisplayName, terminal.Shell.TitleDescriptionText);
                // The module's parameters are listed as formatted text, here with the value and
                // its unit.
                Assert.Contains("MinRetrHeight: 10 cm", module.Parameters);

                terminal.Press(Keys.Escape);
                // Escape goes back to the list, and the selection stays on the module that was
                // opened.
                Assert.Equal(0, terminal.Screen<ModuleListScreenModel>().SelectedIndex);
            }
        }

        [Fact]
        public void ToolsMenuListsTheToolsInNaturalOrder()
        {
            using (var terminal = new Terminal())
            {
                terminal.Menu("Tools");
                var tools = terminal.Screen<ModuleListScreenModel>();
                // Tool 2 comes before Tool 10 because the numbers are compared as numbers, not as
                // text.
                Assert.Equal(new[] { "SPME Fiber 1", "Syringe 10uL", "Tool 1", "Tool 2", "Tool 10" }, tools.Items.Select(item => item.Name));
                Assert.Equal("Tools", terminal.Shell.TitleText);
            }
        }

        [Fact]
        public void MixedComparerOrdersByLettersThenByNumber()
        {
            var comparer = new MixedComparer();
            Assert.True(comparer.Compare("Tool 2", "Tool 10") < 0);
            // The letters decide first, so Rack 10 sorts before Tool 2 whatever the numbers are.
            Assert.True(comparer.Compare("Rack 10", "Tool 2") < 0);
            // Case is ignored, so these compare equal.
            Assert.Equal(0, comparer.Compare("tool 2", "Tool 2"));
        }

        [Fact]
        public void ArmModelFindsTheLsiArmByItsBaseDescriptionAndReadsItsFlags()
        {
            using (var terminal = new Terminal())
            {
                var arm = terminal.Controller.RobotResources.LeftRobotArm;
                // The flags have to be fetched before the calibrated and homed properties are
                // read.
                arm.RetrieveCalibrationAndHomingFlags();
                Assert.True(arm.IsValid);
                Assert.Equal("Left Arm", arm.GetRobotArm().Name);
                Assert.Equal("Syringe 10uL", arm.CurrentMountedTool.Name);
                Assert.True(arm.IsRobotArmCalibrated && arm.IsRobotArmHomed);
                // This machine has only a left arm.
                Assert.False(terminal.Controller.RobotResources.HasRightRobotArm);
            }
        }
    }
}
