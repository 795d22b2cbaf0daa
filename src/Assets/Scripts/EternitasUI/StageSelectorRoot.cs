/*
 * Table view that builds its cells once base start-up has run.
 */
using UnityEngine;

public class StageSelectorRoot : PrefabTableView {

	protected override void OnStart() {
		base.OnStart();
        this.Init();
	}
}
