/*
 * Runs a skit scene. Once master data is loaded, it downloads six character standing images and
 * the skit scenario bundle, builds the scenario master and plays every scenario through a
 * SkitPlayer that drives cab. When playback finishes it loads the Title level. The state field
 * lets clicks reach the player only after loading has finished.
 */
using UnityEngine;


public class SkitWorking : HSDLocalScene
{
	private enum LocalState
	{
		None,
		Loading,
		Done,
	}

    public CharaAndBaloon cab;

	public SkitPlayer player;

	/// <summary>
	/// Done is set only inside the download callback, so it means the scenario is parsed and
	/// playing.
	/// </summary>
	LocalState state = LocalState.None;

	protected override void OnStart()
	{
		base.OnStart();

		// The player is wired here, before the load callbacks run, because those callbacks call
		// PlayScenarioAll and CineIn on it.
		player = new SkitPlayer();
		player.ParentScene = this;

		player.Actor1 = cab;
		player.OnScenePlayFinished = () =>
		{
			UnityEngine.Application.LoadLevel("Title");
		};

		state = LocalState.Loading;

		masterListManager.StartLoadMasterIfNotLoaded(this, () =>
		{
			InitReserveLoading();

			AddReserveLoadingAssetBundles(new []{
                CharaImages.GetCharaStandingImageAssetBundlePath(1),
				CharaImages.GetCharaStandingImageAssetBundlePath(2),
				CharaImages.GetCharaStandingImageAssetBundlePath(3),
				CharaImages.GetCharaStandingImageAssetBundlePath(4),
				CharaImages.GetCharaStandingImageAssetBundlePath(5),
				CharaImages.GetCharaStandingImageAssetBundlePath(6),
			});
            AddReserveLoadingAssetBundle(SkitScenarioMaster.AssetBundlePath);

			StartReservedDownload(() =>
			{
				SkitScenarioMaster.InitInstance(GetDownloadedAssetAsString(SkitScenarioMaster.AssetBundlePath));
				player.PlayScenarioAll(SkitScenarioMaster.GetAllScenario());
				player.CineIn();
				state = LocalState.Done;
			});
		}, () =>
		{
		});
	}

	protected override void OnPlayerUpdate()
	{
		base.OnPlayerUpdate();

		if (state == LocalState.Done)
		{
			if (Input.GetMouseButtonDown(0))
			{
				player.OnClicked(Camera.main);
			}
		}
	}
}
