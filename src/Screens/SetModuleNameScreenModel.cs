/*
 * Workflow page that edits a module's name through the shared text-entry model, starting from the
 * current name. It adds an action that appends an underscore. On confirm it reloads the module,
 * writes the entered text as its name, saves it and moves the workflow on. Cancelling closes the
 * whole workflow without saving.
 */
using System.Collections.Generic;
using System.Linq;
using Telbezo.Palplus.LocalTerminal.Application.UserActions;
using Telbezo.Palplus.LocalTerminal.UIFramework;
using Telbezo.Palplus.PalPlusApi;
using Telbezo.Palplus.Resources;

namespace Telbezo.Palplus.LocalTerminal.Application.Screens
{
    /// <summary>
    /// A workflow page that enters a module's name; OK saves it and goes to the next page.
    /// </summary>
    public class SetModuleNameScreenModel : EnterTextScreenModel
    {
        private readonly IMachineObjectData module;

        public SetModuleNameScreenModel(IMachineObjectData module, string statusText)
            : base(module.Name, statusText, module.Name, null)
        {
            this.module = module;
            TitleDescription = module.Name;
        }

        public override IEnumerable<IUserAction> UserActions
        {
            // The underscore action comes after the inherited text-entry actions.
            get { return base.UserActions.Concat(new[] { new InsertUnderscoreUserAction(this, new string[0]) }); }
        }

        public override void HandleUserActionFired(string actionName)
        {
            // Matched by action name. Every other action, including the inherited ones, goes to
            // the base handler.
            if (actionName == "InsertUnderscore")
            {
                Text += "_";
            }
            else
            {
                base.HandleUserActionFired(actionName);
            }
        }

        /// <summary>
        /// Stop ends the workflow; the name is saved only by OK.
        /// </summary>
        public override void HandleCancelRequested()
        {
            Controller.CloseWorkflow();
        }

        protected override void Confirm()
        {
            // The module is fetched again by reference rather than reusing the object passed in,
            // so the update starts from the stored state and changes only the name.
            var update = Controller.MachineServices.DataService.GetMachineObject(module.GetReference()).CreateUpdateObject();
            update.Name = Text;
            Controller.MachineServices.DataService.SaveMachineObject(update);
            Controller.ActivateNextScreen();
        }
    }
}
