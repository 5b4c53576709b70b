using System;
using System.Threading;

namespace Telbezo.Palplus.LocalTerminal.Application.Main
{
    /// <summary>
    /// Special synchronization context for terminal activity tasks,
    /// that posts actions to the terminal's button presses action queue.
    /// </summary>
    internal class TerminalSynchronizationContext : SynchronizationContext
    {
        /// <summary>
        /// The controller is required, because every posted callback goes through its action queue.
        /// </summary>
        public TerminalSynchronizationContext(TerminalController controller)
        {
            if (controller == null)
            {
                throw new ArgumentNullException("controller");
            }

            this.controller = controller;
        }

        /// <summary>
        /// TOP LEVEL COMMAND: Dispatches an asynchronous message to a synchronization context.
        /// </summary>
        /// <param name="action">A System.Threading.SendOrPostCallback representing the delegate to call.</param>
        /// <param name="state">The object passed to the action.</param>
        public override void Post(SendOrPostCallback action, object state)
        {
            // Posted callbacks join the controller's button-press action queue instead of the
            // thread pool. Send is not overridden, so it keeps the base behaviour of running
            // synchronously on the calling thread.
            this.controller.ExecuteAsyncAction(action, state);
        }

        private readonly TerminalController controller;
    }
}
