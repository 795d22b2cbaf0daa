/*
 * Base class for an asynchronous data store whose methods do nothing here: callbacks are never
 * invoked and GetField returns null, so a subclass must supply the behaviour.
 */
using UnityEngine;

public class AsyncDataStore {

  public delegate void SimpleCallback(bool result);
  public delegate void CrateUserCallback(bool result, string id, string pw);

  public virtual void CreateRandomUserAsync(MonoBehaviour mb, CrateUserCallback sac) {
  }

  /// <summary>
  /// Wraps one position and value as a single NamedValue and forwards it to SetValues, so
  /// subclasses need only override SetValues.
  /// </summary>
  public void SetValue(MonoBehaviour mb, int cn, string pos, object val, SimpleCallback sb) {
    SetValues(mb, cn, sb, new NamedValue[]{new NamedValue{Position = pos, ThisValue = val}});
  }

  public virtual void SetValues(MonoBehaviour mb, int cn, SimpleCallback sb, params NamedValue[] values) {
  }

  public virtual void Login(MonoBehaviour mb, string id, string pw, SimpleCallback sc) {
  }

  public virtual void LogOut(MonoBehaviour mb, SimpleCallback sc) {
  }

  public virtual void FetchDocument(MonoBehaviour mb, int cn, SimpleCallback sc) {
  }

  public virtual object GetField(int cn, string key) {
    return null;
  }
}

public class NamedValue {
  public string Position;
  public object ThisValue;
}
