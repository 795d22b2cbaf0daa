/// <summary>
/// Scene component holding a fader, GUI anchors, an equipment item list, a global menu and a
/// four-state enum.
/// </summary>
public class ChangeEquipScene : HSDLocalScene {
	private enum LocalState {
		None,
		Initializing,
		FadeIn,
		Playing,
	}

	public CommonFader Fader;
	public LocalAnchorPoints GUIAnchor;
	public EquipItemCellList ItemList;
	public GlobalMenuRoot GMenu;
}
