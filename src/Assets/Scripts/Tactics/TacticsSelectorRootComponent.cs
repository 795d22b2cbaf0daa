/// <summary>
/// A table view with at most 99 cells, each of which receives the parent scene as its data.
/// SetParentScene should therefore run before cells request data. OnStart runs the base start
/// followed by Init, and CheckCloseButton hit-tests a point against CloseButton.
/// </summary>
public class TacticsSelectorRootComponent
	: PrefabTableView
{
	public SsSprite CloseButton;
	HSDLocalScene scene;
	
	public void SetParentScene(HSDLocalScene s)
	{
		scene = s;
	}
	
	public override int MaxCells {
		get {
			return 99;
		}
	}
	
	public override object ProvideDataForCell (int i)
	{
		return scene;
	}
	
	protected override void OnStart ()
	{
		base.OnStart ();
		Init();
	}
	
	public bool CheckCloseButton(UnityEngine.Vector3 pos)
	{
		return this.CloseButton.CheckPointForInput (pos);
	}
}
