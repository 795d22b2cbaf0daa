/// <summary>
/// On start, calls SetPictAreaTemporary on MainSprite for four named parts, each with a fixed pair
/// of coordinates.
/// </summary>
public class EquipSheetComponent
: LocalMono {
	
	public SsSprite MainSprite;
	
	protected override void OnStart ()
	{
		base.OnStart ();
		MainSprite.SetPictAreaTemporary("part 7",48,48);
		MainSprite.SetPictAreaTemporary("part 8",64,64);
		MainSprite.SetPictAreaTemporary("num (16)",16,552);
		MainSprite.SetPictAreaTemporary("part 2",720,0);
		
		
	}
}
