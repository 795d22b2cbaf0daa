/*
 * Converts between DateTime values and whole seconds since the Unix epoch in UTC.
 */
using System;

public class UnixEpochTimeLogic
{
    /// <summary>
    /// epoch時間の基準を持つ
    /// </summary>
    public static readonly DateTime UnixEpoch = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc);
    
    /// <summary>
    /// 時間差を計算
    /// </summary>
    public static int CalcDiffSec(DateTime op1, int op2EpochTime)
    {
        // Result is op1 minus the epoch time in seconds, truncated to int: with op2 = 60 and op1
        // at epoch + 100 s it returns 40; DateTime subtraction ignores Kind, so op1 should be UTC.
        return (int)(op1 - UnixEpoch.AddSeconds(op2EpochTime)).TotalSeconds;
    }

    /// <summary>
    /// 時間差を計算
    /// </summary>
    public static int CalcDiffSec(int op1EpochTime, DateTime op2)
    {
        return (int)(UnixEpoch.AddSeconds(op1EpochTime) - op2).TotalSeconds;
    }

    /// <summary>
    /// Unixエポック時間を取得する
    /// </summary>
    public static int GetUnixEpochTime(DateTime time)
    {
        return (int)(time - UnixEpoch).TotalSeconds;
    }

    public static DateTime CreateDateTime(string periodBegin)
    {
        // long.Parse throws on text that is not an integer.
        return  CreateDateTime(long.Parse(periodBegin));
    }

    public static DateTime CreateDateTime(long periodBegin)
    {
        return UnixEpoch.AddSeconds(periodBegin);
    }
}
