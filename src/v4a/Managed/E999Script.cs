using UnityEngine;

public class E999Script : EnemyScript
{
	protected override void StandingFrame ()
	{
	}

	protected override void CreateRewards (MainGameData g)
	{
		if(theStage.IsTutorialMode()) {
			return;
		}	

		int coinNum = 100;

		theStage.CreateCoin(this, coinNum);

		if(TreasureItem == null) {
	
			// With no treasure, it plays the plain sound and returns before CreateTreasure.
			AudioMaster.ThisInstance.PlayWav(AudioMaster.SEId.SE12);
			return;
		} else {

			// Grades 1 and 2 play SE48, grade 3 plays SE49, and any other grade plays SE12.
			if (TreasureItem.BoxGradeForDisplay == 1 || TreasureItem.BoxGradeForDisplay == 2) {
				AudioMaster.ThisInstance.PlayWav(AudioMaster.SEId.SE48);
			} else if (TreasureItem.BoxGradeForDisplay == 3) {
				AudioMaster.ThisInstance.PlayWav(AudioMaster.SEId.SE49);
			} else {
				AudioMaster.ThisInstance.PlayWav(AudioMaster.SEId.SE12);
			}
		}

		theStage.CreateTreasure(gameObject, TreasureItem);
		// Cleared after being handed out, so a later call here takes the no-treasure path.
		TreasureItem = null;	

	}

	protected override void DamagedFrame ()
	{
		LssProc.BlinkSpriteForEnemy(ThisSprite, this, string.Empty, false, () => {});

		if(IsLive) {
			state = LocalState.Damaging;
			OnDamagedProcess ();
			
			CalcBrewVector ();
		}
		else {
			ReleaseStun ();
			OnBeated ();
			if( StatusInfo != null ) StatusInfo.gameObject.SetActive (false);
			OnEnemyRemoveHook (this);
			// Each hook runs once and is then replaced with a no-op, so a later call to it does
			// nothing.
			OnEnemyRemoveHook = (EnemyScript es) => {};
			OnEnemyBeatedByChar (this);
			OnEnemyBeatedByChar = (EnemyScript es) => {};
			CreateRewards (theStage.GetMainGameData ());
			state = LocalState.LayingDown;
			
			crashVector.SetReboundCo (0.5f);
			crashVector.SetParameters (transform.position, new Vector3 (7.75f, 12.75f, 0)
				, new Vector3 (0, -1.0f, 0)
				);
			crashVector.SetReboundHeight (EnemyPosHeight);
			
			LssProc.SetAnimeSafety (ThisSprite, DownAnimation, ThisMaterial);
			ThisSprite.AnimFrame = 0;
			ThisSprite.EndFrame = 23;
			ThisSprite.PlayCount = 1;
			LssProc.ReleaseOnfinished(ThisSprite);
			ThisSprite.Play ();
			// The down animation plays once up to frame 23, and the state counter's Ttl is set to
			// 120.
			stateCounter.Ttl = 120;
		}
	}
}
