using NUnit.Framework;
using Quabevel;

namespace Quabevel.Tests
{
    /// <summary>The product is set once per process, as the Revit add-in sets it at start-up.</summary>
    [SetUpFixture]
    public class TestSetup
    {
        /// <summary>
        /// Runs once before every fixture in Quabevel.Tests and its sub-namespaces. SetProduct
        /// refuses a second call, so no test may set the product again.
        /// </summary>
        [OneTimeSetUp]
        public void SetProduct() => EnvConfig.SetProduct(EnvConfig.ProductType.QuabevelForRevit);
    }
}
