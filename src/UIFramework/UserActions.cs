/*
 * Defines the operator action that TerminalShell uses for the left soft key and the options menu.
 * It offers two ways to build one. AbstractUserAction is subclassed per action, which supplies
 * Execute and may override the rules. GenericUserAction is assembled from delegates.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Telbezo.Palplus.Base;

namespace Telbezo.Palplus.LocalTerminal.UIFramework
{
    /// <summary>
    /// An action the operator can start from the soft keys or the options menu.
    /// </summary>
    public interface IUserAction
    {
        string Name { get; }

        string Text { get; }

        IEnumerable<string> MenuPath { get; }

        bool IsAvailable { get; }

        bool IsExecutable { get; }

        void Execute();
    }

    /// <summary>
    /// Base of the menu actions: a text, a menu path and the permission, availability and execution rules.
    /// </summary>
    public abstract class AbstractUserAction : IUserAction
    {
        protected AbstractUserAction(string text, IEnumerable<string> menuPath)
        {
            Text = text;
            // A null menu path becomes empty, so the menu can join it without a check and shows
            // the action at top level.
            MenuPath = menuPath ?? Enumerable.Empty<string>();
        }

        public virtual string Name
        {
            // Defaults to the runtime type name, so each subclass gets a distinct name without
            // overriding.
            get { return GetType().Name; }
        }

        public string Text { get; private set; }

        public IEnumerable<string> MenuPath { get; private set; }

        /// <summary>
        /// Every access level is allowed unless a subclass overrides this.
        /// </summary>
        public virtual bool HasPermission(AccessLevels role)
        {
            return true;
        }

        public virtual bool IsAvailable
        {
            get { return true; }
        }

        public virtual bool IsExecutable
        {
            get { return true; }
        }

        public abstract void Execute();
    }

    /// <summary>
    /// A user action made of delegates.
    /// </summary>
    public class GenericUserAction : IUserAction
    {
        public GenericUserAction()
        {
        }

        public GenericUserAction(string name, string text, Action action, Func<bool> isAvailable, Func<bool> isExecutable)
        {
            Name = name;
            Text = text;
            ActionMethod = action;
            IsAvailableMethod = isAvailable;
            IsExecutableMethod = isExecutable;
        }

        public string Name { get; set; }

        public string Text { get; set; }

        public Action ActionMethod { get; set; }

        public Func<bool> IsAvailableMethod { get; set; }

        public Func<bool> IsExecutableMethod { get; set; }

        public IEnumerable<string> MenuPath
        {
            // Always empty, so actions built this way are never placed in a submenu.
            get { return Enumerable.Empty<string>(); }
        }

        public bool IsAvailable
        {
            // A missing delegate counts as true, so an action without rules is always available
            // and executable.
            get { return IsAvailableMethod == null || IsAvailableMethod(); }
        }

        public bool IsExecutable
        {
            get { return IsExecutableMethod == null || IsExecutableMethod(); }
        }

        public void Execute()
        {
            // Without a delegate, executing does nothing.
            if (ActionMethod != null)
            {
                ActionMethod();
            }
        }
    }
}
