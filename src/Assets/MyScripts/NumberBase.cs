using UnityEngine;

public static class NumberBaseEx
{
    /// <summary>
    /// Copies n's current value into c's local position; a null c is ignored.
    /// </summary>
    public static void SetLocalPosition(this UnityEngine.Component c, NumberBase n)
    {
        if(c == null)
        {
            return;
        }
        c.transform.localPosition = n.CurrentValue;
    }
}

/// <summary>
/// a value that changes over frames (AccelNumber...).
/// </summary>
public interface NumberBase
{
    Vector3 CurrentValue { get; }
}
