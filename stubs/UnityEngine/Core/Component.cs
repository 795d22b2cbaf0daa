// Stand-in for UnityEngine.Component, Behaviour and MonoBehaviour: the lifecycle (Awake, OnEnable, Start,
// Update, LateUpdate, OnDisable, OnDestroy) is called by reflection from the frame loop in Frames.cs.
using System;
using System.Collections;

namespace UnityEngine
{
    public class Component : Object
    {
        GameObject go;
        internal void Attach(GameObject g) { go = g; }
        public GameObject gameObject { get { return go; } }
        public Transform transform { get { return go.transform; } }
        public override string name { get { return go != null ? go.name : base.name; } set { if (go != null) go.name = value; else base.name = value; } }
        public string tag { get { return go.tag; } set { go.tag = value; } }
        public bool CompareTag(string t) { return go.CompareTag(t); }
        public T GetComponent<T>() { return go.GetComponent<T>(); }
        public Component GetComponent(Type type) { return go.GetComponent(type); }
        public Component GetComponent(string type) { return go.GetComponent(type); }
        public T[] GetComponents<T>() { return go.GetComponents<T>(); }
        public Component[] GetComponents(Type type) { return go.GetComponents(type); }
        public T GetComponentInChildren<T>() { return go.GetComponentInChildren<T>(); }
        public T[] GetComponentsInChildren<T>(bool includeInactive = false) { return go.GetComponentsInChildren<T>(includeInactive); }
        public T GetComponentInParent<T>() { return go.GetComponentInParent<T>(); }
        public void SendMessage(string method, object value = null, SendMessageOptions o = SendMessageOptions.RequireReceiver) { go.SendMessage(method, value, o); }
        public void BroadcastMessage(string method, object value = null, SendMessageOptions o = SendMessageOptions.RequireReceiver) { go.BroadcastMessage(method, value, o); }

        internal override void DestroyNow()
        {
            if (destroyed) return;
            if (this is Behaviour b && go != null && go.activeInHierarchy && b.enabledFlag && !go.destroyed) Frames.Disable(b);
            if (this is MonoBehaviour m) Frames.Destroyed(m);
            destroyed = true;
            if (go != null) go.components.Remove(this);
        }
    }

    public class Behaviour : Component
    {
        internal bool enabledFlag = true;
        public bool enabled
        {
            get { return enabledFlag; }
            set
            {
                if (value == enabledFlag) return;
                enabledFlag = value;
                if (gameObject != null && gameObject.activeInHierarchy)
                {
                    if (value) { Frames.Awake(this); Frames.Enable(this); } else Frames.Disable(this);
                }
            }
        }
        public bool isActiveAndEnabled { get { return enabledFlag && gameObject != null && gameObject.activeInHierarchy; } }
    }

    public class MonoBehaviour : Behaviour
    {
        public Coroutine StartCoroutine(IEnumerator routine) { return Frames.StartCoroutine(this, routine); }
        public Coroutine StartCoroutine(string methodName) { return StartCoroutine((IEnumerator)Frames.CallByName(this, methodName, null)); }
        public Coroutine StartCoroutine(string methodName, object value) { return StartCoroutine((IEnumerator)Frames.CallByName(this, methodName, value)); }
        public void StopCoroutine(Coroutine routine) { Frames.StopCoroutine(this, routine); }
        public void StopCoroutine(IEnumerator routine) { Frames.StopCoroutine(this, routine); }
        public void StopCoroutine(string methodName) { Frames.StopCoroutine(this, methodName); }
        public void StopAllCoroutines() { Frames.StopAllCoroutines(this); }
        public void Invoke(string methodName, float time) { Frames.Invoke(this, methodName, time, -1); }
        public void InvokeRepeating(string methodName, float time, float repeatRate) { Frames.Invoke(this, methodName, time, repeatRate); }
        public void CancelInvoke() { Frames.CancelInvoke(this, null); }
        public void CancelInvoke(string methodName) { Frames.CancelInvoke(this, methodName); }
        public bool IsInvoking(string methodName) { return Frames.IsInvoking(this, methodName); }
        public static void print(object message) { Debug.Log(message); }
    }

    public sealed class Coroutine : YieldInstruction
    {
        internal IEnumerator routine;
        internal string method;
        internal bool done;
        internal Coroutine() { }
    }

    public class YieldInstruction { }
    public sealed class WaitForEndOfFrame : YieldInstruction { }
    public sealed class WaitForFixedUpdate : YieldInstruction { }
    public sealed class WaitForSeconds : YieldInstruction
    {
        internal readonly float seconds;
        public WaitForSeconds(float seconds) { this.seconds = seconds; }
    }
    public abstract class CustomYieldInstruction : IEnumerator
    {
        public abstract bool keepWaiting { get; }
        public object Current { get { return null; } }
        public bool MoveNext() { return keepWaiting; }
        public virtual void Reset() { }
    }
}
