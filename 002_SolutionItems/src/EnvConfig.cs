/*
 * Holds process-wide configuration: fixed settings paths under the local application data folder,
 * and the current product identity, which SetProduct sets once. Until SetProduct runs,
 * ProductName, ProductHost and Product throw, so callers can check IsProductDefined first. The
 * settings folder name is the same whatever product is chosen.
 */
using System;
using System.IO;

namespace Quabevel
{
    public static class EnvConfig
    {
        public enum ProductType
        {
            Unknown = 0,
            QuabevelForRevit,
            QstreamForRevit,
            QuabevelForRhino,
            QuabevelTest,
            QuabevelProcessor,
            PointSharePlus
        };

        private static string _productName;
        private static string _productHost;
        private static ProductType _product = ProductType.Unknown;

        // This is where all settings will bet stored
        public static readonly string SettingsName = "QuabevelForRevit";
        /// <summary>
        /// Resolved once, when the class is first used. TaskItem and PerformanceStats build their
        /// file paths on it.
        /// </summary>
        public static readonly string SettingsBase = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), SettingsName);
        public static readonly string SettingsFilePath = Path.Combine(SettingsBase, "userconfig.json");

        public static string ProductName { get => _productName ?? throw new Exception("Product name not defined"); }
        public static string ProductHost { get => _productHost ?? throw new Exception("Product host name not defined"); }
        /// <summary>
        /// Unknown also marks the value as not yet set, so Product can never return Unknown.
        /// </summary>
        public static ProductType Product { get => _product == ProductType.Unknown ? throw new Exception("Product has not been defined") : _product; }

        public static bool IsProductDefined() { return _product != ProductType.Unknown; }
        public static void SetProduct(ProductType prod)
        {
            // The guard tests _productName, which every named case sets, so a second call after
            // any of those cases throws.
            if(_productName != null) // just a sanity check. SetProduct must only be called once!
                throw new Exception("Double call to SetProduct not allowed");
            _product = prod;
            switch (prod)
            {
                case ProductType.QuabevelForRevit:
                    _productName = "Quabevel for Revit";
                    _productHost = "Revit";
                    break;
                case ProductType.QstreamForRevit:
                    _productName = "QStream for Revit";
                    _productHost = "Revit";
                    break;
                case ProductType.QuabevelForRhino:
                    _productName = "Quabevel for Rhino";
                    _productHost = "Rhinoceros";
                    break;
                case ProductType.QuabevelTest:
                    _productName = "Quabevel internal Test";
                    _productHost = "TestHost";
                    break;
                case ProductType.QuabevelProcessor:
                    _productName = "Quabevel Convert";
                    // The host is empty rather than null, so ProductHost returns an empty string
                    // instead of throwing.
                    _productHost = "";
                    break;
                case ProductType.PointSharePlus:
                    _productName = "PointShare Plus";
                    _productHost = "";
                    break;
                // This throws after _product has been set to Unknown, so the state stays unset and
                // a later call with a real product still succeeds.
                case ProductType.Unknown:
                    throw new Exception("Attempt to set unknown product");
            }
        }
    }
}
