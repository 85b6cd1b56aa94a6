/*
 * Writes a value as bytes by walking its type with reflection, and reads it back by walking the
 * same type the same way. Write and Read test the type in the same order: enums, fixed-size
 * primitives and DateTime, then a presence flag for references and nullables, then strings,
 * sequences, dictionaries and finally the fields that Fields lists. Any change to that order or to
 * a type's fields changes the format for both sides at once. Fields keeps its per-type lists in a
 * static cache shared by every instance and guarded by a lock.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;

/// <summary>
/// The match messages' binary form. A value is written by its type, field after field, with no
/// names or type tags, so both players must read a message as the type it was written as (which
/// NakamaSocket's OpCode decides). Objects and structs carry all their instance fields, public or
/// not, except [NonSerialized] ones, in declaration order; numbers keep their exact bits, so a
/// round trip gives equal values. References and nullables start with a presence flag; arrays,
/// lists, sets and dictionaries with their count.
/// </summary>
public class ByteSerializer : ISerializer
{
    /// <summary>
    /// Filled lazily by Fields; static, so every serializer and thread shares it.
    /// </summary>
    private static readonly Dictionary<Type, FieldInfo[]> fieldsByType = new Dictionary<Type, FieldInfo[]>();

    /// <summary>
    /// graph must not be null, since its runtime type is taken with GetType; the reader has to ask
    /// Read for that same type.
    /// </summary>
    public byte[] Write(object graph)
    {
        using (var stream = new MemoryStream())
        using (var writer = new BinaryWriter(stream))
        {
            // Only the root uses the runtime type; nested values are written by their declared
            // field or element type, so a field holding a subclass is written with the declared
            // type's fields only.
            Write(writer, graph.GetType(), graph);
            // Flush before ToArray so nothing the writer still holds is left out of the array.
            writer.Flush();
            return stream.ToArray();
        }
    }

    /// <summary>
    /// Bytes left over after the type is read are ignored; too few bytes make BinaryReader throw
    /// EndOfStreamException.
    /// </summary>
    public T Read<T>(byte[] bytes)
    {
        using (var reader = new BinaryReader(new MemoryStream(bytes)))
            return (T)Read(reader, typeof(T));
    }

    private static void Write(BinaryWriter writer, Type type, object value)
    {
        if (type.IsEnum)
        {
            // An enum is written as its underlying type: Ball.N8 goes out as the int 8, four
            // bytes.
            var underlying = Enum.GetUnderlyingType(type);
            Write(writer, underlying, Convert.ChangeType(value, underlying));
            return;
        }
        // Primitives carry no presence flag: bool and byte take 1 byte, int and float 4, long,
        // double and DateTime 8, little-endian.
        if (type == typeof(bool)) { writer.Write((bool)value); return; }
        if (type == typeof(byte)) { writer.Write((byte)value); return; }
        if (type == typeof(int)) { writer.Write((int)value); return; }
        if (type == typeof(long)) { writer.Write((long)value); return; }
        if (type == typeof(float)) { writer.Write((float)value); return; }
        if (type == typeof(double)) { writer.Write((double)value); return; }
        // ToBinary keeps the DateTime's Kind along with its ticks, so FromBinary restores both.
        if (type == typeof(DateTime)) { writer.Write(((DateTime)value).ToBinary()); return; }

        var nullable = Nullable.GetUnderlyingType(type);
        if (!type.IsValueType || nullable != null)
        {
            // References and nullables start with a one-byte flag; a null writes only the false
            // flag and nothing else.
            writer.Write(value != null);
            if (value == null) return;
        }
        // A nullable with a value is written as its underlying type after the true flag: an int?
        // of 5 takes 1 + 4 = 5 bytes.
        if (nullable != null) { Write(writer, nullable, value); return; }
        // BinaryWriter writes a string as its UTF-8 length, 7-bit encoded, then its bytes: "ab"
        // takes flag 1 + length 1 + 2 = 4 bytes.
        if (type == typeof(string)) { writer.Write((string)value); return; }

        // Arrays, lists and sets write an int count and then each item by the element type: int[]
        // {1, 2} takes 1 + 4 + 8 = 13 bytes. A set's items go out in its enumeration order.
        if (type.IsArray || IsGeneric(type, typeof(List<>)) || IsGeneric(type, typeof(HashSet<>)))
        {
            var itemType = type.IsArray ? type.GetElementType() : type.GetGenericArguments()[0];
            var items = ((IEnumerable)value).Cast<object>().ToList();
            writer.Write(items.Count);
            foreach (var item in items) Write(writer, itemType, item);
            return;
        }
        if (IsGeneric(type, typeof(Dictionary<,>)))
        {
            var args = type.GetGenericArguments();
            var dictionary = (IDictionary)value;
            writer.Write(dictionary.Count);
            foreach (DictionaryEntry entry in dictionary)
            {
                Write(writer, args[0], entry.Key);
                Write(writer, args[1], entry.Value);
            }
            return;
        }
        // Any other type is written as its fields in Fields order; a struct gets no flag of its
        // own.
        foreach (var field in Fields(type))
            Write(writer, field.FieldType, field.GetValue(value));
    }

    /// <summary>
    /// Mirrors Write step by step; any test or field read in a different order misreads every byte
    /// after it.
    /// </summary>
    private static object Read(BinaryReader reader, Type type)
    {
        if (type.IsEnum) return Enum.ToObject(type, Read(reader, Enum.GetUnderlyingType(type)));
        if (type == typeof(bool)) return reader.ReadBoolean();
        if (type == typeof(byte)) return reader.ReadByte();
        if (type == typeof(int)) return reader.ReadInt32();
        if (type == typeof(long)) return reader.ReadInt64();
        if (type == typeof(float)) return reader.ReadSingle();
        if (type == typeof(double)) return reader.ReadDouble();
        if (type == typeof(DateTime)) return DateTime.FromBinary(reader.ReadInt64());

        var nullable = Nullable.GetUnderlyingType(type);
        // A false flag yields null, which for a Nullable type reads back as the empty nullable.
        if ((!type.IsValueType || nullable != null) && !reader.ReadBoolean()) return null;
        if (nullable != null) return Read(reader, nullable);
        if (type == typeof(string)) return reader.ReadString();

        if (type.IsArray)
        {
            var array = Array.CreateInstance(type.GetElementType(), reader.ReadInt32());
            for (var i = 0; i < array.Length; i++) array.SetValue(Read(reader, type.GetElementType()), i);
            return array;
        }
        // Lists and sets are built with their parameterless constructor and filled through Add
        // found by reflection; a set silently drops a repeated item.
        if (IsGeneric(type, typeof(List<>)) || IsGeneric(type, typeof(HashSet<>)))
        {
            var itemType = type.GetGenericArguments()[0];
            var collection = Activator.CreateInstance(type);
            var add = type.GetMethod("Add");
            var count = reader.ReadInt32();
            for (var i = 0; i < count; i++) add.Invoke(collection, new[] { Read(reader, itemType) });
            return collection;
        }
        // The indexer is used, so a repeated key overwrites the earlier value instead of throwing.
        if (IsGeneric(type, typeof(Dictionary<,>)))
        {
            var args = type.GetGenericArguments();
            var dictionary = (IDictionary)Activator.CreateInstance(type);
            var count = reader.ReadInt32();
            for (var i = 0; i < count; i++)
            {
                var key = Read(reader, args[0]);
                dictionary[key] = Read(reader, args[1]);
            }
            return dictionary;
        }
        // No constructor or field initializer runs: only serialized fields get values, and
        // [NonSerialized] ones stay at their type's default.
        var result = RuntimeHelpers.GetUninitializedObject(type);
        foreach (var field in Fields(type))
            field.SetValue(result, Read(reader, field.FieldType));
        return result;
    }

    private static bool IsGeneric(Type type, Type definition)
    {
        // Only a constructed type of exactly that definition matches; a class deriving from
        // List<T> falls through to the field path.
        return type.IsGenericType && type.GetGenericTypeDefinition() == definition;
    }

    /// <summary>Instance fields, base class first, each class's in declaration order.</summary>
    private static FieldInfo[] Fields(Type type)
    {
        // The lock keeps concurrent first calls for a type from touching the shared dictionary at
        // the same time.
        lock (fieldsByType)
        {
            if (fieldsByType.TryGetValue(type, out var fields)) return fields;
            var chain = new List<Type>();
            // Walks from the type up to, but not including, object or ValueType, inserting at the
            // front: for class B : A the chain is [A, B].
            for (var t = type; t != null && t != typeof(object) && t != typeof(ValueType); t = t.BaseType) chain.Insert(0, t);
            // DeclaredOnly keeps inherited fields from being listed twice. The sort is by metadata
            // token within each class, so writer and reader need the same type definitions for
            // their field lists to match.
            fields = chain.SelectMany(t => t
                    .GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)
                    .Where(f => !f.IsDefined(typeof(NonSerializedAttribute), false))
                    .OrderBy(f => f.MetadataToken))
                .ToArray();
            return fieldsByType[type] = fields;
        }
    }
}
