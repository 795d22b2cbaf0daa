/*
 * Holds one AudioSource with its priority and playing id.
 */
using UnityEngine;

public class AudioInfo 
{
	public AudioSource	Audio;
	public int Priority = -1;
    public int PlayingId = 0;
}
