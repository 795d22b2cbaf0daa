/*
 * Enemy that, when beaten, creates an E100 from EID 90 at its own x and passes it to the stage's
 * enemy-created handling, and it reports e100 through Spanwns.
 */
using UnityEngine;

/// <summary>
/// E101Script class
/// </summary>
public class E101Script : EnemyScript, OtherEnemySpawner
{
	public HSDEnemyType[] Spanwns
	{
		get
		{
			return new HSDEnemyType[]
			{
				HSDEnemyType.e100,
			};
		}
	}

	protected override void OnBeated()
	{
		base.OnBeated();
		theStage.CreateEnemyFromEID<E100Script>(90, transform.position.x, e => { StageEventEntry.OnEnemyCreatedProc(e, Monsters.GetImplementedMonsterDataByEID(90)); });
	}
}
