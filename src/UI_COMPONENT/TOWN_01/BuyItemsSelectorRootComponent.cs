/// <summary>
/// A table view with 99 cells, each receiving the scene set by SetParentScene as its data.
/// </summary>
public class BuyItemsSelectorRootComponent : PrefabTableView {
	public SsSprite CloseButton;

	HSDLocalScene scene;

	public void SetParentScene(HSDLocalScene s) {
		scene = s;
	}

	public override object ProvideDataForCell(int i) {
		return scene;
	}

	protected override void OnStart() {
		base.OnStart();
		Init();
	}

	public bool CheckCloseButton(UnityEngine.Vector3 pos) {
		return CloseButton.CheckPointForInput(pos);
	}

	public override int MaxCells {
		get {
			return 99;
		}
	}
}
