/*
 * Code-behind for a resource dictionary; its constructor adds no setup.
 */
namespace RalbeFen.Dictionaries {
    using System.Windows;
    using System.Windows.Controls;
    
    
    /// <summary>
    /// ThemeResources
    /// </summary>
    public partial class ThemeResources : System.Windows.ResourceDictionary {
        public ThemeResources() {
        }
    }
}
