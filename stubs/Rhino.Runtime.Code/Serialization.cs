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

    /// <summary>
    /// Serialized name of an enum member (read and written by TryReadEnum / WriteEnum).
    /// </summary>
    [AttributeUsage(AttributeTargets.Field)]
    public sealed class EnumValueNameAttribute : Attribute
    {
        public EnumValueNameAttribute(string name) => Name = name;

        public string Name { get; }
    }

    /// <summary>
    /// Keyed reader over one node (an object, an array or a scalar). Try* answer false when the key
    /// is missing or its value does not fit; Read* throw.
    /// </summary>
    public interface IReader
    {
        T Read<T>(string key);
        string ReadString();
        Guid ReadGuid(string key);
        DateTime ReadDateTime(string key);
        bool TryRead<T>(string key, out T value);
        bool TryReadArray<T>(string key, out T[] values);
        bool TryReadArray<T>(out T[] values);
        bool TryReadBoolean(string key, out bool value);
        bool TryReadInt32(string key, out int value);
        bool TryReadString(string key, out string value);
        bool TryReadGuid(string key, out Guid value);
        bool TryReadDateTime(string key, out DateTime value);
        bool TryReadUri(string key, out Uri value);
        bool TryReadEnum<TEnum>(string key, out TEnum value) where TEnum : struct, Enum;
    }

    /// <summary>
    /// Keyed writer, the mirror of <see cref="IReader"/>; the keyless WriteArray makes the node an
    /// array.
    /// </summary>
    public interface IWriter
    {
        void Write<T>(string key, T value);
        void WriteArray<T>(string key, IEnumerable<T> values);
        void WriteArray<T>(IEnumerable<T> values);
        void WriteBoolean(string key, bool value);
        void WriteInt32(string key, int value);
        void WriteString(string key, string value);
        void WriteGuid(string key, Guid value);
        void WriteDateTime(string key, DateTime value);
        void WriteUri(string key, Uri value);
        void WriteEnum<TEnum>(string key, TEnum value) where TEnum : struct, Enum;
    }

    /// <summary>
    /// Converts values to JSON nodes and back: primitives, Guid, DateTime (UTC), Uri, enums (by
    /// [EnumValueName]), language specs, arrays, objects with a [DataSerializer] on their declared
    /// type, <see cref="ISerializable"/> objects, and anything System.Text.Json handles.
    /// </summary>
    public static class NodeSerializer
    {
        /// <summary>
        /// An absolute URI is written in full (file:///...), so that it reads back as absolute;
        /// a relative one as it was given.
        /// </summary>
        internal static string UriText(Uri uri) => uri.IsAbsoluteUri ? uri.AbsoluteUri : uri.OriginalString;

        /// <summary>
        /// Options for values System.Text.Json writes, which may hold serializable objects.
        /// </summary>
        internal static readonly JsonSerializerOptions Options = new() { Converters = { new Json.SerializableConverterFactory() } };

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
            if (value is not string && ElementType(type) is { } element && value is System.Collections.IEnumerable items)
                return new JsonArray(items.Cast<object>().Select(i => ToNode(element, i)).ToArray());
            return value switch
            {
                LanguageSpec spec => JsonValue.Create(spec.ToString()),
                Uri uri => JsonValue.Create(NodeSerializer.UriText(uri)),
                DateTime time => JsonValue.Create(ToUtc(time)),
                Enum e => JsonValue.Create(EnumName(e)),
                _ => JsonSerializer.SerializeToNode(value, type == typeof(object) ? value.GetType() : type, Options),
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
            if (type != typeof(string) && ElementType(type) is { } element && node is JsonArray array)
            {
                var items = Array.CreateInstance(element, array.Count);
                for (var i = 0; i < array.Count; i++)
                    items.SetValue(FromNode(element, array[i]), i);
                return type.IsAssignableFrom(items.GetType()) ? items : Activator.CreateInstance(type, items);
            }
            if (type == typeof(LanguageSpec))
                return new LanguageSpec(node.GetValue<string>());
            if (type == typeof(Uri))
                return new Uri(node.GetValue<string>(), UriKind.RelativeOrAbsolute);
            if (type == typeof(DateTime))
                return ToUtc(node.GetValue<DateTime>());
            if (type.IsEnum)
                return ParseEnum(type, node.GetValue<string>()) ?? throw new FormatException($"\"{node}\" is not a {type.Name}");
            return node.Deserialize(type, Options);
        }

        internal static DateTime ToUtc(DateTime time) => time.Kind switch
        {
            DateTimeKind.Local => time.ToUniversalTime(),
            DateTimeKind.Unspecified => DateTime.SpecifyKind(time, DateTimeKind.Utc),
            _ => time,
        };

        internal static string EnumName(Enum value)
        {
            var field = value.GetType().GetField(value.ToString());
            return field?.GetCustomAttribute<EnumValueNameAttribute>()?.Name ?? value.ToString();
        }

        internal static object ParseEnum(Type type, string text)
        {
            if (text is null)
                return null;
            foreach (var field in type.GetFields(BindingFlags.Public | BindingFlags.Static))
            {
                if (string.Equals(field.GetCustomAttribute<EnumValueNameAttribute>()?.Name, text, StringComparison.OrdinalIgnoreCase)
                    || string.Equals(field.Name, text, StringComparison.OrdinalIgnoreCase))
                    return field.GetValue(null);
            }
            return null;
        }

        /// <summary>
        /// The element type of arrays and of collections that can be built from an array
        /// (List, HashSet ... : a constructor taking IEnumerable of the element).
        /// </summary>
        private static Type ElementType(Type type)
        {
            if (type.IsArray)
                return type.GetElementType();
            if (!type.IsGenericType || type.GetGenericArguments().Length != 1)
                return null;
            var element = type.GetGenericArguments()[0];
            var enumerable = typeof(IEnumerable<>).MakeGenericType(element);
            if (!enumerable.IsAssignableFrom(type))
                return null;
            if (type.IsInterface || type.GetConstructor(new[] { enumerable }) is not null)
                return NeedsNodes(element) ? element : null;
            return null;
        }

        /// <summary>
        /// Elements that only this serializer can write (the rest goes to System.Text.Json whole).
        /// </summary>
        private static bool NeedsNodes(Type type) =>
            typeof(ISerializable).IsAssignableFrom(type) || GetSerializer(type) is not null || type == typeof(LanguageSpec) || type == typeof(Uri) || type.IsEnum;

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
                       ?? ctors.FirstOrDefault();
            return ctor is not null ? ctor.Invoke(null) : RuntimeHelpers.GetUninitializedObject(type);
        }
    }

    /// <summary>
    /// Reads one JSON node: an object's keys, an array, or the node itself.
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

        public DateTime ReadDateTime(string key) => NodeSerializer.ToUtc(Require(key).GetValue<DateTime>());

        public bool TryRead<T>(string key, out T value) => TryConvert(Get(key), out value);

        public bool TryReadArray<T>(string key, out T[] values) => TryConvertArray(Get(key), out values);

        public bool TryReadArray<T>(out T[] values) => TryConvertArray(_node, out values);

        private static bool TryConvertArray<T>(JsonNode node, out T[] values)
        {
            values = null;
            if (node is not JsonArray array)
                return false;
            var items = new T[array.Count];
            for (var i = 0; i < items.Length; i++)
            {
                TryConvert(array[i], out items[i]);
            }
            values = items;
            return true;
        }

        private static bool TryConvert<T>(JsonNode node, out T value)
        {
            value = default;
            if (node is null)
                return false;
            try
            {
                value = (T)NodeSerializer.FromNode(typeof(T), node);
                return value is not null;
            }
            catch (Exception e) when (e is FormatException or InvalidOperationException or JsonException or ArgumentException
                                          or KeyNotFoundException or InvalidCastException or NotSupportedException or MemberAccessException
                                          or TargetInvocationException)
            {
                value = default;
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
            value = NodeSerializer.ToUtc(value);
            return ok;
        }

        public bool TryReadUri(string key, out Uri value)
        {
            value = TryScalar(key, out string text) && Uri.TryCreate(text, UriKind.RelativeOrAbsolute, out var uri) ? uri : null;
            return value is not null;
        }

        public bool TryReadEnum<TEnum>(string key, out TEnum value) where TEnum : struct, Enum
        {
            value = default;
            if (!TryScalar(key, out string text) || NodeSerializer.ParseEnum(typeof(TEnum), text) is not TEnum parsed)
                return false;
            value = parsed;
            return true;
        }
    }

    /// <summary>
    /// Writes keys into one JSON object, or (keyless WriteArray) makes the node an array.
    /// </summary>
    public sealed class NodeWriter : IWriter
    {
        private JsonObject Object => Node as JsonObject ?? throw new InvalidOperationException("The node is an array");

        public JsonNode Node { get; private set; } = new JsonObject();

        public void Write<T>(string key, T value) => Object[key] = NodeSerializer.ToNode(typeof(T), value);
        public void WriteArray<T>(string key, IEnumerable<T> values) => Object[key] = ToArray(values);
        public void WriteArray<T>(IEnumerable<T> values) => Node = ToArray(values);
        public void WriteBoolean(string key, bool value) => Object[key] = value;
        public void WriteInt32(string key, int value) => Object[key] = value;
        public void WriteString(string key, string value) => Object[key] = value;
        public void WriteGuid(string key, Guid value) => Object[key] = value;
        public void WriteDateTime(string key, DateTime value) => Object[key] = NodeSerializer.ToUtc(value);
        public void WriteUri(string key, Uri value) => Object[key] = value is null ? null : NodeSerializer.UriText(value);
        public void WriteEnum<TEnum>(string key, TEnum value) where TEnum : struct, Enum => Object[key] = NodeSerializer.EnumName(value);

        private static JsonArray ToArray<T>(IEnumerable<T> values) =>
            new((values ?? Enumerable.Empty<T>()).Select(v => NodeSerializer.ToNode(typeof(T), v)).ToArray());
    }
}

namespace Rhino.Runtime.Code.Serialization.Json
{
    /// <summary>
    /// JSON text to objects and back; objects that persist themselves (and those with a
    /// [DataSerializer]) are written through <see cref="IWriter"/> and read through
    /// <see cref="IReader"/>, also inside collections and Dictionary&lt;string, object&gt;. Null
    /// options mean indented JSON.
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
    }

    /// <summary>
    /// Hands serializable objects (and language specs) to <see cref="NodeSerializer"/>.
    /// </summary>
    internal sealed class SerializableConverterFactory : JsonConverterFactory
    {
        public override bool CanConvert(Type type) =>
            typeof(ISerializable).IsAssignableFrom(type)
            || type.GetCustomAttribute<DataSerializerAttribute>(false) is not null
            || type == typeof(LanguageSpec);

        public override JsonConverter CreateConverter(Type type, JsonSerializerOptions options) =>
            (JsonConverter)Activator.CreateInstance(typeof(SerializableConverter<>).MakeGenericType(type))!;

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
