/*
 * Holds state only: a dictionary of AudioSources keyed by int and six named channels, each paired
 * with fields for its current SE number and priority. It has no methods, so other code must set
 * and read these fields.
 */
using UnityEngine;
using System.Collections.Generic;

public class SEComponent :  LocalMono {
	
	public Dictionary<int, AudioSource> DicSEAudioSource = new Dictionary<int, AudioSource>();	
	public AudioSource MenuChannel01;
	public AudioSource ButtleChannel01;
	public AudioSource ButtleChannel02;
	public AudioSource DropChannel01;
	public AudioSource DropChannel02;
	public AudioSource ResultChannel01;	
	public int MenuChannel01CurrentSeNo;
	public int ButtleChannel01CurrentSeNo;
	public int ButtleChannel02CurrentSeNo;
	public int DropChannel01CurrentSeNo;
	public int DropChannel02CurrentSeNo;
	public int ResultChannel01CurrentSeNo;
	public int MenuChannel01CurrentSePri;
	public int ButtleChannel01CurrentSePri;
	public int ButtleChannel02CurrentSePri;
	public int DropChannel01CurrentSePri;
	public int DropChannel02CurrentSePri;
	public int ResultChannel01CurrentSePri;

}
