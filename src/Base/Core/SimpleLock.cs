/*
 * The lock is held while any issued id is unreleased: SetLock hands out the next counter value,
 * and ReleaseLock drops one id.
 */
using UnityEngine;
using System.Collections.Generic;
public class SimpleLock : Dictionary<int, bool>
{
    private int counter;
    public SimpleLock()
    {
        counter = 0;
    }
    public int SetLock()
    {
        int id = counter;
        counter++;

        this[id] = true;

        return id;
    }
    public void ReleaseLock(int id)
    {
        // Unknown or already released ids are ignored.
        if (!ContainsKey(id))
            return;

        Remove(id);
    }
    public bool IsLocked()
    {
        return (Count > 0);
    }
}
