using System;
using CLI;
using NUnit.Framework;

namespace Quabevel.Tests.CliEngine
{
    public class MathTests
    {
        [Test]
        public void RotateAxisAngle_TurnsByTheRightHandRule_AboutAnAxisOfAnyLength()
        {
            Vector3 turned = Vector3.RotateAxisAngle(Vector3.UnitX, new Vector3(0, 0, 2), Math.PI / 2);
            Assert.That((turned - Vector3.UnitY).Length(), Is.LessThan(1e-12));
            Assert.That((Vector3.RotateAxisAngle(Vector3.UnitZ, Vector3.UnitZ, 1.0) - Vector3.UnitZ).Length(), Is.LessThan(1e-12));
        }

        [Test]
        public void BoundingBox_InsideCountsItsBorders_CenterAndSizes()
        {
            var box = new BoundingBox(new Vector3(0, 0, 0), new Vector3(2, 4, 6));
            Assert.That(box.inside(new Vector3(0, 4, 3)), Is.True);
            Assert.That(box.inside(new Vector3(1, 4.001, 3)), Is.False);
            Assert.That((box.center(), box.sizes()), Is.EqualTo((new Vector3(1, 2, 3), new Vector3(2, 4, 6))));
        }

        [Test]
        public void Matrix44_Identity_IsRowMajorWithTranslationColumnZero()
        {
            Matrix44 m = Matrix44.Identity;
            Assert.That(new[] { m.m00, m.m11, m.m22, m.m33, m.m03, m.m13, m.m23, m.m30 }, Is.EqualTo(new double[] { 1, 1, 1, 1, 0, 0, 0, 0 }));
        }
    }
}
