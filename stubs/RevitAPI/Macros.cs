// Stands in for the Revit API (RevitAPI.dll), namespace Autodesk.Revit.DB.Macros.
// The add-in imports the namespace (PointStreamApp.Documents.cs) and uses nothing of it; this type only makes it exist.
namespace Autodesk.Revit.DB.Macros
{
    internal static class NamespaceMarker
    {
    }
}
