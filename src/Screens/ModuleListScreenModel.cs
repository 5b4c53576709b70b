/*
 * Lists, sorted by name, the modules (or only the tools) whose access level includes the user's
 * role. The list is rebuilt on every activation, and the previous selection is clamped into the
 * new list. Opening the selection shows that module's screen.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Telbezo.Palplus.Base.ParameterFramework;
using Telbezo.Palplus.PalPlusApi;

namespace Telbezo.Palplus.LocalTerminal.Application.Screens
{
    /// <summary>
    /// Lists the machine's modules (or only its tools) open to the user's role by name; the chosen one opens its module screen.
    /// </summary>
    public class ModuleListScreenModel : ApplicationScreenModelBase
    {
        public const string ItemsChanged = "Items";
        public const string SelectedIndexChanged = "SelectedIndex";

        private readonly string statusText;
        private readonly bool toolsOnly;
        private int selectedIndex;

        public ModuleListScreenModel(string title, string statusText, bool toolsOnly)
        {
            Title = title;
            this.statusText = statusText;
            this.toolsOnly = toolsOnly;
            Items = new List<IMachineObjectData>();
        }

        public IList<IMachineObjectData> Items { get; private set; }

        public int SelectedIndex
        {
            get { return selectedIndex; }
            set
            {
                // The value is clamped to the list. For example, 7 with 5 items gives 4, and any
                // value with an empty list gives 0.
                selectedIndex = Math.Max(0, Math.Min(Items.Count - 1, value));
                OnPropertyChanged(SelectedIndexChanged);
            }
        }

        public override string StatusText
        {
            get { return statusText; }
        }

        public void OpenSelectedModule()
        {
            // This guards the empty list, where the clamped index is 0.
            if (selectedIndex < Items.Count)
            {
                Controller.ActivateNextScreen(new ModuleScreenView(), new ModuleScreenModel(Items[selectedIndex]));
            }
        }

        protected override void HandleScreenActivated(object sender, EventArgs e)
        {
            var dataService = Controller.MachineServices.DataService;
            // In tools-only mode, every object with the ITool capability is listed; otherwise only
            // the root node of each object tree.
            var modules = toolsOnly
                ? dataService.GetMachineObjects(ParameterFragment.Basic).Where(module => module.MachineObjectDescription.HasCapability("ITool"))
                : dataService.GetMachineObjectTrees().Select(tree => dataService.GetMachineObject(tree.Node, ParameterFragment.Basic));
            // Access levels are treated as bit flags: a module is kept when it shares a bit with
            // the current role.
            Items = modules.Where(module => (module.MachineObjectDescription.AccessLevel & Controller.UserRole) > 0).OrderBy(module => module.Name, new MixedComparer()).ToList();
            OnPropertyChanged(ItemsChanged);
            // Re-applying the old index clamps it to the rebuilt list and raises
            // SelectedIndexChanged.
            SelectedIndex = selectedIndex;
        }
    }
}
