using Autodesk.Revit.DB.ExtensibleStorage;
using Autodesk.Revit.DB;
using System;
using System.Security.Cryptography;
using System.Text;

namespace PointStreamRevit;

/// <summary>
/// Keeps objects as JSON in an element's extensible storage, one schema per object type.
/// </summary>
public static class QuabevelExtensibleStorage
{
    public static readonly string keyJson = "Json";

    /// <summary>
    /// MD5 gives exactly the 16 bytes of a Guid. Renaming a type or moving it to another namespace
    /// gives it a new schema, and data kept under the old one is no longer found.
    /// </summary>
    private static Schema GetOrCreateSchema(Type type)
    {
        // the schema id is derived from the type name, so it stays the same across sessions
        var schemaGuid = new Guid(MD5.HashData(Encoding.UTF8.GetBytes("Quabevel." + type.FullName)));
        var schema = Schema.Lookup(schemaGuid);
        if (schema == null)
        {
            var schemaBuilder = new SchemaBuilder(schemaGuid);
            schemaBuilder.SetSchemaName("Quabevel" + type.Name);
            schemaBuilder.AddSimpleField(keyJson, typeof(string));
            schema = schemaBuilder.Finish(); // register the Schema object
        }
        return schema;
    }

    public static T LoadObjectFromExtensibleStorage<T>(Element element) where T : class
    {
        // Loading may create and register the schema even when nothing is stored.
        Entity entity = element.GetEntity(GetOrCreateSchema(typeof(T)));
        if (entity == null || !entity.IsValid())
            return null;

        var json = entity.Get<string>(keyJson);
        if (json == null)
            return null;
        // JSON holding only null also gives null.
        return global::Newtonsoft.Json.JsonConvert.DeserializeObject<T>(json);
    }

    public static void SaveObjectToExtensibleStorage<T>(Element element, T obj) where T : class
    {
        // Replaces any earlier entity of this schema on the element. Revit allows this only inside
        // a running transaction.
        var entity = new Entity(GetOrCreateSchema(typeof(T)));
        entity.Set<string>(keyJson, global::Newtonsoft.Json.JsonConvert.SerializeObject(obj));
        element.SetEntity(entity);
    }
}

/// <summary>
/// Quabevel data of a project, kept with its project information.
/// </summary>
[global::Newtonsoft.Json.JsonObject(global::Newtonsoft.Json.MemberSerialization.OptIn)]
public class ProjectDataStore
{
    // keeps what other versions stored
    [global::Newtonsoft.Json.JsonExtensionData]
    private global::System.Collections.Generic.Dictionary<string, global::Newtonsoft.Json.Linq.JToken> _additionalData = new();
}

/// <summary>
/// What a panorama symbol refers to: the panorama (its id) and the point cloud instance it belongs to.
/// </summary>
public class PanoCamData
{
    public string Path { get; set; }
    public long PointCloudInstanceId { get; set; }
}

public class PanoStorage
{
    public static readonly string keyPanoCamDataJson = "PanoCamData";

    /// <summary>
    /// Fixed, so panorama data stays findable across sessions; changing it hides everything stored.
    /// </summary>
    private static readonly Guid schemaGuid = new Guid("5B0E4C7D-8A36-4F2B-9C1E-3D7A2F6B8E41");

    private static Schema GetOrCreateSchema()
    {
        var schema = Schema.Lookup(schemaGuid);
        if (schema == null)
        {
            var schemaBuilder = new SchemaBuilder(schemaGuid);
            schemaBuilder.SetSchemaName("PanoCamStorage");
            schemaBuilder.AddSimpleField(keyPanoCamDataJson, typeof(string));
            schema = schemaBuilder.Finish(); // register the Schema object
        }
        return schema;
    }

    public void StorePanoData(Element element, PanoCamData panoCamData)
    {
        var entity = new Entity(GetOrCreateSchema());
        var json = global::Newtonsoft.Json.JsonConvert.SerializeObject(panoCamData);
        entity.Set<string>(keyPanoCamDataJson, json);
        element.SetEntity(entity);
    }

    public bool RetrievePanoData(Element element, out PanoCamData panoCamData)
    {
        panoCamData = null;
        // Retrieving never creates the schema: if no panorama data exists yet, the result is
        // false.
        var schema = Schema.Lookup(schemaGuid);
        if (schema == null)
            return false;

        Entity entity = element.GetEntity(schema);
        if (entity == null || !entity.IsValid())
            return false;

        var json = entity.Get<string>(keyPanoCamDataJson);
        if (json == null)
            return false;

        panoCamData = global::Newtonsoft.Json.JsonConvert.DeserializeObject<PanoCamData>(json);
        // False also when the stored JSON holds only null.
        return panoCamData != null;
    }
}
