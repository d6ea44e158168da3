using System.Collections.Generic;

namespace Meldevio
{
    /// <summary>
    /// Collection of different checker extensions.
    /// </summary>
    public class CheckerExtensions
    {
        /// <summary>
        /// Count of extensions.
        /// </summary>
        public int Count
        {
            get => items.Count;
        }

        /// <summary>
        /// Returns the extension at the given index.
        /// </summary>
        public CheckerExtension this[int index]
        {
            get => items[index];
        }

        /// <summary>
        /// Shows the given control.
        /// </summary>
        public bool Show(UserInterfaceChecker checker, object control)
        {
            if (Show(checker, control, out object restoreControl))
            {
                // Only a successful show replaces the stored value. A failed call keeps the value
                // from the previous success, and each success overwrites it, so only one control's
                // restore state is held at a time.
                this.restoreControl = restoreControl;
                return true;
            }

            return false;
        }

        /// <summary>
        /// Shows the given control.
        /// </summary>
        public bool Show(UserInterfaceChecker checker, object control, out object restoreControl)
        {
            // Extensions are asked in registration order and the first one that returns true wins;
            // later ones are never asked.
            for (int n = 0; n < Count; n++)
            {
                if (this[n].Show(checker, control, out restoreControl))
                {
                    return true;
                }
            }

            // With no extensions, or none handling the control, the result is false and the
            // restore value is null.
            restoreControl = null;
            return false;
        }

        /// <summary>
        /// Restores the previously assigned values to the control.
        /// </summary>
        public bool Restore(object control)
        {
            // Uses whatever the last successful one-argument Show stored, or null if none has
            // succeeded.
            return Restore(control, restoreControl);
        }

        /// <summary>
        /// Restores the previously assigned values to the control.
        /// </summary>
        public bool Restore(object control, object restoreControl)
        {
            for (int n = 0; n < Count; n++)
            {
                if (this[n].Restore(control, restoreControl))
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Ignore issue warnings.
        /// </summary>
        public bool Ignore(object control, List<IssueType> ignoredIssueTypes)
        {
            for (int n = 0; n < Count; n++)
            {
                if (this[n].Ignore(control, ignoredIssueTypes))
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Registers an extension.
        /// </summary>
        public void Register(CheckerExtension value)
        {
            // Duplicates are not checked, so the same extension can be asked more than once.
            items.Add(value);
        }

        private readonly List<CheckerExtension> items = new List<CheckerExtension>();
        private object restoreControl;
    }
}
