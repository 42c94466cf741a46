/*
 * Relies on TestSetup having set the product once for the process. Checks the product's name and
 * host, and that a second SetProduct throws and leaves the product unchanged.
 */
using System;
using NUnit.Framework;

namespace Quabevel.Tests
{
    public class EnvConfigTests
    {
        [Test]
        public void SetProduct_GivesNameAndHost_AndRefusesASecondCall()
        {
            Assert.That(EnvConfig.ProductName, Is.EqualTo("Quabevel for Revit"));
            Assert.That(EnvConfig.ProductHost, Is.EqualTo("Revit"));
            Assert.Throws<Exception>(() => EnvConfig.SetProduct(EnvConfig.ProductType.QstreamForRevit));
            Assert.That(EnvConfig.Product, Is.EqualTo(EnvConfig.ProductType.QuabevelForRevit));
        }
    }
}
