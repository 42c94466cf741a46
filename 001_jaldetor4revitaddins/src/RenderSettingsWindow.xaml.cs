/*
 * Reports each change of the view model's display settings as a tracked event while the window is
 * open. The constructor sets the model as data context before InitializeComponent and then
 * subscribes to its PropertyChanged; OnClosed removes that subscription. The reset button resets
 * the model and then records a separate reset event.
 */
using System;
using System.ComponentModel;
using System.Windows;

namespace PointStreamRevit;

/// <summary>
/// The advanced display settings of the active view; each change is tracked.
/// </summary>
public partial class RenderSettingsWindow : Window
{
    private readonly RenderSettingsViewModel m_model;

    public RenderSettingsWindow(RenderSettingsViewModel model)
    {
        m_model = model;
        DataContext = model;
        InitializeComponent();
        // Removed again in OnClosed; otherwise a model that outlives the window would keep a
        // reference to it and keep tracking changes after it closes.
        m_model.PropertyChanged += Model_PropertyChanged;
    }

    protected override void OnClosed(EventArgs e)
    {
        m_model.PropertyChanged -= Model_PropertyChanged;
        base.OnClosed(e);
    }

    private void Model_PropertyChanged(object sender, PropertyChangedEventArgs e)
    {
        // Only these six properties are tracked; any other property name, or a null name, matches
        // no case and records nothing.
        switch (e.PropertyName)
        {
            case nameof(RenderSettingsViewModel.Brightness):
                TrackedEventsRevit.BrightnessChanged(m_model.Brightness);
                break;
            case nameof(RenderSettingsViewModel.Contrast):
                TrackedEventsRevit.ContrastChanged(m_model.Contrast);
                break;
            case nameof(RenderSettingsViewModel.ContrastXRay):
                TrackedEventsRevit.ContrastXRayChanged(m_model.ContrastXRay);
                break;
            case nameof(RenderSettingsViewModel.TomographicColor):
                TrackedEventsRevit.TomographicColorChanged(m_model.TomographicColor);
                break;
            case nameof(RenderSettingsViewModel.UseCloudColorsInTomographicRenderModes):
                TrackedEventsRevit.UseCloudColorsInTomographicRenderModesChanged(m_model.UseCloudColorsInTomographicRenderModes);
                break;
            case nameof(RenderSettingsViewModel.DisplayStyle):
                TrackedEventsRevit.DisplayStyleSet(m_model.DisplayStyle);
                break;
        }
    }

    private void ResetButton_Click(object sender, RoutedEventArgs e)
    {
        m_model.Reset();
        // Recorded after Reset, in addition to whatever per-property events the model raises while
        // it resets.
        TrackedEventsRevit.RenderSettingsReset();
    }
}
