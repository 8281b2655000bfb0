/*
 * Empty resource dictionary whose constructor adds nothing to the XAML.
 */
using System.Windows;

public partial class BarResources : ResourceDictionary
{
    public BarResources()
    {
    }
}
