using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using Autodesk.Revit.Attributes;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using CLI;
using Logging;

namespace PointStreamRevit;

/// <summary>
/// "Insert Mesh" (experimental): an OBJ mesh becomes the mesh the quality analysis of the active view measures the points'
/// distances to (as UpdateAnalysisCmd makes one of the selected elements).
/// </summary>
[Transaction(TransactionMode.Manual)]
public class InsertMeshCmd : IExternalCommand
{
    /// <summary>
    /// Fails unless the active view is drawn by a PointCloudRenderer of this document. The mesh
    /// read here replaces any mesh that renderer already measures distances to.
    /// </summary>
    public Result Execute(ExternalCommandData commandData, ref string message, ElementSet elements)
    {
        try
        {
            UIDocument uiDoc = commandData.Application.ActiveUIDocument;
            Document doc = uiDoc.Document;
            if (!PointStreamApp.Instance.m_docData.TryGetValue(doc, out var docData)
                || docData.m_viewRendererCollection.m_viewRendererDict.GetValueOrDefault(doc.ActiveView.Id)?.m_renderer is not PointCloudRenderer pcr)
            {
                message = "The active view shows no Quabevel point clouds.";
                return Result.Failed;
            }

            var dialog = new Microsoft.Win32.OpenFileDialog { Title = "Insert an OBJ mesh", Filter = "OBJ mesh (*.obj)|*.obj" };
            if (dialog.ShowDialog() != true)
                return Result.Cancelled;

            // A number that does not parse throws here; the catch below logs it and the command
            // returns Failed.
            TriangleMesh mesh = ReadObj(dialog.FileName);
            if (mesh.numTriangles() == 0)
            {
                message = "The file holds no triangles.";
                return Result.Failed;
            }

            pcr.setMeshForDistanceColorization(mesh);
            uiDoc.RefreshActiveView();
            return Result.Succeeded;
        }
        catch (Exception ex)
        {
            LoggingSentry.CaptureExceptionAndMessage(ex);
            return Result.Failed;
        }
    }

    /// <summary>
    /// The vertices (v, in metres of the project) and faces (f, each polygon as a fan of triangles) of an OBJ file.
    /// </summary>
    internal static TriangleMesh ReadObj(string path)
    {
        var coordinates = new List<float>();
        var indices = new List<int>();
        foreach (string line in File.ReadLines(path))
        {
            // A null separator splits on any whitespace, and RemoveEmptyEntries drops runs of
            // blanks, so a blank line yields no parts and is skipped.
            string[] parts = line.Split((char[])null, StringSplitOptions.RemoveEmptyEntries);
            // Only the first three numbers count, so any fourth value on the line is ignored.
            // Vertex lines with fewer than three numbers are skipped.
            if (parts.Length >= 4 && parts[0] == "v")
            {
                coordinates.AddRange(parts.Skip(1).Take(3).Select(p => float.Parse(p, CultureInfo.InvariantCulture)));
            }
            else if (parts.Length >= 4 && parts[0] == "f")
            {
                // "i", "i/t", "i//n" or "i/t/n", counted from 1; negative indices count back from the last vertex read
                int[] face = parts.Skip(1)
                    .Select(p => int.Parse(p.Split('/')[0], CultureInfo.InvariantCulture))
                    .Select(i => i < 0 ? coordinates.Count / 3 + i : i - 1)
                    .ToArray();
                // Indices are resolved against the vertices read so far: after 10 vertices, "-1"
                // is 9 and "1" is 0. The fan turns a quad 0 1 2 3 into (0,1,2) and (0,2,3), so n
                // vertices give n-2 triangles.
                for (int i = 1; i + 1 < face.Length; i++)
                    indices.AddRange(new[] { face[0], face[i], face[i + 1] });
            }
        }
        // Coordinates hold x, y, z per vertex, and indices hold three zero-based entries per
        // triangle.
        return new TriangleMesh(coordinates.ToArray(), indices.ToArray());
    }
}
