/*
 * Shows or hides pano camera family instances in the active view through one view filter per
 * document. The command first checks that the view type accepts visibility/graphics overrides.
 * Inside one transaction it finds or creates the filter through PanoCamFilter, attaches it to the
 * view and flips its visibility. GetFilter, CreateFilter and Hidden all identify the filter only
 * by its fixed name, so they always refer to the same element.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Autodesk.Revit.Attributes;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using Logging;

namespace PointStreamRevit;

[Transaction(TransactionMode.Manual)]
internal class TogglePanosCmd : IExternalCommand
{
  public Result Execute(ExternalCommandData commandData, ref string message, ElementSet elements)
  {
    try
    {
      var doc = commandData.Application.ActiveUIDocument.Document;
      var view = commandData.Application.ActiveUIDocument.ActiveView;

      if (!PanoCamFilter.SupportsVGOverrides(view))
      {
        message = "This view type does not support visibility/graphics overrides.";
        return Result.Failed;
      }

      // Creating the filter and changing the view's filter settings both modify the document, so
      // they share this transaction. An exception before Commit skips the commit and is logged
      // below.
      using (var t = new Transaction(commandData.Application.ActiveUIDocument.Document, "Create Pano Filter"))
      {
        t.Start();

        var filterId = PanoCamFilter.GetFilter(doc);
        if (filterId == ElementId.InvalidElementId) filterId = PanoCamFilter.CreateFilter(doc);

        if (!view.IsFilterApplied(filterId)) view.AddFilter(filterId);

        // A disabled filter is enabled and set to hide. So the first run on a fresh or disabled
        // filter hides the panos, and later runs alternate between hidden and shown.
        if (view.GetIsFilterEnabled(filterId))
        {
          view.SetFilterVisibility(filterId, !view.GetFilterVisibility(filterId));
        }
        else
        {
          view.SetIsFilterEnabled(filterId, true);
          view.SetFilterVisibility(filterId, false);
        }

        t.Commit();
      }

      return Result.Succeeded;
    }
    catch (Exception ex)
    {
      LoggingSentry.CaptureExceptionAndMessage(ex);
      return Result.Failed;
    }
  }
}

internal class PanoCamFilter
{
  private static readonly string FilterName = "Quabevel filter for " + Globals.PanoCamFamilySymbolName;

  public static ElementId GetFilter(Document doc)
  {
    var filteredElementCollector = new FilteredElementCollector(doc);
    filteredElementCollector.OfClass(typeof(ParameterFilterElement));
    // The name must match exactly, including case. If several filters share the name, the first
    // one found is used.
    var matchingFilters = from f in filteredElementCollector.ToElements().OfType<ParameterFilterElement>()
             where f.Name.Equals(FilterName)
             select f;
    var filter = matchingFilters.FirstOrDefault();

    return filter?.Id ?? ElementId.InvalidElementId;
  }

  /// <summary>
  /// Matches Generic Model elements whose family name parameter equals the pano cam symbol name. It
  /// adds an element to the document, so a transaction must be open.
  /// </summary>
  public static ElementId CreateFilter(Document doc)
  {
    var genericModelCategoryId = new ElementId(BuiltInCategory.OST_GenericModel);

    var categoryIds = new List<ElementId> { genericModelCategoryId };

    var familyNameParameterId = new ElementId(BuiltInParameter.SYMBOL_FAMILY_NAME_PARAM);

    var parameterRule = ParameterFilterRuleFactory.CreateEqualsRule(familyNameParameterId, Globals.PanoCamFamilySymbolName);
    var elementParameterFilter = new ElementParameterFilter(parameterRule);

    var filter = ParameterFilterElement.Create(doc, FilterName, categoryIds);
    filter.SetElementFilter(elementParameterFilter);

    return filter.Id;
  }

  public static bool Hidden(Document doc, View view)
  {
    var filterId = GetFilter(doc);
    if (filterId == ElementId.InvalidElementId) return false;

    if (!SupportsVGOverrides(view)) return false;

    // Returns true only when the filter exists, the view type supports overrides, and the filter
    // is applied, enabled and set to invisible.
    return view.IsFilterApplied(filterId) && view.GetIsFilterEnabled(filterId) && !view.GetFilterVisibility(filterId);
  }

  public static bool SupportsVGOverrides(View view)
  {
    return view.ViewType switch
    {
      ViewType.FloorPlan => true,
      ViewType.CeilingPlan => true,
      ViewType.Elevation => true,
      ViewType.ThreeD => true,
      ViewType.DraftingView => true,
      ViewType.EngineeringPlan => true,
      ViewType.Section => true,
      _ => false
    };
  }
}
