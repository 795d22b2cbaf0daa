/*
 * Once the wave is cleared, it locks retiring and saves a session snapshot unless
 * MoveFromTitleToChukei is set. It then marks the floor as ending and hands control to a
 * NextFloorProcess for NextFloor.
 */
using UnityEngine;

public class EndFloorJudgement : EventObject
{
	public string NextFloor;

	public override void OnFrame()
	{
		if (theStage.IsWaveCleared())
		{
			theStage.LockMenuRetire();
			MainGameData main = theStage.GetMainGameData();
			if (!main.MoveFromTitleToChukei)
			{
				SessionState data = main.CreateCurrentSessionData(theStage.GetLocalDocuments(),
					(int)theStage.MainChara.LiveHP,
					UnixEpochTimeLogic.GetUnixEpochTime(System.DateTime.UtcNow) - main.CorrectionSec
				);
				PauseData.SaveSessionData(data);
			}
			theStage.UnregisterActionInFrame(this);


			theStage.SetStateFloorEnding();
			NextFloorProcess nfp = new NextFloorProcess(NextFloor);
			theStage.RegisterEventInFrame(nfp);
		}
	}
}
