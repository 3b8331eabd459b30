/*
 * Finds objects of the running application by name, such as an open window that a view model must
 * close.
 */
using System.Windows;

namespace Livewire316.Utilities {
    public static class ObjectAppropriator {
        /// <summary>
        /// Gives the first open window whose Name (its x:Name) matches, or null when none does.
        /// </summary>
        public static Window GetWindowByName(string name) {
            foreach (Window window in Application.Current.Windows) {
                if (window.Name == name) {
                    return window;
                }
            }

            return null;
        }
    }
}
