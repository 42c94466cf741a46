// Stands in for the Revit API (RevitAPI.dll): servers that draw into views (Autodesk.Revit.DB.DirectContext3D).
namespace Autodesk.Revit.DB.DirectContext3D
{
    /// <summary>A server of the DirectContext3D service: Revit asks it which views it draws and lets it draw each.</summary>
    public interface IDirectContext3DServer : Autodesk.Revit.DB.ExternalService.IExternalServer
    {
        string GetApplicationId();
        string GetSourceId();
        bool UsesHandles();
        bool CanExecute(View dBView);
        Outline GetBoundingBox(View dBView);
        bool UseInTransparentPass(View dBView);
        void RenderScene(View dBView, DisplayStyle displayStyle);
    }
}
