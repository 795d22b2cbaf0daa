/*
 * Maps touches on five assigned button objects to menu numbers 1 to 5 and forwards them through
 * OnMenuButtonTouched, which defaults to an empty handler so calling it needs no null check.
 * DefaultMenuProcess turns a menu number into a fade-out followed by a scene change.
 */
using UnityEngine;
using System;




public class GlobalMenuRoot : LocalMono
{
	public GameObject Button01;
	public GameObject Button02;
	public GameObject Button03;
	public GameObject Button04;
	public GameObject Button05;

	public System.Action<int, TouchProcessEvent> OnMenuButtonTouched = (n, e) => { };


	public override void OnTouched(GameObject source, TouchProcessEvent tpe, int button)
	{
		if (source == Button01) {
			OnMenuButtonTouched (1, tpe);
		} else if (source == Button02) {
			OnMenuButtonTouched (2, tpe);
		} else if (source == Button03) {
			OnMenuButtonTouched (3, tpe);
		} else if (source == Button04) {
			OnMenuButtonTouched (4, tpe);
		} else if (source == Button05) {
			OnMenuButtonTouched (5, tpe);
		} 
	}


	/// <summary>
	/// Acts only on Down events. Ids 1, 3, 4 and 5 each start the fader's fade-out with the scene
	/// change as its callback, so loading waits until the fade ends; any other id, including 2,
	/// does nothing.
	/// </summary>
	public static void DefaultMenuProcess(CommonFader Fader, TouchProcessEvent tpe, int menuId)
	{
		if (tpe != TouchProcessEvent.Down) {
		} else {
			switch (menuId)
			{
		case 1://キャラ強化
				Fader.PlayFadeOut ( delegate {
					Application.LoadLevel (ScenesDefinition.SceneEquipMenuName);
				});
				break;



		case 3://ダンジョンへ・ダンジョンセレクト
				Fader.PlayFadeOut ( delegate {
					WaitingScene.LoadWaitSceneForDungeonSelect();
				});
				break;

		case 4:
				Fader.PlayFadeOut ( delegate {
					WaitingScene.LoadWaitSceneForOthers();
				});
				break;
		case 5:	//オプション
				Fader.PlayFadeOut (delegate {
					Application.LoadLevel (ScenesDefinition.SceneOptionName);
				});
				break;
			}
		}
	}




}
