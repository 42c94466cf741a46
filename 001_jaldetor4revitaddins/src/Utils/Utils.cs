/*
 * Helpers around the Revit API for the add-in's commands. DocumentUtils holds one Document for its
 * lookups and loads; the other classes are static and keep no state. A point cloud transform comes
 * from stored path data, with the engine's access objects as fallback. Bounding boxes grow point
 * by point from an inverted empty box, and transforms are split into translation, axis-angle
 * rotation and scale.
 */
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using CLI;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace PointStreamRevit;

public static class PointCloudUtils
{
  /// <summary>
  /// Tries, in order, the stored LocalToReferenceTransform, then the engine access object
  /// registered under the instance name, then identity. A null instance, or one without a document,
  /// gets identity.
  /// </summary>
  public static Transform GetReferenceTransform(PointCloudInstance pointCloudInstance)
  {
    var defaultTransform = Transform.Identity;
    var doc = pointCloudInstance?.Document;

    if (doc == null)
      return defaultTransform;

    var storage = new PointCloudPathStorage();
    var pointCloudType = doc.GetElement(pointCloudInstance.GetTypeId()) as PointCloudType;
    var pcData = storage.RetrievePointCloudData(pointCloudType);

    if (pcData != null && pcData.LocalToReferenceTransform != null)
    {
      defaultTransform = pcData.LocalToReferenceTransform;
    }
    else
    {
      if (PointStreamApp.Instance.PointStreamEngine.AccessObjects.TryGetValue(pointCloudInstance.Name, out var ps_access))
      {
        defaultTransform = ps_access.GetTrafoLocalToProjectInFeet();
      }
    }

    return defaultTransform;
  }
}

public class DocumentUtils
{
  private Document m_doc;

  public DocumentUtils(Document doc)
  {
    m_doc = doc;
  }

  public FamilySymbol GetFamilySymbol(string familySymbolName)
  {
    // Returns the first symbol whose name matches, ignoring case, or null if none does.
    var collector = new FilteredElementCollector(m_doc).OfClass(typeof(FamilySymbol));

    foreach (FamilySymbol familySymbol in collector)
    {
      if (familySymbol.Name.Equals(familySymbolName, StringComparison.OrdinalIgnoreCase))
      {
        return familySymbol;
      }
    }

    return null;
  }

  /// <summary>
  /// Loads assets\&lt;name&gt;.rfa from beside the add-in assembly, so the file name must equal the
  /// symbol name. Loading changes the document and needs an open transaction. An empty name, a
  /// missing file or a failed load throws rather than returning null.
  /// </summary>
  public FamilySymbol LoadFamilySymbol(string familySymbolName)
  {
    if (string.IsNullOrEmpty(familySymbolName))
    {
      throw new ArgumentException("Family symbol name cannot be null or empty.");
    }

    // get the directory of the current executing assembly
    string assemblyPath = Assembly.GetExecutingAssembly().Location;
    string assemblyDirectory = System.IO.Path.GetDirectoryName(assemblyPath);

    string familyFilePath = assemblyDirectory + @"\assets\" + familySymbolName + ".rfa";

    if (!System.IO.File.Exists(familyFilePath))
    {
      throw new System.IO.FileNotFoundException("The family symbol file could not be found.", familyFilePath);
    }

    // load the family symbol.
    if (!m_doc.LoadFamilySymbol(familyFilePath, familySymbolName, new PanoFamilyLoadOptions(), out var symbol) || symbol == null)
    {
      throw new InvalidOperationException("The family symbol file is invalid or cannot be loaded.");
    }

    return symbol;
  }

  /// <summary>
  /// Appends " 2", " 3" and so on until the name is free, then adds it to existingNames so repeated
  /// calls stay distinct. For example, "View" with {"View", "View 2"} gives "View 3".
  /// </summary>
  public static string CreateUniqueName(string defaultName, HashSet<string> existingNames)
  {
    var count = 1;
    var uniqueName = defaultName;
    while (existingNames.Contains(uniqueName))
    {
      count++;
      uniqueName = $"{defaultName} {count}";
    }
    existingNames.Add(uniqueName);
    return uniqueName;
  }
}

public static class ViewUtils
{
  /// <summary>
  /// Returns null when no open window shows the view.
  /// </summary>
  public static UIView GetCorrespondingUIView(UIDocument uiDoc, ElementId viewId)
  {
    UIView view = null;

    var UiViews = uiDoc.GetOpenUIViews();

    foreach (var UiView in UiViews)
    {
      if (UiView.ViewId == viewId)
      {
        view = UiView;
        break;
      }
    }

    return view;
  }
}

public static class BoundingBoxXyzExtensionMethods
{
  /// <summary>
  /// Min starts at +double.MaxValue and Max at -double.MaxValue, so the first ExpandToContain sets
  /// both corners to that point.
  /// </summary>
  public static void Clear(this BoundingBoxXYZ bb)
  {
    var xyzMaxValue = double.MaxValue;
    bb.Min = new XYZ(xyzMaxValue, xyzMaxValue, xyzMaxValue);
    bb.Max = -bb.Min;
  }

  public static void ExpandToContain(this BoundingBoxXYZ bb, XYZ p)
  {
    bb.Min = new XYZ(Math.Min(bb.Min.X, p.X), Math.Min(bb.Min.Y, p.Y), Math.Min(bb.Min.Z, p.Z));
    bb.Max = new XYZ(Math.Max(bb.Max.X, p.X), Math.Max(bb.Max.Y, p.Y), Math.Max(bb.Max.Z, p.Z));
  }

  /// <summary>
  /// An empty sequence makes Min throw InvalidOperationException.
  /// </summary>
  public static void ExpandToContain(this BoundingBoxXYZ bb, IEnumerable<XYZ> pts)
  {
    bb.ExpandToContain(new XYZ(pts.Min(p => p.X), pts.Min(p => p.Y), pts.Min(p => p.Z)));
    bb.ExpandToContain(new XYZ(pts.Max(p => p.X), pts.Max(p => p.Y), pts.Max(p => p.Z)));
  }

  public static void ExpandToContain(this BoundingBoxXYZ bb, BoundingBoxXYZ other)
  {
    bb.ExpandToContain(other.Min);
    bb.ExpandToContain(other.Max);
  }
}

public static class TransformUtils
{
  public struct DecomposedTransform
  {
    public DecomposedTransform(XYZ translation, (XYZ axis, double angle) rotation, double scale)
    {
      Translation = translation;
      Rotation = rotation;
      Scale = scale;
    }

    public XYZ Translation { get; set; }
    public (XYZ axis, double angle) Rotation { get; set; }
    public double Scale { get; set; }
  }

  /// <summary>
  /// Scale and Origin are copied directly, and the basis vectors are normalized so that the
  /// rotation matrix carries no scale.
  /// </summary>
  public static DecomposedTransform DecomposeTransform(Autodesk.Revit.DB.Transform transform)
  {
    var decomposition = new DecomposedTransform();

    decomposition.Scale = transform.Scale;
    decomposition.Translation = transform.Origin;

    var basisX = transform.BasisX;
    var basisY = transform.BasisY;
    var basisZ = transform.BasisZ;

    basisX = basisX.Normalize();
    basisY = basisY.Normalize();
    basisZ = basisZ.Normalize();

    var rotationMatrix = new double[,]
    {
      { basisX.X, basisY.X, basisZ.X },
      { basisX.Y, basisY.Y, basisZ.Y },
      { basisX.Z, basisY.Z, basisZ.Z }
    };

    var trace = rotationMatrix[0, 0] + rotationMatrix[1, 1] + rotationMatrix[2, 2];
    // Uses trace = 1 + 2cos(angle); clamping stops rounding just past ±1 from turning Acos into
    // NaN. For example, 90° about Z has basis X = (0,1,0) and Y = (-1,0,0), a trace of 1 and an
    // angle of π/2.
    var angle = Math.Acos(Math.Clamp((trace - 1) / 2, -1, 1));

    var sinAngle = Math.Sin(angle);
    // A near-zero sine with a small angle means no rotation, which is reported as angle 0 about
    // the X axis.
    if (Math.Abs(sinAngle) < 1e-6 && angle < Math.PI / 2)
    {
      decomposition.Rotation = (XYZ.BasisX, 0);
    }
    else if (Math.Abs(sinAngle) < 1e-6)
    {
      // half turn: R + I = 2 axis axis^T, so its longest column lies along the axis
      var columns = new[]
      {
        new XYZ(rotationMatrix[0, 0] + 1, rotationMatrix[1, 0], rotationMatrix[2, 0]),
        new XYZ(rotationMatrix[0, 1], rotationMatrix[1, 1] + 1, rotationMatrix[2, 1]),
        new XYZ(rotationMatrix[0, 2], rotationMatrix[1, 2], rotationMatrix[2, 2] + 1)
      };
      decomposition.Rotation = (columns.OrderBy(c => c.GetLength()).Last().Normalize(), angle);
    }
    else
    {
      // Reads the axis from the antisymmetric part of the matrix. For the 90° Z example, z = (1 −
      // (−1))/2 = 1, so the axis is (0,0,1).
      var x = (rotationMatrix[2, 1] - rotationMatrix[1, 2]) / (2 * sinAngle);
      var y = (rotationMatrix[0, 2] - rotationMatrix[2, 0]) / (2 * sinAngle);
      var z = (rotationMatrix[1, 0] - rotationMatrix[0, 1]) / (2 * sinAngle);
      var axis = new XYZ(x, y, z);

      decomposition.Rotation = (axis, angle);
    }

    return decomposition;
  }
}
