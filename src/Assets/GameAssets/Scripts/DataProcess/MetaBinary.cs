/*
 * Wraps a byte payload in a container holding version, MD5 hash, length and masked content. Write
 * pads the payload and hashes the padded bytes before masking. It then XORs each whole 4-byte
 * group with successive values from a LocalXorShift before writing. FromStream reads the header
 * and reverses the XOR with the same seed. IsValid compares the stored hash against the unmasked
 * contents and must be called on its own, since FromStream does not check it.
 */
using System.IO;
using System.Security.Cryptography;
using System;

/// <summary>
/// body
///		+ version : 4byte      3
///		+ content MD5 : 16byte 19
///		+ content size :  4byte 23
///		+ content : contentsize 23 + contentsize
/// 데이터 암호화(!!) 없이 가장 평범하게 Binary 데이터에 싣는 form. 
/// </summary>
public class MetaBinary
{
    #region Members
    private int version;
    private byte[] hash;
    private int fileSize;
    private byte[] contents;
    #endregion

    #region Properties
    /// <summary>
    /// 주어지는 내용입니다.
    /// </summary>
    public byte[] Contents
    {
        get
        {
            return this.contents;
        }
    }

    /// <summary>
    /// 103과 같은 형태의 정수가 주어진다.
    /// </summary>
    public int Version
    {
        get
        {
            return this.version;
        }
    }
    #endregion

    #region Make MetaBinary
    public static MetaBinary FromStream(Stream inStream)
    {
        var res = new MetaBinary();
        // Uses the same seed as Write. XOR with the same Next() sequence then restores the
        // original bytes, provided LocalXorShift yields one sequence per seed.
        var xs = new LocalXorShift(838861);

        // Disposing the BinaryReader also closes inStream.
        using(var br = new BinaryReader(inStream))
        {
            res.version = br.ReadInt32();
            res.hash = br.ReadBytes(16);
            res.fileSize = br.ReadInt32();
            var bytes = br.ReadBytes(res.fileSize);

            // Only whole 4-byte groups are unmasked; any trailing bytes are kept as read.
            var intCnt = res.fileSize / 4;
            for(int i=0; i<intCnt; i++)
            {
                var num = BitConverter.ToInt32(bytes, 4 * i);
                num ^= xs.Next();
                Array.Copy(BitConverter.GetBytes(num), 0, bytes, 4 * i, 4);
            }

            res.contents = bytes;
        }

        return res;
    }

    public static void Write(Stream outStream, int version, byte[] contents)
    {
        var xs = new LocalXorShift(838861);

        // Disposing the writer closes outStream, so the caller cannot write to it afterwards.
        using(var bw = new BinaryWriter(outStream))
        {
            // Adds Length % 4 zero bytes: 8 stays 8, 6 becomes 8, and 5 becomes 6, whose last two
            // bytes fall outside the masked groups.
            var csLen = contents.Length + (contents.Length % 4);
            var bytes = new byte[csLen];
            Array.Copy(contents, bytes, contents.Length);

            bw.Write(version);
            // The hash covers the padded bytes before masking, which are the bytes IsValid sees
            // after FromStream unmasks them.
            bw.Write(MD5.Create().ComputeHash(bytes));
            bw.Write(bytes.Length);

            var intCnt = bytes.Length / 4;
            for(int i=0; i<intCnt; i++)
            {
                var num = BitConverter.ToInt32(bytes, 4 * i);
                num ^= xs.Next();
                Array.Copy(BitConverter.GetBytes(num), 0, bytes, 4 * i, 4);
            }

            bw.Write(bytes);
        }
    }

    public bool IsValid()
    {
        var hash = MD5.Create().ComputeHash(this.contents);

        for(int i=0; i<16; i++)
        {
            if(this.hash[i] != hash[i])
            {
                return false;
            }
        }

        return true;
    }
    #endregion

    public static void WriteOnce<T>(string path, int CurrentVersion, T target)
        where T : LocalSerializable, new()
    {
        using(var fs = File.OpenWrite(path))
        {
            using(var ms = new MemoryStream())
            {
                using(var bw = new BinaryWriter(ms))
                {
                    bw.Write<T>(target);
                    bw.Flush();
                    ms.Flush();
                    MetaBinary.Write(fs, CurrentVersion, ms.ToArray());
                }
            }
        }
    }

    public static T ReadOnce<T>(string path, int CurrentVersion)
        where T : LocalSerializable, new()
    {
        MetaBinary mb;

        using(var fs = File.OpenRead(path))
        {
            mb = MetaBinary.FromStream(fs);
        }

        using(var ms = new MemoryStream(mb.Contents))
        {
            using(var br = new BinaryReader(ms))
            {
                var res = new T();
                // Load receives the CurrentVersion argument, not the version stored in the file.
                res.Load(br, CurrentVersion);
                return res;
            }
        }
    }
}
