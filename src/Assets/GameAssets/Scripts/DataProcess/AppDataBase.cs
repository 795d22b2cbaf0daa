/*
 * Loads and saves app data wrapped in a MetaBinary container. Load(path) first resets state with
 * Initialize, then unwraps the file and hands its contents and stored version to the subclass's
 * Load(reader, version). Save serializes through the subclass's Save(writer) into memory, then
 * wraps those bytes with CurrentVersion. BinaryIOEx writes and reads a bool marker so that
 * optional entries are guarded the same way on both sides.
 */
using System;
using System.IO;

// 각 앱에서 데이터를 읽는 방식은 일정하다.
// 따라서 데이터에서 읽어서는 방식에 대해서는 통일된 인터페이스를 제공함으로써 성가신 리팩토링 일을 줄일 수 있다.
public static class BinaryIOEx
{
    /// <summary>
    /// Returns the flag it wrote, so a save can write it and branch in one statement, as in
    /// if(bw.SetEntryFlag(x != null)) followed by writing x. Loading mirrors this with
    /// CheckEntryFlag.
    /// </summary>
    public static bool SetEntryFlag(this BinaryWriter bw, bool flag)
    {
        bw.Write(flag);
        return flag;
    }

    public static bool CheckEntryFlag(this BinaryReader br)
    {
        var flag = br.ReadBoolean();
        return flag;
    }
}
public abstract class AppDataBase
{
    protected abstract int CurrentVersion
    {
        get;
    }

    protected MetaBinary mb;

    protected abstract void Load(BinaryReader br, int ver);

    protected abstract void Save(BinaryWriter bw);

    protected abstract void Initialize();

    public abstract void ConvertTo(int newVersion);

    public void Load(string path)
    {
        // Initializing first means a missing file leaves default data rather than stale state.
        Initialize();

        if(File.Exists(path) == false)
        {
            return;
        }

        try
        {
            using(FileStream fs = File.OpenRead(path))
            {
                this.Load((Stream) fs);
            }
        }
        catch(Exception e)
        {
            // Any failure while reading resets to defaults, discarding whatever the subclass read
            // before the exception.
            this.Initialize();
        }
    }

    public void Load(Stream st)
    {
        this.mb = MetaBinary.FromStream(st);

        using(var ms = new MemoryStream(this.mb.Contents))
        {
            using(var br = new BinaryReader(ms))
            {
                // Passes the version stored in the file, not CurrentVersion, so the subclass can
                // read older layouts.
                this.Load(br, this.mb.Version);
            }
        }
    }

    public void Save(string path)
    {
        using(FileStream fs = File.Create(path))
        {
            this.Save((Stream) fs);
        }
    }

    public void Save(Stream st)
    {
        using(var ms = new MemoryStream())
        {
            using(var bw = new BinaryWriter(ms))
            {
                this.Save(bw);
                bw.Flush();
                ms.Flush();

                // MetaBinary.Write disposes its BinaryWriter, which also closes st.
                MetaBinary.Write(st, this.CurrentVersion, ms.ToArray());
            }
        }
    }
}
