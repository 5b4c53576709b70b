/*
 * Model for a single machine object's screen: it holds the object's data, formats its parameters
 * for display and builds its options menu from the registered extensions. Each activation reloads
 * the object with all parameter fragments and raises ParametersChanged, which the view uses to
 * rebuild its list. Values are formatted by type: doubles with a unit through their quantity
 * value, references by the referenced object's name, and anything else through the current
 * culture.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Telbezo.Palplus.Base.ParameterFramework;
using Telbezo.Palplus.LocalTerminal.Application.Utilities;
using Telbezo.Palplus.LocalTerminal.UIFramework;
using Telbezo.Palplus.LocalTerminal.UIFramework.Extensions;
using Telbezo.Palplus.PalPlusApi;

namespace Telbezo.Palplus.LocalTerminal.Application.Screens
{
    /// <summary>
    /// Shows one machine object: its name, description and parameters; its menu holds the
    /// registered extensions that target the object's description.
    /// </summary>
    public class ModuleScreenModel : ApplicationScreenModelBase
    {
        /// <summary>
        /// Property-change name raised after the object is reloaded; views compare against this
        /// exact string.
        /// </summary>
        public const string ParametersChanged = "Parameters";

        public ModuleScreenModel(IMachineObjectData machineObject)
        {
            // Rejected at once because Title and every later member dereference the object.
            if (machineObject == null)
            {
                throw new ArgumentNullException("machineObject");
            }

            MachineObject = machineObject;
            Title = machineObject.Name;
        }

        public IMachineObjectData MachineObject { get; private set; }

        public override string TitleDescription
        {
            get { return MachineObject.MachineObjectDescription.DisplayName; }
        }

        /// <summary>
        /// The parameters as "name: value" lines.
        /// </summary>
        public IEnumerable<string> Parameters
        {
            get
            {
                // Each read runs the formatting again, and ToList does it immediately, so
                // reference lookups happen once per read rather than on every enumeration.
                return MachineObject.Parameters
                    .Select(parameter => string.Format(CultureInfo.CurrentCulture, "{0}: {1}", parameter.Name, FormatValue(parameter)))
                    .ToList();
            }
        }

        public override IEnumerable<IUserAction> UserActions
        {
            get
            {
                var description = MachineObject.MachineObjectDescription;
                // An extension contributes when any of its targets names this object's description
                // or one it derives from. Extensions that return no action for this object are
                // dropped.
                return TerminalOptionsMenuExtensions.All
                    .Where(extension => extension.Targets.Any(target => description.IsDerivedFrom(target.DescriptionName)))
                    .Select(extension => extension.GetUserAction(MachineObject.GetReference(), Controller))
                    .Where(action => action != null)
                    .ToList();
            }
        }

        /// <summary>
        /// True when every activity executor is ready and nobody holds exclusive access to the machine.
        /// </summary>
        public bool IsMachineIdle()
        {
            var state = Controller.MachineServices.ExecutionService.GetStateDescription();
            return state.IsActivityExecution() && state.IsEnterExclusiveAccessAllowed() && !state.IsExclusiveAccess();
        }

        protected override void HandleScreenActivated(object sender, EventArgs e)
        {
            // Replaces the held object with one carrying every parameter fragment, so values
            // changed since the last visit are shown. The notification then makes the view
            // rebuild.
            MachineObject = Controller.MachineServices.DataService.GetMachineObject(MachineObject.GetReference(), ParameterFragment.All);
            OnPropertyChanged(ParametersChanged);
        }

        private string FormatValue(IParameter parameter)
        {
            // Only doubles that carry a unit are shown as quantities. A double without a unit
            // falls through to plain culture formatting below.
            if (parameter.Value is double && parameter.Unit != null)
            {
                return parameter.QuantityValue.ToString();
            }

            // A reference is resolved to its object's name with only the basic fragment loaded,
            // which costs one data-service call per reference parameter.
            var reference = parameter.Value as Telbezo.Palplus.Base.MachineObjectReference;
            return reference != null
                ? Controller.MachineServices.DataService.GetMachineObject(reference, ParameterFragment.Basic).Name
                : Convert.ToString(parameter.Value, CultureInfo.CurrentCulture);
        }
    }
}
