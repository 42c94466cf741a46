/*
 * Replaces the mesh used for distance-to-mesh colouring with one built from the selected elements.
 * Execute has the nested Tessellator turn the selection's geometry into one indexed triangle mesh,
 * rejects an empty result, and gives the mesh to the active view's PointCloudRenderer. Tessellator
 * walks each element's geometry and recurses into nested instances. It appends every triangle to
 * shared vertex and index lists, which are then packed into flat arrays. ToggleAnalysisCmd also
 * uses Tessellator to build its first mesh.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using Autodesk.Revit.Attributes;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using CLI;
using Logging;
using Point = CLI.Point;
using Transform = Autodesk.Revit.DB.Transform;

namespace PointStreamRevit;

[Transaction(TransactionMode.Manual)]
internal class UpdateAnalysisCmd : IExternalCommand
{
  public Result Execute(ExternalCommandData commandData, ref string message, ElementSet elements)
  {
    try
    {
      var uidoc = commandData.Application.ActiveUIDocument;
      var doc = uidoc?.Document;
      if (doc == null)
      {
        message = "No active document found.";
        return Result.Failed;
      }

      var tessellator = new Tessellator();
      var mesh = tessellator.TessellateSelection(uidoc);
      // An empty selection, or one with no solids or meshes, gives zero vertices and stops here,
      // before any renderer lookup.
      if (mesh == null || mesh.numVertices() == 0 || mesh.numTriangles() == 0)
      {
        message = "No valid mesh could be created from the selected elements.";
        return Result.Failed;
      }

      if (!PointStreamApp.Instance.m_docData.TryGetValue(doc, out var docData)) return Result.Failed;
      var renderer = docData.m_viewRendererCollection.m_viewRendererDict.GetValueOrDefault(doc.ActiveView.Id)?.m_renderer;
      if (renderer == null) return Result.Failed;
      if (renderer is not PointCloudRenderer) return Result.Failed;
      var pcr = renderer as PointCloudRenderer;
      // Unlike ToggleAnalysisCmd, this always replaces any existing mesh.
      pcr.setMeshForDistanceColorization(mesh);

      return Result.Succeeded;
    }
    catch (Exception ex)
    {
      LoggingSentry.CaptureExceptionAndMessage(ex);
      return Result.Failed;
    }
  }

  /// <summary>
  /// Each group of three entries in _indices names the corners of one triangle by their positions
  /// in _vertices.
  /// </summary>
  internal class Tessellator
  {
    public int TriangleCount { get; set; } = 0;

    private List<XYZ> _vertices;
    private List<int> _indices;

    public Tessellator()
    {
      _vertices = new List<XYZ>();
      _indices = new List<int>();
    }

    public TriangleMesh TessellateSelection(UIDocument uidoc)
    {
      // Retrieve the active document and the current selection
      var doc = uidoc.Document;
      var selection = uidoc.Selection;
      ICollection<ElementId> selectedIds = selection.GetElementIds();

      // Setup geometry options
      var opts = new Options
      {
        ComputeReferences = true,
        DetailLevel = ViewDetailLevel.Fine,
        IncludeNonVisibleObjects = false
      };

      TriangleCount = 0;

      var sw = new Stopwatch();
      sw.Start();

      foreach (var id in selectedIds)
      {
        var elem = doc.GetElement(id);
        // With fine detail and non-visible objects excluded, an element that has no geometry under
        // these options returns null and is skipped.
        var geomElem = elem.get_Geometry(opts);
        if (geomElem == null) continue;

        // Process top‑level geometry
        foreach (var geomObj in geomElem)
          ProcessGeometryObject(geomObj);
      }
      
      sw.Stop();

      // Each vertex becomes three consecutive floats x, y, z, so vertex k occupies [3k..3k+2],
      // which matches the vertex positions used by the indices.
      TriangleMesh mesh = new TriangleMesh(_vertices.Select(p => p.ToVector3()).SelectMany(p => new float[] { (float)p.X, (float)p.Y, (float)p.Z }).ToArray(),_indices.ToArray());

      return mesh;
    }

    /// <summary>
    ///   Recursively process a GeometryObject
    /// </summary>
    private void ProcessGeometryObject(GeometryObject geomObj)
    {
      // Case 1: Solids - typical for FamilyInstances
      if (geomObj is Solid solid && solid.Faces.Size > 0)
      {
        foreach (Face face in solid.Faces)
        {
          // Each face is triangulated separately and appended with its own vertices, so vertices
          // on edges shared between faces appear more than once.
          var faceMesh = face.Triangulate();
          if (faceMesh == null) continue; // not triangulatable

          bool orientationMatches = face.OrientationMatchesSurfaceOrientation;
          AddMesh(faceMesh, orientationMatches);
        }

        return;
      }

      // Case 2: Direct Mesh objects
      if (geomObj is Mesh mesh)
      {
        AddMesh(mesh);
        return;
      }

      // Case 3: GeometryInstance - nested geometry, e.g., nested embedded family or complex geometry
      if (geomObj is GeometryInstance gi)
      {
        // GetInstanceGeometry returns nested geometry already placed by the instance transform, so
        // it needs no extra transform here. Solids without faces, curves and other objects fall
        // through all three cases and are ignored.
        var instanceGeom = gi.GetInstanceGeometry();
        foreach (var nestedGeomObj in instanceGeom)
          ProcessGeometryObject(nestedGeomObj); // recursion handles nested solids or meshes
      }
    }

    private void AddMesh(Mesh mesh, bool orientationMatches = true)
    {
      DistributionOfNormals distributionOfNormals = mesh.DistributionOfNormals;
      int numberOfNormals = mesh.NumberOfNormals;
      var normals = mesh.GetNormals();
      IList<XYZ> vertices = mesh.Vertices;
      int numTriangles = mesh.NumTriangles;

      // The count of already stored vertices offsets this mesh's local indices. For example, with
      // 8 vertices stored, local triangle (0,1,2) is stored as (8,9,10).
      var numVertices = _vertices.Count;
      var numIndices = _indices.Count;
      
      _vertices.AddRange(mesh.Vertices);
      for (var i = 0; i < numTriangles; i++)
      {
        MeshTriangle triangle = mesh.get_Triangle(i);

        _indices.Add(numVertices + (int)triangle.get_Index(0));
        _indices.Add(numVertices + (int)triangle.get_Index(1));
        _indices.Add(numVertices + (int)triangle.get_Index(2));
        
        TriangleCount++;
      }
    }
  }
}
