/*
 * Builds a view model from the given colour map and unit for editing. Apply replaces Model with
 * the edited result and returns true. Cancel leaves Model as it was passed in.
 */
using System.Windows;


namespace UIComponents;

public partial class ColorMapSelectionDialog : Window
{
    public ColorMapSelectionDialogModel ViewModel { get; set; }

    public ColorMapModel Model { get; private set; }


    public ColorMapSelectionDialog(ColorMapModel colorMapParams, ColorMapUnits unit, bool toggleExperimentalFeatures = false)
    {
        Model = colorMapParams;
        ViewModel = new ColorMapSelectionDialogModel(colorMapParams, unit, toggleExperimentalFeatures);
        // Setting DataContext before InitializeComponent means the bindings resolve against the
        // view model when the window loads.
        DataContext = ViewModel;
        InitializeComponent();
    }

    private void ApplyButton_Click(object sender, RoutedEventArgs e)
    {
        Model = ViewModel.ToColorMapModel();
        DialogResult = true;
    }

    private void CancelButton_Click(object sender, RoutedEventArgs e)
    {
        DialogResult = false;
    }
}
