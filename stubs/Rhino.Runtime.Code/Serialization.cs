// Stand-in for the host's code runtime (Rhino.Runtime.Code.Serialization): keyed readers and
// writers over System.Text.Json nodes, for objects that persist themselves.
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Text.Json;
using System.Text.Json.Nodes;
using System.Text.Json.Serialization;
using Rhino.Runtime.Code.Languages;

namespace Rhino.Runtime.Code.Serialization
{
    /// <summary>
    /// An object that persists itself through <see cref="IReader"/> and <see cref="IWriter"/>.
    /// </summary>
    public interface ISerializable
    {
        void Read(IReader reader);
        void Write(IWriter writer);
    }

    /// <summary>
    /// Marks the constructor the reader calls before <see cref="ISerializable.Read"/>.
    /// </summary>
    [AttributeUsage(AttributeTargets.Constructor)]
    public sealed class DataConstructorAttribute : Attribute
    {
    }

    /// <summary>
    /// Names the <see cref="DataSerializer{T}"/> of a (typically abstract) type. It is read from the
    /// declared type only, never from a subclass.
    /// </summary>
    [AttributeUsage(AttributeTargets.Class | AttributeTargets.Interface, Inherited = false)]
    public sealed class DataSerializerAttribute : Attribute
    {
        public DataSerializerAttribute(Type serializerType) => SerializerType = serializerType;

        public Type SerializerType { get; }
    }

    public abstract class DataSerializer<T>
    {
        public abstract bool TryWrite(IWriter writer, T data);
        public abstract bool TryRead(IReader reader, out T data);
    }

    public interface IReader
    {
        T Read<T>(string key);
        string ReadString();
        Guid ReadGuid(string key);
        bool TryRead<T>(string key, out T value);
        bool TryReadBoolean(string key, out bool value);
        bool TryReadInt32(string key, out int value);
        bool TryReadString(string key, out string value);
        bool TryReadGuid(string key, out Guid value);
        bool TryReadDateTime(string key, out DateTime value);
        bool TryReadUri(string key, out Uri value);
    }

    public interface IWriter
    {
        void Write<T>(string key, T value);
        void WriteBoolean(string key, bool value);
        void WriteInt32(string key, int value);
        void WriteString(string key, string value);
        void WriteGuid(string key, Guid value);
        void WriteDateTime(string key, DateTime value);
        void WriteUri(string key, Uri value);
    }

    /// <summary>
    /// Converts values to JSON nodes and back: primitives, language specs, objects with a
    /// [DataSerializer] on their declared type, and <see cref="ISerializable"/> objects.
    /// </summary>
    public static class NodeSerializer
    {
        public static JsonNode ToNode(Type type, object value)
        {
            if (value is null)
                return null;
            if (GetSerializer(type) is { } serializer)
            {
                var writer = new NodeWriter();
                serializer.GetType().GetMethod("TryWrite")!.Invoke(serializer, new[] { writer, value });
                return writer.Node;
            }
            if (value is ISerializable serializable)
            {
                var writer = new NodeWriter();
                serializable.Write(writer);
                return writer.Node;
            }
            return value switch
            {
                LanguageSpec spec => JsonValue.Create(spec.ToString()),
                Uri uri => JsonValue.Create(uri.OriginalString),
                Enum e => JsonValue.Create(e.ToString()),
                _ => JsonSerializer.SerializeToNode(value, type),
            };
        }

        public static object FromNode(Type type, JsonNode node)
        {
            if (node is null)
                return null;
            if (GetSerializer(type) is { } serializer)
            {
                var args = new object[] { new NodeReader(node), null };
                var ok = (bool)serializer.GetType().GetMethod("TryRead")!.Invoke(serializer, args)!;
                return ok ? args[1] : null;
            }
            if (typeof(ISerializable).IsAssignableFrom(type))
            {
                var value = (ISerializable)Create(type);
                value.Read(new NodeReader(node));
                return value;
            }
            if (type == typeof(LanguageSpec))
                return new LanguageSpec(node.GetValue<string>());
            if (type == typeof(Uri))
                return new Uri(node.GetValue<string>(), UriKind.RelativeOrAbsolute);
            if (type.IsEnum)
                return Enum.Parse(type, node.GetValue<string>(), true);
            return node.Deserialize(type);
        }

        private static object GetSerializer(Type type)
        {
            var attribute = type.GetCustomAttribute<DataSerializerAttribute>(false);
            return attribute is null ? null : Activator.CreateInstance(attribute.SerializerType);
        }

        /// <summary>
        /// Creates an object to read into: through its [DataConstructor] constructor, else its
        /// parameterless constructor, else without a constructor.
        /// </summary>
        private static object Create(Type type)
        {
            const BindingFlags flags = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic;
            var ctors = type.GetConstructors(flags).Where(c => c.GetParameters().Length == 0).ToArray();
            var ctor = ctors.FirstOrDefault(c => c.GetCustomAttribute<DataConstructorAttribute>() is not null)
                       ?? ctors.FirstOrDefault(c => c.IsPublic);
            return ctor is not null ? ctor.Invoke(null) : RuntimeHelpers.GetUninitializedObject(type);
        }
    }

    /// <summary>
    /// Reads one JSON node: an object's keys, or the node itself.
    /// </summary>
    public sealed class NodeReader : IReader
    {
        private readonly JsonNode _node;

        public NodeReader(JsonNode node) => _node = node;

        private JsonNode Get(string key) => _node is JsonObject obj && obj.TryGetPropertyValue(key, out var value) ? value : null;

        private JsonNode Require(string key) => Get(key) ?? throw new KeyNotFoundException($"Missing \"{key}\"");

        public T Read<T>(string key) => (T)NodeSerializer.FromNode(typeof(T), Require(key));

        public string ReadString() => _node.GetValue<string>();

        public Guid ReadGuid(string key) => Guid.Parse(Require(key).GetValue<string>());

        public bool TryRead<T>(string key, out T value)
        {
            value = default;
            if (Get(key) is not { } node)
                return false;
            try
            {
                value = (T)NodeSerializer.FromNode(typeof(T), node);
                return value is not null;
            }
            catch (Exception e) when (e is FormatException or InvalidOperationException or JsonException or ArgumentException)
            {
                return false;
            }
        }

        private bool TryScalar<T>(string key, out T value)
        {
            value = default;
            if (Get(key) is JsonValue node && node.TryGetValue(out T v))
            {
                value = v;
                return true;
            }
            return false;
        }

        public bool TryReadBoolean(string key, out bool value) => TryScalar(key, out value);
        public bool TryReadInt32(string key, out int value) => TryScalar(key, out value);
        public bool TryReadString(string key, out string value) => TryScalar(key, out value);
        public bool TryReadGuid(string key, out Guid value) => TryScalar(key, out value);

        public bool TryReadDateTime(string key, out DateTime value)
        {
            var ok = TryScalar(key, out value);
            value = DateTime.SpecifyKind(value, DateTimeKind.Utc);
            return ok;
        }

        public bool TryReadUri(string key, out Uri value)
        {
            value = TryScalar(key, out string text) && Uri.TryCreate(text, UriKind.RelativeOrAbsolute, out var uri) ? uri : null;
            return value is not null;
        }
    }

    /// <summary>
    /// Writes keys into one JSON object.
    /// </summary>
    public sealed class NodeWriter : IWriter
    {
        public JsonObject Node { get; } = new();

        public void Write<T>(string key, T value) => Node[key] = NodeSerializer.ToNode(typeof(T), value);
        public void WriteBoolean(string key, bool value) => Node[key] = value;
        public void WriteInt32(string key, int value) => Node[key] = value;
        public void WriteString(string key, string value) => Node[key] = value;
        public void WriteGuid(string key, Guid value) => Node[key] = value;
        public void WriteDateTime(string key, DateTime value) => Node[key] = value.ToUniversalTime();
        public void WriteUri(string key, Uri value) => Node[key] = value?.OriginalString;
    }
}

namespace Rhino.Runtime.Code.Serialization.Json
{
    /// <summary>
    /// JSON text to objects and back; objects that persist themselves (and those with a
    /// [DataSerializer]) are written through <see cref="IWriter"/> and read through
    /// <see cref="IReader"/>.
    /// </summary>
    public static class JsonStream
    {
        public static T Read<T>(string json, JsonSerializerOptions options) => JsonSerializer.Deserialize<T>(json, With(options));

        public static string Write(object value, JsonSerializerOptions options) => JsonSerializer.Serialize(value, value?.GetType() ?? typeof(object), With(options));

        private static JsonSerializerOptions With(JsonSerializerOptions options)
        {
            var result = options is null ? new JsonSerializerOptions { WriteIndented = true } : new JsonSerializerOptions(options);
            result.Converters.Add(new SerializableConverterFactory());
            return result;
        }

        private sealed class SerializableConverterFactory : JsonConverterFactory
        {
            public override bool CanConvert(Type type) =>
                typeof(ISerializable).IsAssignableFrom(type)
                || type.GetCustomAttribute<DataSerializerAttribute>(false) is not null
                || type == typeof(LanguageSpec);

            public override JsonConverter CreateConverter(Type type, JsonSerializerOptions options) =>
                (JsonConverter)Activator.CreateInstance(typeof(SerializableConverter<>).MakeGenericType(type))!;
        }

        private sealed class SerializableConverter<T> : JsonConverter<T>
        {
            public override T Read(ref Utf8JsonReader reader, Type type, JsonSerializerOptions options) =>
                (T)NodeSerializer.FromNode(type, JsonNode.Parse(ref reader));

            public override void Write(Utf8JsonWriter writer, T value, JsonSerializerOptions options)
            {
                var node = NodeSerializer.ToNode(typeof(T), value);
                if (node is null)
                    writer.WriteNullValue();
                else
                    node.WriteTo(writer);
            }
        }
    }
}
