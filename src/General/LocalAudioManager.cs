/*
 * Holds audio sources and lets any code play one by index through a static instance set in
 * OnAwake. Indexes past the end of the array are ignored, and the static calls need an instance to
 * have awakened first.
 */
using UnityEngine;

public class LocalAudioManager : LocalMono {
    static LocalAudioManager instance;
    public AudioSource[] sources;

    public static void PlayDefaultAudio(int n) {
        PlayDefaultAudio(n, 1);
    }
    public static void PlayDefaultAudio(int n, float v) {
        instance.SetAudioVolume(n, v);
        instance.PlayAudio(n);
    }

    protected override void OnAwake() {
        base.OnAwake();
        instance = this;
    }
    protected override void OnStart() {
        base.OnStart();
    }

    public void PlayAudio(int n) {
        if (sources.Length <= n) return;
        sources[n].Play();
    }
    public void SetAudioVolume(int n, float v) {
        if (sources.Length <= n) return;
        sources[n].volume = v;
    }
}
