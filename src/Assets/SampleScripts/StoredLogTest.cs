/*
 * Writes a fixed message to LocalStoredLogManager each time OnPlayerUpdate runs.
 */
using UnityEngine;

public class StoredLogTest : LocalMono {

	protected override void OnPlayerUpdate ()
	{
		base.OnPlayerUpdate ();
		LocalStoredLogManager.Log("Hogera(iPhone)");
	}
}
