/*
 * Workflow page for a tool's parameters that edits the object returned by CreateUpdateObject
 * rather than the one passed in. Outside edit mode the knob moves a clamped selection over the
 * editable parameters; in edit mode it changes the selected value according to its type. The Next
 * action depends on edit mode and, when saveOnNext is set, saves the edited object before the
 * workflow moves on. Format renders each parameter for the view and resolves references to object
 * names.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Telbezo.Palplus.Base;
using Telbezo.Palplus.Base.ParameterFramework;
using Telbezo.Palplus.LocalTerminal.Application.Main;
using Telbezo.Palplus.LocalTerminal.UIFramework;
using Telbezo.Palplus.PalPlusApi;
using Telbezo.Palplus.Resources;

namespace Telbezo.Palplus.LocalTerminal.Application.Screens
{
    /// <summary>
    /// Shows a tool's parameters and lets the operator change them with the knob; Next saves them.
    /// </summary>
    public class SetToolParameterScreenModel : WorkflowScreenModelBase
    {
        public const string ParametersChanged = "Parameters";

        private readonly string statusText;
        /// <summary>
        /// When false, Next moves on without saving here.
        /// </summary>
        private readonly bool saveOnNext;
        private readonly IMachineObjectData tool;

        public SetToolParameterScreenModel(ApplicationWorkflowBase workflow, string statusText, IMachineObjectData tool, bool saveOnNext)
            : base(workflow)
        {
            if (tool == null)
            {
                throw new ArgumentNullException("tool");
            }

            this.statusText = statusText;
            this.saveOnNext = saveOnNext;
            // All edits and the save on Next go to this update object.
            this.tool = tool.CreateUpdateObject();
            CanBeEdited = true;
            DefaultUserAction = new GenericUserAction("Next", TerminalResources.MenuItem_NextStep, ExecuteNextPage, () => true, () => !IsInEditMode);
        }

        public IMachineObjectData Tool
        {
            get { return tool; }
        }

        public override string StatusText
        {
            get { return statusText; }
        }

        public override string TitleDescription
        {
            get { return tool.Name; }
        }

        /// <summary>
        /// The parameters the knob can change: numbers, flags and references.
        /// </summary>
        public IList<IParameter> Parameters
        {
            // Filtered again on each read. Indices into it, such as SelectedIndex, stay meaningful
            // only while the set of such parameters stays the same.
            get { return tool.Parameters.Where(parameter => parameter.Value is double || parameter.Value is int || parameter.Value is bool || parameter.Value is MachineObjectReference).ToList(); }
        }

        public int SelectedIndex { get; private set; }

        /// <summary>
        /// Outside edit mode the knob selects a parameter; in edit mode it changes the selected one.
        /// </summary>
        public void TurnKnob(int steps)
        {
            var parameters = Parameters;
            if (!IsInEditMode)
            {
                // Clamped to the list: with 4 parameters, index 2 and +5 steps gives 3. With no
                // parameters the upper bound is -1, and Max makes the index 0.
                SelectedIndex = Math.Max(0, Math.Min(parameters.Count - 1, SelectedIndex + steps));
            }
            else if (parameters.Count > 0)
            {
                // SelectedIndex was clamped while not editing, so it points at an existing
                // parameter here.
                var parameter = parameters[SelectedIndex];
                tool.SetValue(parameter.Name, Change(parameter, steps));
            }

            OnPropertyChanged(ParametersChanged);
        }

        public override void ExecuteNextPage()
        {
            if (saveOnNext)
            {
                Controller.MachineServices.DataService.SaveMachineObject(tool);
            }

            base.ExecuteNextPage();
        }

        /// <summary>
        /// A number moves by one step of its last-but-one shown decimal, a flag toggles, a reference
        /// moves through the objects of its description.
        /// </summary>
        private object Change(IParameter parameter, int steps)
        {
            var value = parameter.Value;
            if (value is double)
            {
                // One knob step is 10^(1 - Decimals) in the unit: with 2 decimals a step is 0.1,
                // and with 3 decimals it is 0.01. Without a unit a step is 1.
                return (double)value + steps * (parameter.Unit == null ? 1 : Math.Pow(10, 1 - parameter.Unit.Decimals));
            }

            if (value is int)
            {
                return (int)value + steps;
            }

            if (value is bool)
            {
                // An even step count, zero included, keeps the flag and an odd count toggles it
                // once. For example, -3 % 2 is -1, so -3 steps toggle.
                return steps % 2 == 0 ? value : !(bool)value;
            }

            var reference = (MachineObjectReference)value;
            // The choices are all objects of the reference's description, loaded with only the
            // basic fragment.
            var choices = Controller.MachineServices.DataService
                .GetMachineObjects(MachineObjectReference.FromDescription(reference.DescriptionName), ParameterFragment.Basic)
                .Select(choice => choice.GetReference())
                .ToList();
            var index = choices.IndexOf(reference) + steps;
            // Wraps in both directions with a non-negative modulo. With 3 choices, index 1 and -2
            // steps give -1, and ((-1 % 3) + 3) % 3 = 2. A reference not found gives IndexOf -1,
            // so one step lands on 0.
            return choices[((index % choices.Count) + choices.Count) % choices.Count];
        }

        public string Format(IParameter parameter)
        {
            var value = parameter.Value as MachineObjectReference;
            // References show their object's name. The last slot holds the unit symbol, or is
            // empty for parameters without a unit.
            return string.Format(CultureInfo.CurrentCulture, "{0}: {1} {2}", parameter.Name, value != null ? Controller.MachineServices.DataService.GetMachineObject(value, ParameterFragment.Basic).Name : parameter.Value, parameter.Unit != null ? parameter.Unit.Symbol : string.Empty);
        }
    }
}
