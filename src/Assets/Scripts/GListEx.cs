/*
 * BinaryWriter and BinaryReader extensions for save data. Each collection is written as an Int32
 * count followed by its items, and each Read method expects that same layout. A null input is
 * written as empty, or for a single object as a new default instance, so the reads never return
 * null.
 */
using UnityEngine;
using System.Collections.Generic;
using System.IO;

public static class GListEx
{
    public static void Write<T>(this BinaryWriter bw, T t) where T : LocalSerializable, new()
    {
        if (t == null)
        {
            // A null object is replaced by a default instance, so the stream always holds a full
            // record for ReadLocalObj to consume.
            t = new T();
        }
        t.Write(bw);
    }

    public static T ReadLocalObj<T>(this BinaryReader br, int ver) where T : LocalSerializable, new()
    {
        T obj = new T();
        // ver is passed unchanged to the object's Load.
        obj.Load(br, ver);
        return obj;
    }

    public static void Write<T>(this BinaryWriter bw, List<T> list) where T : LocalSerializable
    {
        if (list == null)
        {
            list = new List<T>();
        }
        // The count is written first so ReadLocalObjList knows how many items to read. Items
        // follow in list order, each written by its own Write.
        bw.Write(list.Count);
        foreach (T item in list)
        {
            item.Write(bw);
        }
    }

    public static void Write(this BinaryWriter bw, List<int> list)
    {
        if (list == null)
        {
            list = new List<int>();
        }
        bw.Write(list.Count);
        foreach (int item in list)
        {
            bw.Write(item);
        }
    }

    public static List<int> ReadIntList(this BinaryReader br)
    {
        List<int> ret = new List<int>();
        int count = br.ReadInt32();
        // A count of zero or less leaves the loop unrun and returns an empty list.
        for (int i = 0; i < count; i++)
        {
            ret.Add(br.ReadInt32());
        }
        return ret;
    }

    public static void Write(this BinaryWriter bw, List<double> list)
    {
        if (list == null)
        {
            list = new List<double>();
        }
        bw.Write(list.Count);
        foreach (double item in list)
        {
            bw.Write(item);
        }
    }

    public static List<double> ReadDoubleList(this BinaryReader br)
    {
        List<double> ret = new List<double>();
        int count = br.ReadInt32();
        for (int i = 0; i < count; i++)
        {
            ret.Add(br.ReadDouble());
        }
        return ret;
    }

    public static void Write(this BinaryWriter bw, Dictionary<int, int> list)
    {
        if (list == null)
        {
            list = new Dictionary<int, int>();
        }
        bw.Write(list.Count);
        // Pairs are written in the dictionary's enumeration order, with each key before its value.
        foreach (KeyValuePair<int, int> pair in list)
        {
            bw.Write(pair.Key);
            bw.Write(pair.Value);
        }
    }

    public static Dictionary<int, int> ReadDicIntInt(this BinaryReader br)
    {
        Dictionary<int, int> ret = new Dictionary<int, int>();
        int count = br.ReadInt32();
        for (int i = 0; i < count; i++)
        {
            int key = br.ReadInt32();
            int value = br.ReadInt32();
            // Indexer assignment means a key repeated in the stream keeps its last value instead
            // of throwing.
            ret[key] = value;
        }
        return ret;
    }

    public static List<T> ReadLocalObjList<T>(this BinaryReader br, int ver) where T : LocalSerializable, new()
    {
        List<T> ret = new List<T>();
        int count = br.ReadInt32();
        for (int i = 0; i < count; i++)
        {
            // Every element is read with the same ver.
            ret.Add(ReadLocalObj<T>(br, ver));
        }
        return ret;
    }
}
