/*
 * Holds the camera, point-size and colouring settings for rendering a point cloud. It also has a
 * point filter that lets every point through, and a named snapshot of those settings.
 * ViewParameters is a mutable struct: its constructor fills every field and Default supplies a
 * starting camera. The toggle and Reset methods change the instance in place, and the toggles
 * return the new state. NamedView pairs a name, description and Guid with a copy of one
 * ViewParameters value.
 */
using System;
using System.Runtime.InteropServices;
using System.Numerics;
using CLI;
using Vector3 = CLI.Vector3;

namespace RenderApp
{
    public class AllPointsFilter : IPointFilter
    {
        /// <summary>
        /// Every cell gets Undecided, so no bounding box is accepted or rejected as a whole.
        /// </summary>
        CellTestResult IPointFilter.TestCell(BoundingBox box)
        {
            return CellTestResult.Undecided;
        }

        bool IPointFilter.TestPoint(Vector3 pos)
        {
            // Every position passes, whatever its coordinates.
            return true;
        }
    }

    public struct ViewParameters
    {
        public Matrix4x4 ModelMatrix;

        /// <summary>
        /// Offset from the eye to Target, since Eye subtracts it, so its length is the distance
        /// from camera to target.
        /// </summary>
        public Vector3 ViewDir;
        public Vector3 Target;
        public Vector3 UpDir;

        public float FovY;
        public float VerticalExtent;

        public float ZNear;
        public float ZFar;

        public float PointSizeOrthographic;
        public float PointSizePerspective;
        public float MaxPointSize;


        public Projection ProjectionMode;

        // Toggles
        public bool ShowBoundingBoxes;
        public float Scale;
        public float Brightness;
        public float Contrast;

        public RenderMode RenderMode;

        public ColorMap ColorMap;
        public Vector3 ColorStart;
        public Vector3 ColorEnd;

        // In world coordinates.
        public float OffsetX, OffsetY;

        /// <summary>
        /// With these arguments Eye is (0,0,0) minus (-10,-10,-10), that is (10,10,10), looking
        /// toward the origin with Z as up.
        /// </summary>
        public static ViewParameters Default => new(
            new Vector3(-10, -10, -10),
            new Vector3(0, 0, 0),
            new Vector3(0, 0, 1),
            fovY: 50.0f,
            zNear: 0.01f,
            zFar: 1000.0f,
            pointSizeOrthographic: 0.001f,
            pointSizePerspective: 0.01f,
            maxPointSize: 6.0f,
            brightness: 0.0f,
            contrast: 1.0f);

        public ViewParameters(
            Vector3 viewDir,
            Vector3 target,
            Vector3 upDir,
            float fovY,
            float zNear,
            float zFar,
            float pointSizeOrthographic,
            float pointSizePerspective,
            float maxPointSize,
            float brightness,
            float contrast)
        {
            // Model.
            ModelMatrix = Matrix4x4.Identity;

            // Camera.
            ViewDir = viewDir;
            Target = target;
            UpDir = upDir;
            ZNear = zNear;
            ZFar = zFar;

            // Point clouds.
            PointSizeOrthographic = pointSizeOrthographic;
            PointSizePerspective = pointSizePerspective;

            FovY = fovY;
            // Fixed at 12, and the projection is fixed to Perspective, whatever arguments are
            // passed.
            VerticalExtent = 12.0f;
            ProjectionMode = Projection.Perspective;

            // Toggles.
            ShowBoundingBoxes = false;
            Scale = 1.0f;

            MaxPointSize = maxPointSize;
            Brightness = brightness;
            Contrast = contrast;


            RenderMode = RenderMode.RGB;
            ColorMap = ColorMap.Viridis;
            ColorStart = Vector3.Zero;
            ColorEnd = Vector3.One;

            OffsetX = 0;
            OffsetY = 0;
        }

        public Projection ToggleProjection()
        {
            // Any mode other than Orthographic becomes Orthographic.
            ProjectionMode = ProjectionMode == Projection.Orthographic ? Projection.Perspective : Projection.Orthographic;
            return ProjectionMode;
        }

        public ColorMap ToggleColorMap()
        {
            // Steps to the next enum value and wraps back to Viridis on reaching the Num sentinel,
            // so Num is never returned.
            ColorMap++;
            if (ColorMap == ColorMap.Num)
                ColorMap = ColorMap.Viridis;
            return ColorMap;
        }

        public Vector3 Eye()
        {
            return Target - ViewDir;
        }

        /// <summary>
        /// Only camera, clip planes, brightness and contrast change, while projection, scale,
        /// colours, point sizes and offsets keep their values. ZFar becomes 2000, not the 1000 that
        /// Default uses.
        /// </summary>
        public void Reset(Vector3 viewDir, Vector3 target, Vector3 upDir)
        {
            ViewDir = viewDir;
            Target = target;
            UpDir = upDir;
            FovY = 50.0f;
            ZNear = 0.01f;
            ZFar = 2000.0f;
            Brightness = 0.0f;
            Contrast = 1.0f;
        }
    }

    public struct NamedView
    {
        public string Name { get; set; }
        public string Description { get; set; }
        public Guid Id { get; set; }
        /// <summary>
        /// Reading this property yields a copy of the struct, so calling a toggle or Reset through
        /// it changes only that copy; read it, change it, then assign it back.
        /// </summary>
        public ViewParameters ViewParameters { get; set; }

        public NamedView(string name, string description, Guid guid, ViewParameters viewParameters)
        {
            Name = name;
            Description = description;
            Id = guid;
            this.ViewParameters = viewParameters;
        }
    }
}
