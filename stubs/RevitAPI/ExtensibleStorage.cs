// Stands in for the Revit API (RevitAPI.dll): schemas and entities that keep field values per element (Autodesk.Revit.DB.ExtensibleStorage).
using System;
using System.Collections.Generic;

namespace Autodesk.Revit.DB.ExtensibleStorage
{
    /// <summary>A schema: a GUID, a name and fields. Finished schemas are known for the whole session.</summary>
    public class Schema
    {
        private static readonly Dictionary<Guid, Schema> s_schemas = new();

        internal Schema(Guid guid, string schemaName)
        {
            GUID = guid;
            SchemaName = schemaName;
        }

        public Guid GUID { get; }
        public string SchemaName { get; }

        internal Dictionary<string, Type> Fields { get; } = new();

        public static Schema Lookup(Guid guid)
        {
            lock (s_schemas)
                return s_schemas.GetValueOrDefault(guid);
        }

        internal static void Register(Schema schema)
        {
            lock (s_schemas)
                s_schemas[schema.GUID] = schema;
        }
    }

    public class FieldBuilder
    {
        internal FieldBuilder(string fieldName, Type valueType)
        {
            FieldName = fieldName;
            ValueType = valueType;
        }

        internal string FieldName { get; }
        internal Type ValueType { get; }
    }

    public class SchemaBuilder
    {
        private readonly Guid m_guid;
        private readonly List<FieldBuilder> m_fields = new();
        private string m_schemaName;

        public SchemaBuilder(Guid guid)
        {
            m_guid = guid;
        }

        public SchemaBuilder SetSchemaName(string schemaName)
        {
            m_schemaName = schemaName;
            return this;
        }

        public FieldBuilder AddSimpleField(string fieldName, Type fieldType)
        {
            var field = new FieldBuilder(fieldName, fieldType);
            m_fields.Add(field);
            return field;
        }

        public Schema Finish()
        {
            var schema = new Schema(m_guid, m_schemaName);
            foreach (var field in m_fields)
                schema.Fields[field.FieldName] = field.ValueType;
            Schema.Register(schema);
            return schema;
        }
    }

    /// <summary>Field values of one schema; an element keeps a copy when it is set on it.</summary>
    public class Entity
    {
        private readonly Dictionary<string, object> m_values = new();

        /// <summary>An entity of the schema; without one it is invalid (what GetEntity gives when nothing is stored).</summary>
        public Entity(Schema schema = null)
        {
            Schema = schema;
        }

        internal Entity(Entity other)
        {
            Schema = other.Schema;
            m_values = new Dictionary<string, object>(other.m_values);
        }

        public Schema Schema { get; }

        public bool IsValid() => Schema != null;

        public void Set<FieldType>(string fieldName, FieldType value)
        {
            if (!Schema.Fields.ContainsKey(fieldName))
                throw new ArgumentException("Schema " + Schema.SchemaName + " has no field " + fieldName + ".");
            m_values[fieldName] = value;
        }

        public FieldType Get<FieldType>(string fieldName) =>
            m_values.TryGetValue(fieldName, out var value) ? (FieldType)value : default;
    }
}
