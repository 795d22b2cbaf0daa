/*
 * Turns any object BinaryFormatter can serialize into a Base64 string and back. It also reads the
 * name and version that SingletonSerializeAttribute attaches to a type.
 */
#pragma warning disable SYSLIB0011 // BinaryFormatter: the game serializes with it (package System.Runtime.Serialization.Formatters)
using System;
using System.IO;
using System.Reflection;
using System.Runtime.Serialization.Formatters.Binary;

public class Base64Serializer
{
    public string ToBase64(System.Object src)
    {
        var fmt = new BinaryFormatter();
        var ms = new MemoryStream();
        fmt.Serialize(ms, src);
        ms.Flush();
        ms.Close();

        // MemoryStream.ToArray still returns the written bytes after Close.
        return System.Convert.ToBase64String(ms.ToArray());
    }

    public T FromBase64<T>(string base64) where T : class
    {
        var bytes = System.Convert.FromBase64String(base64);
        var fmt = new BinaryFormatter();
        var ms = new MemoryStream(bytes);
        // The as cast yields null when the stored object is not a T, instead of throwing.
        return fmt.Deserialize(ms) as T;
    }

    public string GetRelatedName(Type src)
    {
        var type = src;
        // For a type without SingletonSerializeAttribute, att is null and reading Name throws
        // NullReferenceException. GetVersion behaves the same way.
        var att = Attribute.GetCustomAttribute(type, typeof(SingletonSerializeAttribute)) as SingletonSerializeAttribute;
        return att.Name;
    }

    public int GetVersion(Type src)
    {
        var type = src;
        var att = Attribute.GetCustomAttribute(type, typeof(SingletonSerializeAttribute)) as SingletonSerializeAttribute;
        return att.Version;
    }
}

/// <summary>
/// Attaches a name and a version to a class; GetRelatedName and GetVersion read them back.
/// </summary>
public class SingletonSerializeAttribute : Attribute
{
    public SingletonSerializeAttribute(string name, int ver)
    {
        this.name = name;
        this.version = ver;
    }

    private string name;
    private int version;

    public string Name
    {
        get
        {
            return this.name;
        }
    }

    public int Version
    {
        get
        {
            return this.version;
        }
    }
}
