// Stands in for the Revit API (RevitAPI.dll): element geometry as triangle meshes (solids of triangulated faces, instances).
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace Autodesk.Revit.DB
{
    public abstract class GeometryObject
    {
        internal abstract GeometryObject Transformed(Transform transform);
    }

    public class GeometryElement : GeometryObject, IEnumerable<GeometryObject>
    {
        private readonly List<GeometryObject> m_objects;

        internal GeometryElement(IEnumerable<GeometryObject> objects)
        {
            m_objects = objects.ToList();
        }

        public IEnumerator<GeometryObject> GetEnumerator() => m_objects.GetEnumerator();

        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();

        internal override GeometryObject Transformed(Transform transform) =>
            new GeometryElement(m_objects.Select(o => o.Transformed(transform)));
    }

    public enum DistributionOfNormals
    {
        OnEachFacet,
    }

    /// <summary>Triangles over a vertex list; one normal per triangle.</summary>
    public class Mesh : GeometryObject
    {
        private readonly List<XYZ> m_vertices;
        private readonly List<int> m_indices;

        internal Mesh(IEnumerable<XYZ> vertices, IEnumerable<int> triangleIndices)
        {
            m_vertices = vertices.ToList();
            m_indices = triangleIndices.ToList();
        }

        public IList<XYZ> Vertices => m_vertices.AsReadOnly();
        public int NumTriangles => m_indices.Count / 3;
        /// <summary>
        /// This stub always reports OnEachFacet with one computed normal per triangle, whereas
        /// Revit meshes may also report AtEachPoint or OnePerFace.
        /// </summary>
        public DistributionOfNormals DistributionOfNormals => DistributionOfNormals.OnEachFacet;
        public int NumberOfNormals => NumTriangles;

        public MeshTriangle get_Triangle(int index) => new MeshTriangle(m_indices.GetRange(3 * index, 3));

        public IList<XYZ> GetNormals() => Enumerable.Range(0, NumTriangles).Select(t =>
        {
            XYZ a = m_vertices[m_indices[3 * t]], b = m_vertices[m_indices[3 * t + 1]], c = m_vertices[m_indices[3 * t + 2]];
            return (b - a).CrossProduct(c - a).Normalize();
        }).ToList();

        internal override GeometryObject Transformed(Transform transform) => new Mesh(m_vertices.Select(transform.OfPoint), m_indices);
    }

    public class MeshTriangle
    {
        private readonly List<int> m_indices;

        internal MeshTriangle(List<int> indices)
        {
            m_indices = indices;
        }

        /// <summary>The index of the triangle's vertex (0, 1 or 2) in the mesh's vertex list.</summary>
        public uint get_Index(int idx) => (uint)m_indices[idx];
    }

    public class Face
    {
        private readonly Mesh m_mesh;

        internal Face(Mesh mesh)
        {
            m_mesh = mesh;
        }

        /// <summary>The stand-in's faces are their own triangulation, oriented as their surfaces.</summary>
        public bool OrientationMatchesSurfaceOrientation => true;

        /// <summary>
        /// This stub hands back the face's stored mesh itself, exact, rather than a tessellation
        /// approximating the surface as Revit makes.
        /// </summary>
        public Mesh Triangulate() => m_mesh;
    }

    public class FaceArray : IEnumerable
    {
        private readonly List<Face> m_faces;

        internal FaceArray(IEnumerable<Face> faces)
        {
            m_faces = faces.ToList();
        }

        public int Size => m_faces.Count;

        public IEnumerator GetEnumerator() => m_faces.GetEnumerator();
    }

    public class Solid : GeometryObject
    {
        internal Solid(IEnumerable<Mesh> faceMeshes)
        {
            Faces = new FaceArray(faceMeshes.Select(m => new Face(m)));
        }

        public FaceArray Faces { get; }

        internal override GeometryObject Transformed(Transform transform) =>
            new Solid(Faces.Cast<Face>().Select(f => (Mesh)f.Triangulate().Transformed(transform)));
    }

    /// <summary>Geometry placed by a transform; GetInstanceGeometry gives it in model coordinates.</summary>
    public class GeometryInstance : GeometryObject
    {
        private readonly GeometryElement m_symbolGeometry;
        private readonly Transform m_transform;

        internal GeometryInstance(GeometryElement symbolGeometry, Transform transform)
        {
            m_symbolGeometry = symbolGeometry;
            m_transform = transform;
        }

        public GeometryElement GetInstanceGeometry() => (GeometryElement)m_symbolGeometry.Transformed(m_transform);

        internal override GeometryObject Transformed(Transform transform) => new GeometryInstance(m_symbolGeometry, transform * m_transform);
    }
}
