/*
 * Checks RenderApp's ViewParameters camera state: its default values, what Reset overwrites and
 * what it keeps, the projection and colour map toggles, and a JSON round trip of a NamedView
 * holding it. Each test starts from a fresh ViewParameters.Default. The values are compared as
 * exact floats, so changing a default or Reset's results means changing the numbers here.
 */
using System;
using System.Collections.Generic;
using System.Numerics;
using CLI;
using Newtonsoft.Json;
using NUnit.Framework;
using RenderApp;
using Vector3 = CLI.Vector3;

namespace Quabevel.Tests
{
    // RenderApp's camera state (Render.cs) and its JSON in the named-views file.
    public class ViewParametersTests
    {
        [Test]
        public void Default_LooksFromMinusTenAtTheOrigin_InPerspective()
        {
            var v = ViewParameters.Default;

            Assert.That(v.Eye(), Is.EqualTo(new Vector3(10, 10, 10)));
            Assert.That(v.UpDir, Is.EqualTo(new Vector3(0, 0, 1)));
            Assert.That(v.ProjectionMode, Is.EqualTo(Projection.Perspective));
            // The tuple compares field of view, near and far planes, brightness and contrast in
            // one assertion; ZFar is 1000 here but 2000 after Reset.
            Assert.That((v.FovY, v.ZNear, v.ZFar, v.Brightness, v.Contrast), Is.EqualTo((50.0f, 0.01f, 1000.0f, 0.0f, 1.0f)));
            Assert.That(v.ModelMatrix, Is.EqualTo(Matrix4x4.Identity));
            Assert.That(v.ColorMap, Is.EqualTo(ColorMap.Viridis));
        }

        [Test]
        public void Reset_SetsTheCameraAndLensAndImage_KeepsProjectionPointSizesAndModel()
        {
            var v = ViewParameters.Default;
            // Every value set here differs from the default, so the assertions below can tell
            // which values Reset overwrites and which it leaves.
            v.FovY = 20; v.ZFar = 5; v.Brightness = 0.3f; v.Contrast = 2;
            v.ToggleProjection();
            v.PointSizePerspective = 0.5f;
            v.ModelMatrix = Matrix4x4.CreateRotationZ(1);

            v.Reset(new Vector3(1, 2, 3), new Vector3(4, 5, 6), new Vector3(0, 1, 0));

            // The expected eye (3, 3, 3) is (4, 5, 6) minus (1, 2, 3), the second Reset argument
            // less the first.
            Assert.That(v.Eye(), Is.EqualTo(new Vector3(3, 3, 3)));
            Assert.That(v.UpDir, Is.EqualTo(new Vector3(0, 1, 0)));
            Assert.That((v.FovY, v.ZNear, v.ZFar, v.Brightness, v.Contrast), Is.EqualTo((50.0f, 0.01f, 2000.0f, 0.0f, 1.0f)));
            // Projection, perspective point size and model matrix keep the values set above
            // through Reset.
            Assert.That(v.ProjectionMode, Is.EqualTo(Projection.Orthographic));
            Assert.That(v.PointSizePerspective, Is.EqualTo(0.5f));
            Assert.That(v.ModelMatrix, Is.EqualTo(Matrix4x4.CreateRotationZ(1)));
        }

        [Test]
        public void ToggleProjection_SwitchesBetweenPerspectiveAndOrthographic()
        {
            var v = ViewParameters.Default;

            Assert.That(v.ToggleProjection(), Is.EqualTo(Projection.Orthographic));
            Assert.That(v.ProjectionMode, Is.EqualTo(Projection.Orthographic));
            Assert.That(v.ToggleProjection(), Is.EqualTo(Projection.Perspective));
        }

        [Test]
        public void ToggleColorMap_StepsThroughEveryMap_AndWrapsToViridisBeforeNum()
        {
            var v = ViewParameters.Default;
            var seen = new List<ColorMap>();
            // The loop toggles once for each map from Viridis up to, but not including, Num, so
            // starting on Viridis the last toggle must land back on it, and uniqueness means no
            // map comes up twice in one lap.
            for (int i = (int)ColorMap.Viridis; i < (int)ColorMap.Num; i++)
                seen.Add(v.ToggleColorMap());

            Assert.That(seen[^1], Is.EqualTo(ColorMap.Viridis));
            Assert.That(seen, Does.Not.Contain(ColorMap.Num));
            Assert.That(seen, Is.Unique);
        }

        [Test]
        public void NamedView_ReadsBackFromItsJson()
        {
            var view = ViewParameters.Default;
            // Fractional, mixed-sign coordinates, the toggled projection and colour map, a
            // non-trivial rotation, the flag and the colour all differ from the default, so a
            // field the JSON drops shows up as inequality.
            view.Reset(new Vector3(-1.5, 2.25, -0.125), new Vector3(100.1, -200.2, 3.3), new Vector3(0, 0, 1));
            view.ToggleProjection();
            view.ToggleColorMap();
            view.ModelMatrix = Matrix4x4.CreateRotationZ((float)Math.PI / 18.0f);
            view.ShowBoundingBoxes = true;
            view.ColorStart = new Vector3(1, 2, 3);
            var named = new NamedView("", "", Guid.NewGuid(), view);

            Assert.That(JsonConvert.DeserializeObject<NamedView>(JsonConvert.SerializeObject(named)), Is.EqualTo(named));
        }
    }
}
