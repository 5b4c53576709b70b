using System;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using Telbezo.Palplus.Base;
using Telbezo.Palplus.Base.Mathematics;
using Telbezo.Palplus.Base.ParameterFramework;
using Telbezo.Palplus.Base.Units;
using Telbezo.Palplus.LocalTerminal.Application.Main;
using Telbezo.Palplus.LocalTerminal.Application.Screens;
using Telbezo.Palplus.LocalTerminal.UIFramework;
using Telbezo.Palplus.PalPlusApi;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace LocalTerminal.Tests
{
    /// <summary>
    /// The terminal started as Program starts it, on a machine file of the tests, driven by its keys.
    /// </summary>
    internal sealed class Terminal : IDisposable
    {
        public Terminal(string machineFile = "machine.xml")
        {
            Controller = Program.Start(MachinePath(machineFile));
        }

        public TerminalController Controller { get; private set; }

        public TerminalShell Shell
        {
            get { return Controller.TerminalShell; }
        }

        /// <summary>
        /// The simulated machine's object of that name.
        /// </summary>
        public IMachineObjectData Named(string name)
        {
            return Controller.MachineServices.DataService.GetMachineObjects(ParameterFragment.All).Single(o => o.Name == name);
        }

        /// <summary>
        /// Changes the named object on the simulated machine (test setup); returns its reference.
        /// </summary>
        public MachineObjectReference Update(string name, Action<IMachineObjectData> change)
        {
            var data = Named(name).CreateUpdateObject();
            change(data);
            Controller.MachineServices.DataService.SaveMachineObject(data);
            return data.GetReference();
        }

        /// <summary>
        /// The head position of the left arm on the simulated machine.
        /// </summary>
        public Vector Head()
        {
            return Controller.MachineServices.ExecutionService.GetHeadPosition(Controller.RobotResources.LeftRobotArm.GetRobotArm().GetReference());
        }

        public static Vector Mm(double x, double y, double z)
        {
            return new Vector(new Quantity(x, "mm"), new Quantity(y, "mm"), new Quantity(z, "mm"));
        }

        public static string MachinePath(string machineFile)
        {
            return Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Machines", machineFile);
        }

        public T Screen<T>() where T : class
        {
            return Controller.CurrentScreen as T;
        }

        /// <summary>
        /// Presses the keys one after the other, letting the terminal work in between.
        /// </summary>
        public void Press(params Keys[] keys)
        {
            foreach (var key in keys)
            {
                Shell.PressKey(key);
                Pump();
            }
        }

        /// <summary>
        /// Opens the options menu and runs the item whose text starts with <paramref name="text"/>.
        /// </summary>
        public void Menu(string text)
        {
            Press(Keys.F2);
            var items = Shell.MenuItems.ToList();
            var index = items.FindIndex(item => item.StartsWith(text, StringComparison.Ordinal));
            Assert.True(index >= 0, text + " is not in the menu: " + string.Join(", ", items));
            for (var i = 0; i < index; i++)
            {
                Press(Keys.Down);
            }

            Press(Keys.Enter);
        }

        /// <summary>
        /// Types a text on the current text screen with the knob, then confirms it with OK (F1).
        /// </summary>
        public void Type(string text)
        {
            foreach (var character in text)
            {
                Press(Keys.Enter);
                var current = Screen<EnterTextScreenModel>().Text.Last();
                var steps = EnterTextScreenModel.Characters.IndexOf(character) - EnterTextScreenModel.Characters.IndexOf(current);
                for (var i = 0; i < Math.Abs(steps); i++)
                {
                    Press(steps > 0 ? Keys.Down : Keys.Up);
                }

                Press(Keys.Enter);
            }

            Press(Keys.F1);
        }

        /// <summary>
        /// Runs the terminal's queue until <paramref name="condition"/> holds (activities run on their own threads).
        /// </summary>
        public void Pump(Func<bool> condition = null)
        {
            var end = DateTime.Now.AddSeconds(10);
            do
            {
                System.Windows.Forms.Application.DoEvents();
                System.Threading.Thread.Sleep(5);
            }
            while (condition != null && !condition() && DateTime.Now < end);
        }

        public void Dispose()
        {
            Shell.Close();
            Shell.Dispose();
        }
    }
}
