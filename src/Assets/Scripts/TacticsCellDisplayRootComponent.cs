/*
 * Draws one row of a scrolling tactics list. The table view creates or recycles the cell with a
 * row index, and refresh then pulls the matching TacticsDataEntry from the table's data source and
 * draws it onto MainSprite. An undeveloped entry gets the default animation with its cost, caravan
 * level, duration, reward and lock parts. A developed entry only switches to the alternate
 * animation. Numbers are drawn by choosing a picture area on the sprite sheet for each digit, not
 * through text.
 */
using UnityEngine;

public class TacticsCellDisplayRootComponent : LocalMonoPrefabCellBase
{
	public SsSprite MainSprite;
	public SsAnimation Default;
	public SsAnimation DevelopedVer;
	//
	public TextMesh TitleText;
	public TextMesh DescriptionText;
	public SsSprite RewardIcon;
	//
	int ei = 0;
	PrefabTableView theParent = null;
	//
	TacticsDataSource Source = null;
	
	/// <summary>
	/// Fixed row height the table uses to lay out every cell of this type.
	/// </summary>
	public override float PrefabHeight
	{
		get
		{
			return 230.0f;
		}
	}
	
	public override string TrySsHitTest (Vector3 pos, out SsSprite sprite)
	{
		sprite = MainSprite;
		
		return MainSprite.GetFirstHitForInput(pos);
	}
	
	public override int ElementIndex
	{
		get
		{
			return ei;
		}
		set
		{
			ei = value;
		}
	}
	
	/// <summary>
	/// Used for both first creation and recycling; refresh overwrites the placeholder title once an
	/// entry is found.
	/// </summary>
	public override void OnCreate (PrefabTableView parent, int i)
	{
		this.theParent = parent;
		
		TitleText.text = string.Format("Document: {0}", i);
		
		this.ei = i;
		
		refresh();
	}
	
	/// <summary>
	/// Recycling keeps the parent captured at creation and only rebinds to the new index.
	/// </summary>
	public override void OnRecycle (int i)
	{
		OnCreate(theParent, i);
	}
	
	/// <summary>
	/// A data source of any other type is ignored, leaving the cell as it was.
	/// </summary>
	public override void OnRefresh (PrefabTableView source)
	{
		TacticsDataSource ds = source.DataSource.DataSource as TacticsDataSource;
		if(ds == null)
		{
			return;
		}
		Source = ds;
		refresh();
	}
	
	/// <summary>
	/// Hides the cell when there is no parent, no tactics data source, or an index outside
	/// 0..Count-1. If the parent has no data source yet, it returns without changing visibility.
	/// </summary>
	void refresh()
	{
		if(parent == null)
		{
			this.SetGameObjectActive(false);
			return;
		}
		if(parent.DataSource == null)
		{
			return;
		}
		// The source is read from the parent again on every refresh, so this line, not OnRefresh,
		// decides what is drawn.
		Source = parent.DataSource.DataSource as TacticsDataSource;
		TacticsDataSource ds = this.Source;
		if(Source == null)
		{
			this.SetGameObjectActive(false);
			return;
		}
		if(ElementIndex < 0 || ElementIndex >= Source.Count)
		{
			this.SetGameObjectActive(false);
			return;
		}
		
		this.SetGameObjectActive(true);
		
		TacticsDataEntry ent = ds[ElementIndex];
		
		if(! ent.isDeveloped)
		{
			MainSprite.Animation = Default;
			
			this.setCoin(ent.CostCoin, ent.EnoughCost);
			this.setCaravanLevel(ent.CaravanLevel, ent.EnoughCaravanLevel);
			this.setMinutesVisible(ent.Minutes);
			
			//ここで報酬アイテムアイコンの処理を記述
			this.MainSprite.SetForceVisible("reward_icon", ent.RewardId != string.Empty);
			
			MainSprite.SetForceVisible("lock_icon", !ent.CanDevelop);
			
			setDevButtonDisplay(false);
		}
		else
		{
			MainSprite.Animation = DevelopedVer;
		}
		
		TitleText.text = ent.TacticsName;
		DescriptionText.text = ent.Description;
		
		// The separate reward icon shows only while the entry still has a reward to earn: a
		// non-empty reward id and not yet developed.
		this.RewardIcon.SetGameObjectActive(ent.RewardId != string.Empty && ! ent.isDeveloped);
	}
	
	#region implemented abstract members of PrefabTableView.Cell
	public override GameObject ThisGameObject {
		get {
			return this.gameObject;
		}
	}
	#endregion
	
	#region LocalMethods
	
	/// <summary>
	/// true selects the button picture at 168,792 and shows the stone digits; false selects 0,720
	/// and hides them.
	/// </summary>
	void setDevButtonDisplay(bool b)
	{
		if(!b)
		{
			MainSprite.SetPictAreaTemporary("bt_comp", 0, 720);
			this.setMahousekiVisible(false);
		}
		else
		{
			MainSprite.SetPictAreaTemporary("bt_comp", 168, 792);
			this.setMahousekiVisible(true);
		}
	}
	
	void setMahousekiVisible(bool b)
	{
		MainSprite.SetForceVisible("ms_num_1000", b);
		MainSprite.SetForceVisible("ms_num_100", b);
		MainSprite.SetForceVisible("ms_num_10", b);
		MainSprite.SetForceVisible("ms_num_1", b);
	}
	
	/// <summary>
	/// A duration of an hour or more shows only whole hours, in the hundreds slot, and drops the
	/// leftover minutes: 125 becomes 2*100 = 200. A shorter duration is split into plain digits
	/// with the thousands slot set to -1, so 45 fills the tens and ones slots.
	/// </summary>
	void setMinutesVisible(int m)
	{
		int minutes = m;
		
		int[] hex_digit = null;
		
		if(m >= 60)
		{
			minutes = ((int)m / 60) * 100;
			hex_digit = SystemExt.SplitToTrimmedDigit(minutes, 4);
		}
		else
		{
			hex_digit = SystemExt.SplitToDigit(minutes, 4);
			hex_digit[0] = -1;
		}
		
		int xx = 256;
		int yy = 704;
		int cell = 24;
		
		MainSprite.SetPictAreaTemporaryForTrimmedDigit("bt_num_1000", xx, yy, cell, hex_digit[0]);
		MainSprite.SetPictAreaTemporaryForTrimmedDigit("bt_num_100",  xx, yy, cell, hex_digit[1]);
		MainSprite.SetPictAreaTemporaryForTrimmedDigit("bt_num_10",   xx, yy, cell, hex_digit[2]);
		MainSprite.SetPictAreaTemporaryForTrimmedDigit("bt_num_1",    xx, yy, cell, hex_digit[3]);
	}	
	
	/// <summary>
	/// canDev picks the picture-area origin the digits are cut from: 0,552 when the cost is met and
	/// 328,760 when it is not, with a cell size of 16.
	/// </summary>
	void setCoin(int c, bool canDev)
	{
		int[] hex_digit = SystemExt.SplitToTrimmedDigit(c, 6);
		
		int x = !canDev ? 328: 0;
		int y = !canDev ? 760 : 552;
		
		MainSprite.SetPictAreaTemporaryForTrimmedDigit("coin_num_100000", x, y, 16, hex_digit[0]);
		MainSprite.SetPictAreaTemporaryForTrimmedDigit("coin_num_10000",  x, y, 16, hex_digit[1]);
		MainSprite.SetPictAreaTemporaryForTrimmedDigit("coin_num_1000",   x, y, 16, hex_digit[2]);
		MainSprite.SetPictAreaTemporaryForTrimmedDigit("coin_num_100",    x, y, 16, hex_digit[3]);
		MainSprite.SetPictAreaTemporaryForTrimmedDigit("coin_num_10",     x, y, 16, hex_digit[4]);
		MainSprite.SetPictAreaTemporaryForTrimmedDigit("coin_num_1",      x, y, 16, hex_digit[5]);
	}
	
	/// <summary>
	/// Same scheme as setCoin, for three digits, using origin 1024,440 when the level is met and
	/// 1168,560 when it is not.
	/// </summary>
	void setCaravanLevel(int lv, bool canDev)
	{
		int[] hex_digit = SystemExt.SplitToTrimmedDigit(lv, 3);
		
		int x = !canDev ? 1168: 1024;
		int y = !canDev ? 560 : 440;
		
		MainSprite.SetPictAreaTemporaryForTrimmedDigit("lv_num_100", x, y, 16, hex_digit[0]);
		MainSprite.SetPictAreaTemporaryForTrimmedDigit("lv_num_10",  x, y, 16, hex_digit[1]);
		MainSprite.SetPictAreaTemporaryForTrimmedDigit("lv_num_1",   x, y, 16, hex_digit[2]);
	}
	
	#endregion
}
