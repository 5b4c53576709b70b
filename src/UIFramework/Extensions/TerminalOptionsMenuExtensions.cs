/*
 * Static, process-wide registry of options-menu extensions. Register adds at most one instance per
 * concrete type, and All exposes the list in registration order; module screens filter it by
 * target.
 */
using System.Collections.Generic;
using Telbezo.Palplus.LocalTerminal.UIFramework.ExtensionFramework;

namespace Telbezo.Palplus.LocalTerminal.UIFramework.Extensions
{
    /// <summary>
    /// The registry of options-menu extensions that the start fills.
    /// </summary>
    public static class TerminalOptionsMenuExtensions
    {
        private static readonly List<ITerminalOptionsMenuExtension> extensions = new List<ITerminalOptionsMenuExtension>();

        public static IEnumerable<ITerminalOptionsMenuExtension> All
        {
            get { return extensions; }
        }

        public static void Register(ITerminalOptionsMenuExtension extension)
        {
            // Duplicates are judged by runtime type, so a second instance of an already registered
            // type is ignored even if it holds different settings.
            if (!extensions.Exists(registered => registered.GetType() == extension.GetType()))
            {
                extensions.Add(extension);
            }
        }
    }
}
