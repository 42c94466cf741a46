/*
 * Sends named usage events for the Revit add-in to EventTracker.Inst, with one static method per
 * event. Each method builds a Properties object by chaining SetEventProperty calls and captures an
 * event whose name starts with "Revit". Events that carry no data are captured by name alone.
 * Every method swallows all exceptions, so a failure in tracking never reaches the command or UI
 * code that reports the event.
 */
namespace PointStreamRevit;

using Logging;
using PostHog.Model;
using System;
using System.Collections.Generic;
using System.Windows.Media;
using static CLI.RenderMode;
using DisplayStyle = Autodesk.Revit.DB.DisplayStyle;

using RenderMode = CLI.RenderMode;


// Events specific to Revit
class TrackedEventsRevit
{
  public static void Launched(string revitVersion)
  {
    // Here and in every method below, the empty catch is what keeps tracking from throwing to the
    // caller.
    try
    {
      var properties =
        new Properties()
          .SetEventProperty("Version", revitVersion);

      EventTracker.Inst.Capture("RevitLaunched", properties);
    }
    catch
    {
    }
  }

  /// <summary>
  /// Both values are sent exactly as the caller passes them, with no checks.
  /// </summary>
  public static void PanoOpened(string source, string resultCode)
  {
    try
    {
      var properties =
        new Properties()
          .SetEventProperty("SourceType", source)
          .SetEventProperty("ResultCode", resultCode);

      EventTracker.Inst.Capture("RevitPanoOpened", properties);
    }
    catch
    {
    }
  }

  public static void VisibilityToggled()
  {
    try
    {
      EventTracker.Inst.Capture("RevitVisibilityToggled");
    }
    catch
    {
    }
  }

  public static void SurveyPointSet(string resultCode)
  {
    try
    {
      var properties =
        new Properties()
          .SetEventProperty("ResultCode", resultCode);

      EventTracker.Inst.Capture("RevitSurveyPointSet", properties);
    }
    catch
    {
    }
  }

  /// <summary>
  /// Enum.GetName sends the member's name as text rather than its number. A value that is not
  /// defined in the enum gives null.
  /// </summary>
  public static void RenderModeSet(CLI.RenderMode mode)
  {
    try
    {
      var properties =
        new Properties()
          .SetEventProperty("Mode", Enum.GetName(typeof(CLI.RenderMode), mode));

      EventTracker.Inst.Capture("RevitRenderModeSet", properties);
    }
    catch
    {
    }
  }

  public static void FileExported()
  {
    try
    {
      EventTracker.Inst.Capture("RevitPDFExported");
    }
    catch
    {
    }
  }

  public static void DocumentPrinted()
  {
    try
    {
      EventTracker.Inst.Capture("RevitDocPrinted");
    }
    catch
    {
    }
  }

  /// <summary>
  /// Contrast, brightness and point size values are sent as raw doubles, without rounding or range
  /// checks.
  /// </summary>
  public static void ContrastXRayChanged(double value)
  {
    try
    {
      var properties =
        new Properties()
          .SetEventProperty("Value", value);

      EventTracker.Inst.Capture("RevitContrastXRayChanged", properties);
    }
    catch
    {
    }
  }

  public static void UseCloudColorsInTomographicRenderModesChanged(bool value)
  {
    try
    {
      var properties =
        new Properties()
          .SetEventProperty("Value", value);

      EventTracker.Inst.Capture("RevitUseCloudColorsInTomographicRenderModesChanged", properties);
    }
    catch
    {
    }
  }

  /// <summary>
  /// The Color struct is attached as the value itself; how it appears in the event depends on how
  /// Properties serializes it.
  /// </summary>
  public static void TomographicColorChanged(Color value)
  {
    try
    {
      var properties =
        new Properties()
          .SetEventProperty("Value", value);

      EventTracker.Inst.Capture("RevitTomographicColorChanged", properties);
    }
    catch
    {
    }
  }

  public static void ContrastChanged(double value)
  {
    try
    {
      var properties =
        new Properties()
          .SetEventProperty("Value", value);

      EventTracker.Inst.Capture("RevitContrastChanged", properties);
    }
    catch
    {
    }
  }

  public static void BrightnessChanged(double value)
  {
    try
    {
      var properties =
        new Properties()
          .SetEventProperty("Value", value);

      EventTracker.Inst.Capture("RevitBrightnessChanged", properties);
    }
    catch
    {
    }
  }

  public static void PointSizeChanged(double value, bool viaDropDown)
  {
    try
    {
      var properties =
        new Properties()
          .SetEventProperty("Value", value)
          .SetEventProperty("ViaDropDown", viaDropDown);

      EventTracker.Inst.Capture("RevitPointSizeChanged", properties);
    }
    catch
    {
    }
  }

  public static void RenderSettingsReset()
  {
    try
    {
      EventTracker.Inst.Capture("RevitRenderSettingsReset");
    }
    catch
    {
    }
  }

  /// <summary>
  /// Uses the same name conversion as RenderModeSet, here for Revit display styles.
  /// </summary>
  public static void DisplayStyleSet(DisplayStyle displayStyle)
  {
    try
    {
      var properties =
        new Properties()
          .SetEventProperty("DisplayStyle", Enum.GetName(typeof(DisplayStyle), displayStyle));

      EventTracker.Inst.Capture("RevitDisplayStyleSet", properties);
    }
    catch
    {
    }
  }

  /// <summary>
  /// The caller's failure counts dictionary is attached as one property. MeasuredPlanes sends the
  /// same shape under its own event name.
  /// </summary>
  public static void MeasuredPoints(int successCount, Dictionary<string, int> failures)
  {
    try
    {
      var properties =
        new Properties()
          .SetEventProperty("SuccessCount", successCount)
          .SetEventProperty("Failures", failures);

      EventTracker.Inst.Capture("RevitMeasuredPoints", properties);
    }
    catch
    {
    }
  }

  public static void MeasuredPlanes(int successCount, Dictionary<string, int> failures)
  {
    try
    {
      var properties =
        new Properties()
          .SetEventProperty("SuccessCount", successCount)
          .SetEventProperty("Failures", failures);

      EventTracker.Inst.Capture("RevitMeasuredPlanes", properties);
    }
    catch
    {
    }
  }
}
