/*
 * Persists point cloud settings on a Revit element through extensible storage, writing two schemas
 * side by side. PointCloudData is the payload: only its path and a plain-array copy of its
 * transform go into the JSON, and LocalToReferenceTransform converts between that copy and a Revit
 * Transform on every access. StorePointCloudData writes the whole object as a JSON string under
 * the v2 schema and the bare path under the v1 schema. RetrievePointCloudData reads v2 first and
 * falls back to v1. Storing modifies the element, so Revit requires it to run inside an open
 * transaction.
 */
using Autodesk.Revit.DB.ExtensibleStorage;
using Autodesk.Revit.DB;
using System;
using System.Linq;

namespace PointStreamRevit;

/// <summary>
/// Array form of a Revit Transform that Newtonsoft.Json can serialize. Each array is read by index
/// 0 to 2 as X, Y and Z, so the getter in PointCloudData needs at least three entries in every
/// array.
/// </summary>
public class TransformSerializable
{
    public double[] Origin { get; set; }
    public double[] BasisX { get; set; }
    public double[] BasisY { get; set; }
    public double[] BasisZ { get; set; }
}

/// <summary>
/// Opt-in serialization writes only members marked JsonProperty, so the computed
/// LocalToReferenceTransform never appears in the JSON.
/// </summary>
[global::Newtonsoft.Json.JsonObject(global::Newtonsoft.Json.MemberSerialization.OptIn)]
public class PointCloudData
{
    /// <summary>
    /// Collects JSON properties with no matching member during deserialization and writes them back
    /// during serialization, so unknown entries survive a load-and-store round trip.
    /// </summary>
    [global::Newtonsoft.Json.JsonExtensionData]
    private global::System.Collections.Generic.Dictionary<string, global::Newtonsoft.Json.Linq.JToken> _additionalData;
    public PointCloudData()
    {
        PointCloudPath = String.Empty;
        LocalToReferenceTransformSerializable = null;
        _additionalData = new global::System.Collections.Generic.Dictionary<string, global::Newtonsoft.Json.Linq.JToken>();
    }

    [global::Newtonsoft.Json.JsonProperty]
    public string PointCloudPath { get; set; }

    [global::Newtonsoft.Json.JsonProperty]
    public TransformSerializable LocalToReferenceTransformSerializable { get; set; }

    /// <summary>
    /// Builds a new Transform from the stored arrays on every get, so changing the returned object
    /// leaves this instance untouched; assign it back to keep a change. For example, an Origin
    /// array of [1, 2, 3] gives an origin of (1, 2, 3), and the three bases are copied the same
    /// way.
    /// </summary>
    public Transform LocalToReferenceTransform
    {
        get
        {
            // A null copy gives a null Transform, which is what RetrievePointCloudData produces
            // for data recovered from the v1 schema.
            if (LocalToReferenceTransformSerializable == null)
                return null;

            var transform = Transform.Identity;
            transform.Origin = new XYZ(
                LocalToReferenceTransformSerializable.Origin[0],
                LocalToReferenceTransformSerializable.Origin[1],
                LocalToReferenceTransformSerializable.Origin[2]);

            transform.BasisX = new XYZ(
                LocalToReferenceTransformSerializable.BasisX[0],
                LocalToReferenceTransformSerializable.BasisX[1],
                LocalToReferenceTransformSerializable.BasisX[2]);

            transform.BasisY = new XYZ(
                LocalToReferenceTransformSerializable.BasisY[0],
                LocalToReferenceTransformSerializable.BasisY[1],
                LocalToReferenceTransformSerializable.BasisY[2]);

            transform.BasisZ = new XYZ(
                LocalToReferenceTransformSerializable.BasisZ[0],
                LocalToReferenceTransformSerializable.BasisZ[1],
                LocalToReferenceTransformSerializable.BasisZ[2]);

            return transform;
        }
        set
        {
            // A null value clears the stored copy. Otherwise every component is copied into fresh
            // arrays, so later edits to the passed Transform are not seen here.
            if (value == null)
                LocalToReferenceTransformSerializable = null;
            else
                LocalToReferenceTransformSerializable = new TransformSerializable
                {
                    Origin = new double[] {
                        value.Origin.X,
                        value.Origin.Y,
                        value.Origin.Z},

                    BasisX = new double[]
                    {
                        value.BasisX.X,
                        value.BasisX.Y,
                        value.BasisX.Z
                    },

                    BasisY = new double[]
                    {
                        value.BasisY.X,
                        value.BasisY.Y,
                        value.BasisY.Z
                    },

                    BasisZ = new double[]
                    {
                        value.BasisZ.X,
                        value.BasisZ.Y,
                        value.BasisZ.Z
                    }
                };
        }
    }
}

public class PointCloudPathStorage
{
    // Keep this! Needed for upgrading from a previous version.
    public static readonly string keyPointCloudPath = "PointCloudPath";

    public static readonly string keyPointCloudDataJson = "PointCloudData";
    // Keep this! Needed for upgrading from a previous version.
    private static readonly Guid schemaGuid_v1 = new Guid("97E8F74C-7E78-4C37-933D-27471CF01F73");

    private static readonly Guid schemaGuid_v2 = new Guid("AC2B98F3-5497-4B51-8237-E9C1A445BECC");

    /// <summary>
    /// Returns the v1 schema, registering it with a single string field named keyPointCloudPath the
    /// first time the session needs it.
    /// </summary>
    private static Schema GetOrCreateSchema_v1()
    {
        var schema = Schema.Lookup(schemaGuid_v1);
        if (schema == null)
        {
            var schemaBuilder = new SchemaBuilder(schemaGuid_v1);
            schemaBuilder.SetSchemaName("PointCloudStorage");
            schemaBuilder.AddSimpleField(keyPointCloudPath, typeof(string));
            schema = schemaBuilder.Finish(); // register the Schema object
        }
        return schema;
    }

    private static Schema GetOrCreateSchema_v2()
    {
        var schema = Schema.Lookup(schemaGuid_v2);
        if (schema == null)
        {
            var schemaBuilder = new SchemaBuilder(schemaGuid_v2);
            schemaBuilder.SetSchemaName("PointCloudStorage_v2");
            schemaBuilder.AddSimpleField(keyPointCloudDataJson, typeof(string));
            schema = schemaBuilder.Finish(); // register the Schema object
        }
        return schema;
    }

    // Keep this! Needed for upgrading from a previous version.
    private void StorePointCloudData_v1(Element element, PointCloudData pointCloudData)
    {
        var schema = GetOrCreateSchema_v1();

        // GetEntity returns an invalid entity when the element has nothing stored for this schema,
        // so a fresh Entity is created in that case.
        Entity entity = element.GetEntity(schema);
        if (!entity.IsValid())
        {
            entity = new Entity(schema);
        }
        entity.Set<string>(keyPointCloudPath, pointCloudData.PointCloudPath);
        element.SetEntity(entity);
    }

    public void StorePointCloudData(Element element, PointCloudData pointCloudData)
    {
        // v2 - serializing the PointCloudData to JSON and storing that string
        var schema = GetOrCreateSchema_v2();
        Entity entity = element.GetEntity(schema);
        if (!entity.IsValid())
        {
            entity = new Entity(schema);
        }
        // Writes only PointCloudPath, the transform arrays and any extension data, because
        // PointCloudData uses opt-in serialization.
        var json = global::Newtonsoft.Json.JsonConvert.SerializeObject(pointCloudData);
        entity.Set<string>(keyPointCloudDataJson, json);
        element.SetEntity(entity);

        // v1 - storing the PointCloudPath only. Used for compatibility with v1 Revit Plugin
        StorePointCloudData_v1(element, pointCloudData);
    }

    /// <summary>
    /// Prefers the v2 JSON and reads the v1 path only when that yields null. Returns null when
    /// neither schema holds data for the element.
    /// </summary>
    public PointCloudData RetrievePointCloudData(Element element)
    {
        var pointCloud = RetrievePointCloudData_v2(element);
        if (pointCloud != null)
            return pointCloud;

        // Fallback to v1
        var v1 = RetrievePointCloudPath_v1(element);
        // The v1 schema carries no transform, so the result gets a null LocalToReferenceTransform.
        if (v1 != null)
        {
            return new PointCloudData
            {
                PointCloudPath = v1,
                LocalToReferenceTransform = null
            };
        }

        return null;
    }

    private PointCloudData RetrievePointCloudData_v2(Element element)
    {
        // Lookup never registers a schema. If the session does not know the v2 schema, nothing can
        // be stored under it, so null is returned without side effects.
        var schema = Schema.Lookup(schemaGuid_v2);
        if (schema == null)
        {
            return null;
        }
        Entity entity = element.GetEntity(schema);
        if (entity == null)
        {
            return null;
        }

        if (entity.IsValid())
        {
            var json = entity.Get<string>(keyPointCloudDataJson);
            if (json == null)
                return null;
            // A stored JSON literal null deserializes to null, which makes RetrievePointCloudData
            // fall back to v1.
            var pointCloudData = global::Newtonsoft.Json.JsonConvert.DeserializeObject<PointCloudData>(json);
            return pointCloudData;
        }
        else
        {
            return null;
        }
    }

    // Keep this! Needed for upgrading from a previous version.
    private string RetrievePointCloudPath_v1(Element element)
    {
        // Mirrors RetrievePointCloudData_v2 for the v1 schema but returns the raw path string
        // instead of parsing JSON.
        var schema = Schema.Lookup(schemaGuid_v1);
        if (schema == null)
        {
            return null;
        }
        Entity entity = element.GetEntity(schema);
        if (entity == null)
        {
            return null;
        }

        if (entity.IsValid())
        {
            return entity.Get<string>(keyPointCloudPath);
        }
        else
        {
            return null;
        }
    }
}
