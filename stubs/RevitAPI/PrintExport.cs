// Stands in for the Revit API (RevitAPI.dll): print settings and the active PDF export settings.
namespace Autodesk.Revit.DB
{
    public enum RasterQualityType
    {
        Low,
        Medium,
        High,
        Presentation,
    }

    public class PrintParameters
    {
        public RasterQualityType RasterQuality { get; set; } = RasterQualityType.High;
    }

    public interface IPrintSetting
    {
        PrintParameters PrintParameters { get; }
    }

    /// <summary>The print setting of the session, not stored in the document.</summary>
    internal class InSessionPrintSetting : IPrintSetting
    {
        public PrintParameters PrintParameters { get; } = new PrintParameters();
    }

    public class PrintSetup
    {
        public IPrintSetting CurrentPrintSetting { get; set; } = new InSessionPrintSetting();
    }

    public class PrintManager
    {
        public PrintSetup PrintSetup { get; } = new PrintSetup();
    }

    public enum ImportExportFileFormat
    {
        Image,
        PDF,
    }

    public enum PDFExportQualityType
    {
        DPI72,
        DPI144,
        DPI300,
        DPI600,
        DPI1200,
        DPI2400,
        DPI3600,
        DPI4000,
    }

    public class PDFExportOptions
    {
        public PDFExportQualityType ExportQuality { get; set; }
    }

    /// <summary>Named PDF export settings kept in the document.</summary>
    public class ExportPDFSettings : Element
    {
        private readonly PDFExportOptions m_options;

        internal ExportPDFSettings(Document document, string name, PDFExportOptions options) : base(document, name, null)
        {
            m_options = options;
        }

        /// <summary>The active predefined settings, or null if none is active.</summary>
        public static ExportPDFSettings GetActivePredefinedSettings(Document document) => document.ActivePDFExportSettings;

        public PDFExportOptions GetOptions() => new PDFExportOptions { ExportQuality = m_options.ExportQuality };
    }
}
