using System;
using CLI;
using NUnit.Framework;

namespace Quabevel.Tests.CliEngine
{
    /// <summary>The licence server cannot be had: the stand-in refuses every call, and never throws.</summary>
    public class LicenceTests
    {
        [Test]
        public void EveryCheckRefuses()
        {
            var licence = new QuabevelForRevitLicenseCheck();
            var info = new ProductInfo();
            bool offline = true;

            Assert.That(licence.check(), Is.Not.EqualTo(LicenseCheckResult.OK));
            Assert.That(licence.check(), Is.Not.EqualTo(LicenseCheckResult.OK));
            Assert.That(licence.licenseState(out _, out _, out _, out _, out _, out _, out _), Is.Not.EqualTo(LicenseCheckResult.OK));
            Assert.That(licence.isOfflineActivated(ref offline), Is.Not.EqualTo(LicenseCheckResult.OK));
            Assert.That(licence.id(out string email, out _), Is.Not.EqualTo(LicenseCheckResult.OK));
            Assert.That(licence.latestVersion(ref info, "release", "win64"), Is.Not.EqualTo(LicenseCheckResult.OK));
            Assert.That(licence.deactivateLicense(), Is.Not.EqualTo(LicenseCheckResult.OK));
            Assert.That((email, offline, licence.Trial), Is.EqualTo(("", false, false)));
            Assert.That(new Version(licence.CurrentVersion), Is.Not.Null);
        }

        [TestCase("user@example.com", "correct horse battery staple")]
        [TestCase("", "")]
        public void ActivationIsRefused(string email, string password)
        {
            var licence = new QuabevelForRevitLicenseCheck();

            Assert.That(licence.activateLicense(email, password), Is.Not.EqualTo(LicenseCheckResult.OK));
            Assert.That(licence.check(), Is.Not.EqualTo(LicenseCheckResult.OK));
        }
    }
}
