using System.Collections.Generic;
using System.ComponentModel;
using Autodesk.Revit.DB;
using UIComponents;
using Color = System.Windows.Media.Color;
using RenderMode = CLI.RenderMode;

namespace PointStreamRevit;

/// <summary>
/// How one point cloud is shown in a view.
/// </summary>
[global::Newtonsoft.Json.JsonObject(global::Newtonsoft.Json.MemberSerialization.OptIn)]
public class PointCloudProperties
{
    [global::Newtonsoft.Json.JsonProperty]
    public bool Visible { get; set; } = true;

    [global::Newtonsoft.Json.JsonProperty]
    public string PrettyName { get; set; }

    [global::Newtonsoft.Json.JsonProperty]
    public uint UniformColor { get; set; }

    /// <summary>
    /// Not serialized, so it is unset on a loaded copy.
    /// </summary>
    public ElementId ElementId { get; set; }
}

/// <summary>
/// The display settings of one view, kept in the view's extensible storage.
/// </summary>
[global::Newtonsoft.Json.JsonObject(global::Newtonsoft.Json.MemberSerialization.OptIn)]
public class RenderSettings
{
    /// <summary>
    /// Not serialized. A deserialized copy is built through this constructor without a view, which
    /// is why Deserialize copies its values into this instance instead of using it.
    /// </summary>
    private readonly View m_view;

    public RenderSettings(View view)
    {
        m_view = view;
    }

    [global::Newtonsoft.Json.JsonProperty]
    public bool Hidden { get; set; }

    [global::Newtonsoft.Json.JsonProperty]
    public RenderMode RenderMode { get; set; } = RenderMode.Rgb;

    [global::Newtonsoft.Json.JsonProperty]
    public bool HasRenderModeOverride { get; set; }

    [global::Newtonsoft.Json.JsonProperty]
    public RenderMode RenderModeOverride { get; set; } = RenderMode.DistanceToMesh;

    /// <summary>
    /// 100 percent is the renderer's largest point size, so 50 gives half of it.
    /// </summary>
    [global::Newtonsoft.Json.JsonProperty]
    public int PointSizePercentage { get; set; } = 50;

    [global::Newtonsoft.Json.JsonProperty]
    public float Brightness { get; set; } = 0.0f;

    [global::Newtonsoft.Json.JsonProperty]
    public float Contrast { get; set; } = 1.0f;

    /// <summary>
    /// Contrast of the X-ray (tomographic) modes.
    /// </summary>
    [global::Newtonsoft.Json.JsonProperty]
    public float ContrastXRay { get; set; } = 0.5f;

    /// <summary>
    /// Colour of the X-ray (tomographic) modes, ARGB.
    /// </summary>
    [global::Newtonsoft.Json.JsonProperty]
    public uint TomographicColor { get; set; } = 0xFFFFFFFF;

    /// <summary>
    /// Draw each point cloud in its own colour in the X-ray (tomographic) modes instead of the X-ray colour.
    /// </summary>
    [global::Newtonsoft.Json.JsonProperty]
    public bool UseCloudColorsInTomographicRenderModes { get; set; }

    /// <summary>
    /// The colour map of the quality analysis.
    /// </summary>
    [global::Newtonsoft.Json.JsonProperty]
    public ColorMapModel ColorMap { get; set; } = new ColorMapModel();

    /// <summary>
    /// Revit's display style of the view (kept by the view); setting it runs a transaction of its own.
    /// </summary>
    public DisplayStyle DisplayStyle
    {
        get => m_view.DisplayStyle;
        set
        {
            // Revit changes the document only inside a transaction. This one starts on its own, so
            // the setter must not run while another transaction is open.
            using (Transaction transaction = new(m_view.Document, "Set display style"))
            {
                transaction.Start();
                m_view.DisplayStyle = value;
                transaction.Commit();
            }
        }
    }

    /// <summary>
    /// Resolution of printing and exporting relative to the screen (not kept).
    /// </summary>
    public float DpiScale { get; set; } = 1.0f;

    /// <summary>
    /// The point clouds shown in the view, by name.
    /// </summary>
    [global::Newtonsoft.Json.JsonProperty]
    public Dictionary<string, PointCloudProperties> PointCloudProperties { get; private set; } = new();

    /// <summary>
    /// The mode the view is drawn in: the override while it is on.
    /// </summary>
    public RenderMode EffectiveRenderMode => HasRenderModeOverride ? RenderModeOverride : RenderMode;

    /// <summary>
    /// Without stored settings the current values stay. DpiScale and DisplayStyle are never loaded.
    /// </summary>
    public void Deserialize()
    {
        var stored = QuabevelExtensibleStorage.LoadObjectFromExtensibleStorage<RenderSettings>(m_view);
        if (stored == null)
            return;

        Hidden = stored.Hidden;
        RenderMode = stored.RenderMode;
        HasRenderModeOverride = stored.HasRenderModeOverride;
        RenderModeOverride = stored.RenderModeOverride;
        PointSizePercentage = stored.PointSizePercentage;
        // The stored dictionary replaces the current one, so entries added before loading are
        // dropped.
        PointCloudProperties = stored.PointCloudProperties;
        CopyDisplaySettingsFrom(stored);
        ColorMap = stored.ColorMap;
    }

    /// <summary>
    /// Back to the default brightness, contrasts and X-ray colours.
    /// </summary>
    public void ResetDisplaySettings()
    {
        // A fresh instance carries the property defaults. Only the five display values are taken;
        // modes, point size, colour map and per-cloud entries stay.
        CopyDisplaySettingsFrom(new RenderSettings(m_view));
    }

    private void CopyDisplaySettingsFrom(RenderSettings other)
    {
        Brightness = other.Brightness;
        Contrast = other.Contrast;
        ContrastXRay = other.ContrastXRay;
        TomographicColor = other.TomographicColor;
        UseCloudColorsInTomographicRenderModes = other.UseCloudColorsInTomographicRenderModes;
    }

    // needs a running transaction
    public void Serialize()
    {
        // Only members marked JsonProperty are written; DpiScale, DisplayStyle and each ElementId
        // are left out.
        QuabevelExtensibleStorage.SaveObjectToExtensibleStorage(m_view, this);
    }

    public PointCloudProperties GetPointCloudProperties(string name)
    {
        // Null for a name with no entry.
        return PointCloudProperties.GetValueOrDefault(name);
    }

    public void SetPointCloudProperties(string name, PointCloudProperties properties)
    {
        // An existing entry under the same name is replaced.
        PointCloudProperties[name] = properties;
    }

    public void RemovePointcloud(string prettyName)
    {
        // Removing a name with no entry does nothing.
        PointCloudProperties.Remove(prettyName);
    }

    /// <summary>
    /// Only clouds present in both settings get a colour. Clouds found only in the other settings
    /// are not added.
    /// </summary>
    public void CopyPointCloudColorsFrom(RenderSettings other)
    {
        foreach (var pair in other.PointCloudProperties)
        {
            if (PointCloudProperties.TryGetValue(pair.Key, out var properties))
                properties.UniformColor = pair.Value.UniformColor;
        }
    }
}

/// <summary>
/// The display settings of the active view, as the ribbon shows and changes them.
/// </summary>
public class RenderSettingsViewModel : INotifyPropertyChanged
{
    private RenderSettings m_renderSettings;

    public event PropertyChangedEventHandler PropertyChanged;

    protected void OnPropertyChanged(string propertyName)
    {
        PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
    }

    /// <summary>
    /// The settings of the view that became active.
    /// </summary>
    public RenderSettings RenderSettings
    {
        get => m_renderSettings;
        set
        {
            m_renderSettings = value;
            // A null property name tells WPF bindings that every property changed.
            OnPropertyChanged(null);
        }
    }

    public bool Hidden
    {
        // With no active view the getters give the same defaults as RenderSettings.
        get => m_renderSettings?.Hidden ?? false;
        set => Set(s => s.Hidden = value, nameof(Hidden));
    }

    public RenderMode RenderMode
    {
        get => m_renderSettings?.RenderMode ?? RenderMode.Rgb;
        set => Set(s => s.RenderMode = value, nameof(RenderMode));
    }

    public bool HasRenderModeOverride
    {
        get => m_renderSettings?.HasRenderModeOverride ?? false;
        set => Set(s => s.HasRenderModeOverride = value, nameof(HasRenderModeOverride));
    }

    public RenderMode RenderModeOverride
    {
        get => m_renderSettings?.RenderModeOverride ?? RenderMode.DistanceToMesh;
        set => Set(s => s.RenderModeOverride = value, nameof(RenderModeOverride));
    }

    public int PointSizePercentage
    {
        get => m_renderSettings?.PointSizePercentage ?? 50;
        set => Set(s => s.PointSizePercentage = value, nameof(PointSizePercentage));
    }

    public double Brightness
    {
        get => m_renderSettings?.Brightness ?? 0.0;
        // Kept as float, so precision beyond float is lost on the way in.
        set => Set(s => s.Brightness = (float)value, nameof(Brightness));
    }

    public double Contrast
    {
        get => m_renderSettings?.Contrast ?? 1.0;
        set => Set(s => s.Contrast = (float)value, nameof(Contrast));
    }

    public double ContrastXRay
    {
        get => m_renderSettings?.ContrastXRay ?? 0.5;
        set => Set(s => s.ContrastXRay = (float)value, nameof(ContrastXRay));
    }

    public Color TomographicColor
    {
        get
        {
            uint argb = m_renderSettings?.TomographicColor ?? 0xFFFFFFFF;
            // Unpacks ARGB: 0xFF804020 gives A 255, R 128, G 64, B 32.
            return Color.FromArgb((byte)(argb >> 24), (byte)(argb >> 16), (byte)(argb >> 8), (byte)argb);
        }
        // Packs back in the same ARGB order the getter unpacks.
        set => Set(s => s.TomographicColor = (uint)value.A << 24 | (uint)value.R << 16 | (uint)value.G << 8 | value.B, nameof(TomographicColor));
    }

    public bool UseCloudColorsInTomographicRenderModes
    {
        get => m_renderSettings?.UseCloudColorsInTomographicRenderModes ?? false;
        set => Set(s => s.UseCloudColorsInTomographicRenderModes = value, nameof(UseCloudColorsInTomographicRenderModes));
    }

    public DisplayStyle DisplayStyle
    {
        get => m_renderSettings?.DisplayStyle ?? default;
        // Runs a transaction of its own through RenderSettings.
        set => Set(s => s.DisplayStyle = value, nameof(DisplayStyle));
    }

    /// <summary>
    /// Back to the default display settings of the view.
    /// </summary>
    public void Reset()
    {
        if (m_renderSettings == null)
            return;
        m_renderSettings.ResetDisplaySettings();
        OnPropertyChanged(null);
    }

    /// <summary>
    /// A view changed in the document: the ribbon reads the settings again.
    /// </summary>
    public void ViewUpdated()
    {
        OnPropertyChanged(null);
    }

    /// <summary>
    /// Without settings the change is dropped and no event is raised. Nothing here stores the
    /// change in the view.
    /// </summary>
    private void Set(System.Action<RenderSettings> change, string propertyName)
    {
        if (m_renderSettings == null)
            return;
        change(m_renderSettings);
        OnPropertyChanged(propertyName);
    }
}
