/*
 * Unity components that draw shop and message rows inside a recycling PrefabTableView, and the
 * popup windows opened from them. The two cell components keep a row index, read the table's data
 * source as a ShopItemDataSouce, and hide themselves when there is no data or the index is out of
 * range. Otherwise they fill their text meshes, pick an icon texture and hide named parts of their
 * SsSprite. The verify, quest and character windows share one pattern: text stays hidden while the
 * sprite plays forward, is shown in the AnimationFinished handler, and is hidden again before the
 * reverse close animation ends in a callback.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using System.Linq;

/// <summary>
/// Row cell for shop entries; each row is read as a NormalShopItemDataEntry so Price, Abstract and
/// OriginalEntry are available.
/// </summary>
public class WindowItemDisplayRootComponent : LocalMonoPrefabCellBase {

	public SsSprite MainSprite;
	public TextMesh TitleText;
	public TextMesh TitlePrice;
	public TextMesh TitleDate;
	public TextMesh DescriptionText;
	/// <summary>
	/// Backing value for ElementIndex, set by OnCreate and by the ElementIndex setter.
	/// </summary>
	private int ei;
	/// <summary>
	/// Kept so OnRecycle, which only receives an index, can replay OnCreate with the same table.
	/// </summary>
	private PrefabTableView theParent;
	private ShopItemDataSouce Source;

	public override float PrefabHeight {
		get {
			return 160.0f;
		}
	}

	public override int ElementIndex {
		get {
			return ei;
		}
		set {
			ei = value;
		}
	}

	/// <summary>
	/// The placeholder title is overwritten by refresh whenever the index falls inside the data, so
	/// it only remains when refresh returns early.
	/// </summary>
	public override void OnCreate(PrefabTableView parent, int i) {
		theParent = parent;

		TitleText.text = String.Format ("Document: {0}", i);
		ei = i;

		refresh ();
	}

	/// <summary>
	/// Hit testing is delegated to MainSprite; the returned string is whatever part name it reports
	/// at pos.
	/// </summary>
	public override string TrySsHitTest(Vector3 pos, out SsSprite sprite)
	{
		sprite = MainSprite;
		return MainSprite.GetFirstHitForInput (pos);
	}

	/// <summary>
	/// A recycled cell is rebound to a new row index by running the full create path again.
	/// </summary>
	public override void OnRecycle(int i) {
		OnCreate (theParent, i);
	}

	/// <summary>
	/// Only a ShopItemDataSouce is accepted; refresh then reads the data source from the inherited
	/// parent again, so the assignment here mainly gates the call.
	/// </summary>
	public override void OnRefresh(PrefabTableView source) {
		var s = source.DataSource.DataSource as ShopItemDataSouce;

		if (s == null) {
			return;
		}

		Source = s;

		refresh ();
	}

	/// <summary>
	/// Rebinds the cell to row ElementIndex. A missing parent, a non-shop data source or an
	/// out-of-range index deactivates the GameObject, while a null parent.DataSource returns
	/// without changing visibility.
	/// </summary>
	private void refresh()
	{
		if (parent == null) {
			this.SetGameObjectActive (false);
			return;
		}

		if (parent.DataSource == null) {
			return;
		}

		Source = parent.DataSource.DataSource as ShopItemDataSouce;
		var src = Source;

		if (Source == null) {
			this.SetGameObjectActive (false);
			return;
		}

		// For example, with Count 5, indices 0 to 4 are shown and 5 or -1 hides the cell.
		if (ElementIndex < 0 || ElementIndex >= Source.Count) {
			// do not display if element outside range
			this.SetGameObjectActive (false);
			return;
		}

		this.SetGameObjectActive (true);

		var ent = src [ElementIndex] as NormalShopItemDataEntry;

		TitleText.text = ent.Title.GetRewardMessageTitle ();
		{
			TitlePrice.text = ent.Price.ToString ();
			TitlePrice.gameObject.SetActive (true);
			TitleDate.text = string.Empty;
			TitleDate.gameObject.SetActive (false);
		}

		DescriptionText.text = ent.Abstract.GetRewardItemName ();

		// The icon comes from the master shop id, not from the display entry's own fields.
		SetShopItemIconTexture (MainSprite, ent.OriginalEntry.ShopEntryId);

		// All three kinds hide the same twelve countdown parts; only ShopItem and ShopMoney then
		// add their own changes.
		if (ent.EntryType == ShopItemDataKind.Message) {
			MainSprite.SetForceInvisibleState ("ur_hanbaishuuryou", true);
			MainSprite.SetForceInvisibleState ("ur_ato", true);
			MainSprite.SetForceInvisibleState ("colon", true);
			MainSprite.SetForceInvisibleState ("day", true);
			MainSprite.SetForceInvisibleState ("num_l_10", true);
			MainSprite.SetForceInvisibleState ("num_l_1", true);
			MainSprite.SetForceInvisibleState ("num_r_10", true);
			MainSprite.SetForceInvisibleState ("num_r_1", true);
			MainSprite.SetForceInvisibleState ("times", true);
			MainSprite.SetForceInvisibleState ("icon_nokori", true);
			MainSprite.SetForceInvisibleState ("num_left_10", true);
			MainSprite.SetForceInvisibleState ("num_left_1", true);
		} else if (ent.EntryType == ShopItemDataKind.ShopItem) {
			MainSprite.SetForceInvisibleState ("ur_hanbaishuuryou", true);
			MainSprite.SetForceInvisibleState ("ur_ato", true);
			MainSprite.SetForceInvisibleState ("colon", true);
			MainSprite.SetForceInvisibleState ("day", true);
			MainSprite.SetForceInvisibleState ("num_l_10", true);
			MainSprite.SetForceInvisibleState ("num_l_1", true);
			MainSprite.SetForceInvisibleState ("num_r_10", true);
			MainSprite.SetForceInvisibleState ("num_r_1", true);
			MainSprite.SetForceInvisibleState ("times", true);
			MainSprite.SetForceInvisibleState ("icon_nokori", true);
			MainSprite.SetForceInvisibleState ("num_left_10", true);
			MainSprite.SetForceInvisibleState ("num_left_1", true);

			// The cost type moves the currency icon's picture area; Cash leaves the area as it was
			// but the icon is still forced visible below.
			switch (ent.OriginalEntry.CostType) {
			case ShopEntriesMaster.ShopCostType.TicketBill:
				MainSprite.SetPictAreaTemporary ("manastone_icon", 1632, 440);
				break;
			case ShopEntriesMaster.ShopCostType.ManaStone:
				MainSprite.SetPictAreaTemporary ("manastone_icon", 464, 736);
				break;
			case ShopEntriesMaster.ShopCostType.Cash:
				break;
			}
			MainSprite.SetForceVisible ("manastone_icon", true);

		} else if (ent.EntryType == ShopItemDataKind.ShopMoney) {
			MainSprite.SetForceInvisibleState ("ur_hanbaishuuryou", true);
			MainSprite.SetForceInvisibleState ("ur_ato", true);
			MainSprite.SetForceInvisibleState ("colon", true);
			MainSprite.SetForceInvisibleState ("day", true);
			MainSprite.SetForceInvisibleState ("num_l_10", true);
			MainSprite.SetForceInvisibleState ("num_l_1", true);
			MainSprite.SetForceInvisibleState ("num_r_10", true);
			MainSprite.SetForceInvisibleState ("num_r_1", true);
			MainSprite.SetForceInvisibleState ("times", true);
			MainSprite.SetForceInvisibleState ("icon_nokori", true);
			MainSprite.SetForceInvisibleState ("num_left_10", true);
			MainSprite.SetForceInvisibleState ("num_left_1", true);

			// Money rows overwrite the plain price set earlier, so Price 480 is shown as "¥480".
			TitlePrice.text = string.Format ("¥{0}", ent.Price);
		}
	}

	/// <summary>
	/// Parses id as underscore-separated parts, with a letter in the second part and a number in
	/// the third. For "x_b_4", args[1] is "b" and argsIndex is 4, which loads texture 10. The id
	/// needs at least three parts. A third part that is not an integer, an unknown letter or an
	/// unlisted index leaves the icon texture unchanged.
	/// </summary>
	public static void SetShopItemIconTexture(SsSprite Target , string id)
	{
		var args = id.Split ('_');

		string targetName = "icon_pos";

		int argsIndex;

		if (!int.TryParse (args [2], out argsIndex)) {
			return;
		}

		// Letters "a" and "d" ignore the index, but it must still parse as an integer to get here.
		if (args [1] == "a") {
			Target.SetNewTexture (targetName, GetShopItemTexture(4));
		} else if(args [1] == "b")
		{
			switch (argsIndex) {
			case 1:
				Target.SetNewTexture (targetName, GetShopItemTexture(1));
				break;
			case 2:
				Target.SetNewTexture (targetName, GetShopItemTexture(2));
				break;
			case 3:
				Target.SetNewTexture (targetName, GetShopItemTexture(3));
				break;
			case 4:
			case 5:
				Target.SetNewTexture (targetName, GetShopItemTexture(10));
				break;
			}
		}
		else if(args [1] == "c")
		{
			switch (argsIndex) {
			case 1:
				Target.SetNewTexture (targetName, GetShopItemTexture(6));
				break;
			case 2:
				Target.SetNewTexture (targetName, GetShopItemTexture(7));
				break;
			case 3:
				Target.SetNewTexture (targetName, GetShopItemTexture(8));
				break;
			}
		}
		else if(args [1] == "d")
		{
			Target.SetNewTexture (targetName, GetShopItemTexture(9));
		}
		else if(args [1] == "e")
		{
			switch (argsIndex) {
			case 1:
				Target.SetNewTexture (targetName, GetShopItemTexture(0));
				break;
			case 2:
				Target.SetNewTexture (targetName, GetShopItemTexture(1));
				break;
			case 3:
				Target.SetNewTexture (targetName, GetShopItemTexture(2));
				break;
			case 4:
				Target.SetNewTexture (targetName, GetShopItemTexture(3));
				break;
			case 5:
				Target.SetNewTexture (targetName, GetShopItemTexture(10));
				break;
			case 6:
				Target.SetNewTexture (targetName, GetShopItemTexture(100));
				break;
			case 7:
				Target.SetNewTexture (targetName, GetShopItemTexture(101));
				break;
			case 8:
				Target.SetNewTexture (targetName, GetShopItemTexture(108));
				break;
			// Index 8 and 14 to 22 all load texture 108; 9 to 13 match no case and change nothing.
			case 14:
				Target.SetNewTexture (targetName, GetShopItemTexture(108));
				break;
			case 15:
				Target.SetNewTexture (targetName, GetShopItemTexture(108));
				break;
			case 16:
				Target.SetNewTexture (targetName, GetShopItemTexture(108));
				break;
			case 17:
				Target.SetNewTexture (targetName, GetShopItemTexture(108));
				break;
			case 18:
				Target.SetNewTexture (targetName, GetShopItemTexture(108));
				break;
			case 19:
				Target.SetNewTexture (targetName, GetShopItemTexture(108));
				break;
			case 20:
				Target.SetNewTexture (targetName, GetShopItemTexture(108));
				break;
			case 21:
				Target.SetNewTexture (targetName, GetShopItemTexture(108));
				break;
			case 22:
				Target.SetNewTexture (targetName, GetShopItemTexture(108));
				break;
			}
		}
	}

	/// <summary>
	/// Loads from Resources with the id zero-padded to three digits: 4 becomes
	/// "ItemImage/expen_item_icon_004" and 108 becomes "ItemImage/expen_item_icon_108".
	/// Resources.Load returns null when no asset has that path.
	/// </summary>
	public static Texture2D GetShopItemTexture(int id)
	{
		return Resources.Load<Texture2D> (String.Format ("ItemImage/expen_item_icon_{0:D3}", id));
	}

	public override GameObject ThisGameObject
	{
		get {
			return gameObject;
		}
	}
}
	
/// <summary>
/// Row cell for messages. Its lifecycle matches the shop cell, but it reads entries without a cast,
/// shows the message start as the date, and may load its icon asynchronously.
/// </summary>
public class WindowMessageCellDisplayRootComponent : LocalMonoPrefabCellBase {

	public SsSprite MainSprite;
	public TextMesh TitleText;
	public TextMesh TitlePrice;
	public TextMesh TitleDate;
	public TextMesh DescriptionText;
	private int ei;
	private PrefabTableView theParent;
	private ShopItemDataSouce Source;

	public override float PrefabHeight {
		get {
			return 160.0f;
		}
	}

	public override string TrySsHitTest(Vector3 pos, out SsSprite sprite)
	{
		sprite = MainSprite;
		return MainSprite.GetFirstHitForInput (pos);
	}

	public override int ElementIndex {
		get {
			return ei;
		}
		set {
			ei = value;
		}
	}

	public override void OnCreate(PrefabTableView parent, int i) {
		theParent = parent;

		TitleText.text = String.Format ("Document: {0}", i);
		ei = i;

		refresh ();
	}

	public override void OnRecycle(int i) {
		OnCreate (theParent, i);
	}

	public override void OnRefresh(PrefabTableView source) {
		var s = source.DataSource.DataSource as ShopItemDataSouce;

		if (s == null) {
			return;
		}

		Source = s;

		refresh ();
	}

	private void refresh()
	{
		if (parent == null) {
			this.SetGameObjectActive (false);
			return;
		}

		if (parent.DataSource == null) {
			return;
		}

		Source = parent.DataSource.DataSource as ShopItemDataSouce;
		var src = Source;

		if (Source == null) {
			this.SetGameObjectActive (false);
			return;
		}

		if (ElementIndex < 0 || ElementIndex >= Source.Count) {
			// do not display if element outside range
			this.SetGameObjectActive (false);
			return;
		}

		this.SetGameObjectActive (true);

		var ent = src [ElementIndex];


		TitleText.text = ent.Title.GetRewardMessageTitle ();
		{
			// Message rows have no price, so the price text is cleared and the date shows
			// MessageBegin as given.
			TitlePrice.text = string.Empty;
			TitleDate.text = ent.MessageBegin;
		}
			
		DescriptionText.text = ent.Title.GetRewardItemName ();

		// setup texture

		if (ent.IsHeaderIconFromAssetBundle()) 
		{
			// The asset-bundle texture arrives in a callback after refresh has returned. The
			// failure callback is empty, so on failure the sprite keeps whatever texture it
			// already had.
			HSDLocalScene.TryGetScene (scene => {
				scene.GetAssetBundleAsTexture (
					ItemIcons.GetItemIconAssetBundlePathById(ent.HeaderAssetBundleIconEquipId), 
					tex => {
						MainSprite.SetNewTexture("icon_pos" , tex);
					},
					www => {
					}					
				);
			});
				
		} else {
			// Without an asset bundle the texture is loaded synchronously from the entry's
			// HeaderIcon.
			MainSprite.SetNewTexture ("icon_pos", PossesionRootComponent.GetItemImageResourceTexture (ent.HeaderIcon));
		}

		// Only Message rows reset the countdown parts; other kinds keep their current part
		// visibility.
		if (ent.EntryType == ShopItemDataKind.Message) {
			SetInitialInvisibleState (MainSprite);
		} 
	}

	/// <summary>
	/// Hides fifteen named parts: the twelve the shop cell hides plus num_day_10, num_day_1 and
	/// icon_day. The verify window calls it each time it opens.
	/// </summary>
	public static void SetInitialInvisibleState(SsSprite Target)
	{
		Target.SetForceInvisibleState ("ur_hanbaishuuryou", true);
		Target.SetForceInvisibleState ("ur_ato", true);
		Target.SetForceInvisibleState ("colon", true);
		Target.SetForceInvisibleState ("day", true);
		Target.SetForceInvisibleState ("num_l_10", true);
		Target.SetForceInvisibleState ("num_l_1", true);
		Target.SetForceInvisibleState ("num_r_10", true);
		Target.SetForceInvisibleState ("num_r_1", true);
		Target.SetForceInvisibleState ("times", true);
		Target.SetForceInvisibleState ("icon_nokori", true);
		Target.SetForceInvisibleState ("num_left_10", true);
		Target.SetForceInvisibleState ("num_left_1", true);
		Target.SetForceInvisibleState ("num_day_10", true);
		Target.SetForceInvisibleState ("num_day_1", true);
		Target.SetForceInvisibleState ("icon_day", true);
	}

	public override GameObject ThisGameObject
	{
		get {
			return gameObject;
		}
	}
}

/// <summary>
/// Popup for one shop or message entry that opens with a forward sprite animation, closes with a
/// reverse one, and reports which button closed it.
/// </summary>
public class WindowMessageVerifyRootComponent : LocalMono
{
	public SsSprite MainSprite;
	public TextMesh DetailText;
	public TextMesh TitlePrice;
	public TextMesh TitleDate;
	public TextMesh DescriptionText;
	/// <summary>
	/// Defaults are empty delegates, so CloseWindow can invoke them without a null check.
	/// </summary>
	public Action OnWindowClosedWithClose = () => { };
	public Action OnWindowClosedWithSubmit = () => { };

	/// <summary>
	/// Puts the window and its texts into the hidden state that OpenWindow starts from.
	/// </summary>
	public void InitComponent()
	{
		MainSprite.SetGameObjectActive (false);
		DetailText.gameObject.SetActive (false);
		TitlePrice.gameObject.SetActive (false);
		DescriptionText.gameObject.SetActive (false);
		this.SetGameObjectActive (false);
	}

	/// <summary>
	/// Returns false without showing anything when source is not a ShopItemDataSouce or n is
	/// outside 0 to Count-1. A null source opens the window with no new text. Text is filled only
	/// in AnimationFinished, so it appears after the open animation.
	/// </summary>
	public bool OpenWindow(PrefabTableViewDataSource source, int n , Action onWindowOpened)
	{
		WindowMessageCellDisplayRootComponent.SetInitialInvisibleState (MainSprite);

		if(source == null)
		{
			this.SetGameObjectActive (true);
			MainSprite.SetGameObjectActive (true);
			MainSprite.PlayDirection = SsAnimePlayDirection.Forward;
			MainSprite.PlayCount = 1;
			// In the null-source case the texts are shown without new values, so they keep their
			// previous content.
			MainSprite.AnimationFinished = sss => {
				DetailText.gameObject.SetActive (true);
				TitlePrice.gameObject.SetActive (true);
				DescriptionText.gameObject.SetActive (true);
				// The finish handler is released before onWindowOpened runs.
				MainSprite.ReleaseOnfinished ();
				onWindowOpened ();
			};
			MainSprite.Play ();
			return true;
		}
		else
		{
			var ds = source.DataSource as ShopItemDataSouce;

			if (ds == null) {
				return false;
			}

			if (n < 0 || n >= ds.Count) {
				return false;
			}

			// ent is captured by the finish handler, so the row is read now but displayed when the
			// animation ends.
			var ent = ds [n];

			this.SetGameObjectActive (true);
			MainSprite.SetGameObjectActive (true);
			MainSprite.PlayDirection = SsAnimePlayDirection.Forward;
			MainSprite.PlayCount = 1;
			MainSprite.AnimationFinished = sss => {

				if(ent.EntryType == ShopItemDataKind.Message)
				{
					DetailText.gameObject.SetActive (true);
					// Message entries hide the price and take their description from the title.
					TitlePrice.gameObject.SetActive (false);
					DescriptionText.gameObject.SetActive (true);
					DescriptionText.text = ent.Title.GetRewardMessageTitle ();
					TitleDate.text = ent.MessageBegin;

					DetailText.text = ent.Title.GetMessageContents ();
					if(ent.IsHeaderIconFromAssetBundle()) 
					{
						HSDLocalScene.TryGetScene (scene => {
							scene.GetAssetBundleAsTexture (
								ItemIcons.GetItemIconAssetBundlePathById(ent.HeaderAssetBundleIconEquipId), 
								tex => {
									MainSprite.SetNewTexture("icon_pos" , tex);
								},
								www => {
								}					
							);
						});

					} else {
						MainSprite.SetNewTexture ("icon_pos", PossesionRootComponent.GetItemImageResourceTexture (ent.HeaderIcon));
					}

				} 
				else
				{
					DetailText.gameObject.SetActive (true);
					TitlePrice.gameObject.SetActive (true);
					// Whole days left decide the layout: LimitTime 2 days 5 hours ahead gives Days
					// 2 and the day layout, while 20 hours ahead gives Days 0 and the
					// hours-and-minutes layout.
					if((ent.LimitTime).Subtract(DateTime.UtcNow).Days >= 1)
					{
						setUketoriKigenVisible (MainSprite , true , ent.LimitTime);
					}
					else
					{
						setUketoriKigenVisible (MainSprite , false , ent.LimitTime);
					}
					DescriptionText.gameObject.SetActive (true);
					DetailText.text = ent.Abstract;
					DescriptionText.text = ent.Descripion;
				}
				MainSprite.ReleaseOnfinished ();
				onWindowOpened ();
			};
			MainSprite.Play ();
			return true;
		}
	}

	/// <summary>
	/// Texts are hidden at once; the sprite and the window are deactivated only after the reverse
	/// animation, and then onWindowClosed runs.
	/// </summary>
	public void CloseWindow(Action onWindowClosed)
	{
		DetailText.gameObject.SetActive (false);
		TitlePrice.gameObject.SetActive (false);
		DescriptionText.gameObject.SetActive (false);

		MainSprite.PlayDirection = SsAnimePlayDirection.Reverse;
		MainSprite.PlayCount = 1;
		MainSprite.AnimationFinished = sss => {
			MainSprite.SetGameObjectActive (false);
			MainSprite.ReleaseOnfinished ();
			this.SetGameObjectActive (false);
			onWindowClosed ();
		};
		MainSprite.Play ();
	}

	/// <summary>
	/// A close hit blinks and closes with OnWindowClosedWithClose; a buy hit plays SE01 and closes
	/// with OnWindowClosedWithSubmit. The result is false in every case.
	/// </summary>
	public bool MouseProc(Vector3 pos)
	{
		if (MainSprite.CheckPointForInput (pos, "bt_close")) 
		{
			closeProcess ();
		} 
		else if (MainSprite.CheckPointForInput (pos, "bt_buy")) 
		{
			LssProc.BlinkSprite (MainSprite, this , "bt_buy" , false , delegate {
				AudioMaster.ThisInstance.PlayWav (AudioMaster.SEId.SE01);
				CloseWindow (OnWindowClosedWithSubmit);
			});
		}
		return false;
	}

	private void closeProcess()
	{
		// Blinks "bt_close_on", while the hit test checks "bt_close". Plays SE02, then closes with
		// the close callback.
		LssProc.BlinkSprite (MainSprite, this, "bt_close_on", false, delegate {
			AudioMaster.ThisInstance.PlayWav (AudioMaster.SEId.SE02);
			CloseWindow (OnWindowClosedWithClose);
		});
	}

	/// <summary>
	/// The back key takes the same path as the close button.
	/// </summary>
	public void BackKeyProcess()
	{
		closeProcess ();
	}

	/// <summary>
	/// Either shows whole days in the left digit pair and hides the colon and right pair, or shows
	/// hours on the left and minutes on the right around the colon.
	/// </summary>
	private static void setUketoriKigenVisible(SsSprite TargetSprite , bool isDaily , DateTime date)
	{
		if (isDaily) {
			TargetSprite.SetForceVisible ("colon", false);
			TargetSprite.SetForceVisible ("day", true);
			TargetSprite.SetForceVisible ("num_l_10", true);
			TargetSprite.SetForceVisible ("num_l_1", true);
			TargetSprite.SetForceVisible ("num_r_10", false);
			TargetSprite.SetForceVisible ("num_r_1", false);

			{
				var spanDateForVisible = date.Subtract (DateTime.UtcNow);
				// A value of 7 has length 1, so the tens slot gets the base picture area and the
				// ones slot gets digit 7; 12 puts splitted[0] in the tens slot and splitted[1] in
				// the ones slot. Only the first two digits of a longer value are drawn.
				int v = spanDateForVisible.Days;

				int[] splitted = SystemExt.SplitToDigit (v, v.ToString ().Length);

				if(v.ToString().Length == 1)
				{
					TargetSprite.SetPictAreaTemporary("num_l_10", 40, 784);
					TargetSprite.SetPictAreaTemporaryForTrimmedDigit("num_l_1", 40, 784, 24, splitted [0]);
				}
				else
				{
					TargetSprite.SetPictAreaTemporaryForTrimmedDigit("num_l_10", 40, 784, 24, splitted [0]);
					TargetSprite.SetPictAreaTemporaryForTrimmedDigit("num_l_1", 40, 784, 24, splitted [1]);
				}
			}
		} else {
			TargetSprite.SetForceVisible ("colon", true);
			TargetSprite.SetForceVisible ("day", false);
			TargetSprite.SetForceVisible ("num_l_10", true);
			TargetSprite.SetForceVisible ("num_l_1", true);
			TargetSprite.SetForceVisible ("num_r_10", true);
			TargetSprite.SetForceVisible ("num_r_1", true);

			{
				var spanDateForVisible = date.Subtract (DateTime.UtcNow);
				// Hours and Minutes are the components of the remaining span, 0 to 23 and 0 to 59
				// while the limit is in the future.
				int v = spanDateForVisible.Hours;

				int[] splitted = SystemExt.SplitToDigit (v, v.ToString ().Length);

				{
					var ospanDateForVisible = date.Subtract (DateTime.UtcNow);
					int ov = ospanDateForVisible.Minutes;
					int[] osplitted = SystemExt.SplitToDigit (ov, ov.ToString ().Length);

					if (v.ToString ().Length == 1) {
						TargetSprite.SetPictAreaTemporary ("num_l_10", 40, 808);
						TargetSprite.SetPictAreaTemporaryForTrimmedDigit ("num_l_1", 40, 808, 24, splitted [0]);
					} else {
						TargetSprite.SetPictAreaTemporaryForTrimmedDigit ("num_l_10", 40, 808, 24, splitted [0]);
						TargetSprite.SetPictAreaTemporaryForTrimmedDigit ("num_l_1", 40, 808, 24, splitted [1]);
					}

					if (ov.ToString ().Length == 1) {
						TargetSprite.SetPictAreaTemporary ("num_r_10", 40, 808);
						TargetSprite.SetPictAreaTemporaryForTrimmedDigit ("num_r_1", 40, 808, 24, osplitted [0]);
					} else {
						TargetSprite.SetPictAreaTemporaryForTrimmedDigit ("num_r_10", 40, 808, 24, osplitted [0]);
						TargetSprite.SetPictAreaTemporaryForTrimmedDigit ("num_r_1", 40, 808, 24, osplitted [1]);
					}
				}

			}
		}
	}
}

/// <summary>
/// Quest summary window with three quest lines, three reward texts and three check marks.
/// </summary>
public class WindowQuestInDungeonSelectComponent : LocalMono {

	public SsSprite MainWindow;
	public TextMesh QuestLine1;
	public TextMesh QuestLine2;
	public TextMesh QuestLine3;
	public TextMesh RewardText1;
	public TextMesh RewardText2;
	public TextMesh RewardText3;

	public Action OnWindowClosed = () => {};

	/// <summary>
	/// Toggles only the renderers; the text GameObjects stay active.
	/// </summary>
	private void SetTextsEnable(bool e) {
		QuestLine1.SetRendererEnable (e);
		QuestLine2.SetRendererEnable (e);
		QuestLine3.SetRendererEnable (e);
		RewardText1.SetRendererEnable (e);
		RewardText2.SetRendererEnable (e);
		RewardText3.SetRendererEnable (e);
	}

	/// <summary>
	/// quest and rewards need at least three items. Each quest line is formatted with its progress
	/// pair, so "Defeat {0}/{1}" with (2, 5) becomes "Defeat 2/5". If the format or progress lookup
	/// throws, the raw quest text is used.
	/// </summary>
	public void OpenWindow(
		bool[] states , 
		string[] quest , 
		string[] rewards , 
		List<UniRx.Tuple<int, int>> beatCProgress,
		Action OnWindowOpened)
	{
		SetTextsEnable (false);

		SetCheckState (states);
		try
		{
			QuestLine1.text = string.Format(quest[0] , beatCProgress[0].Item1 , beatCProgress[0].Item2);
		}
		catch (Exception)
		{
			QuestLine1.text = quest [0];
		}
		try
		{
			QuestLine2.text = string.Format(quest[1] , beatCProgress[1].Item1, beatCProgress[1].Item2);
		}
		catch (Exception)
		{
			QuestLine2.text = quest [1];
		}
		try
		{
			QuestLine3.text = string.Format(quest[2] , beatCProgress[2].Item1, beatCProgress[2].Item2);
		}
		catch (Exception)
		{
			QuestLine3.text = quest [2];
		}

		// Rewards are assigned directly, with no fallback like the quest lines have.
		RewardText1.text = rewards [0];
		RewardText2.text = rewards [1];
		RewardText3.text = rewards [2];

		MainWindow.PlayDirection = SsAnimePlayDirection.Forward;
		// Texts are enabled only after the open animation, and only then is OnWindowOpened called.
		MainWindow.AnimationFinished = sss => {
			SetTextsEnable (true);
			OnWindowOpened ();
		};
		MainWindow.Play ();
	}

	/// <summary>
	/// Index 0 maps to part "check01", 1 to "check02", and so on. A true state shows the check and
	/// false hides it. A null array becomes three false values, which hides all three.
	/// </summary>
	public void SetCheckState(bool[] states)
	{
		if (states == null) {
			states = new  bool[3];
		}

		for (int i = 0; i < states.Length; i++) 
		{
			var name = String.Format ("check{0:D2}" , i+1);
			MainWindow.SetForceInvisibleState (name, !states [i]);
		}
	}

	/// <summary>
	/// Returns true only when the close button was hit, so callers can stop handling that input.
	/// </summary>
	public bool MouseProc(Vector3 pos)
	{
		if (MainWindow.CheckPointForInput (pos, "bt_close")) 
		{
			closeProcess();
			return true;
		} 
		return false;
	}

	public void BackKeyProcess()
	{
		closeProcess ();
	}

	/// <summary>
	/// After the blink, the texts are hidden and the window plays in reverse. SE02 plays and
	/// OnWindowClosed runs only when that animation ends.
	/// </summary>
	void closeProcess()
	{
		LssProc.BlinkSprite (MainWindow, this, "bt_close_on", false, delegate {
			SetTextsEnable(false);
			MainWindow.PlayDirection = SsAnimePlayDirection.Reverse;
			MainWindow.AnimationFinished = sss => {
				AudioMaster .ThisInstance.PlayWav (AudioMaster.SEId.SE02);
				OnWindowClosed ();
			};
			MainWindow.Play ();
		});
	}

}

/// <summary>
/// Dialog that opens and closes with LssProc animations and shows two lines of cost text.
/// </summary>
public class WindowsCharaGetDialogComponent : LocalMono
{
	public SsSprite MainWindow;
	public TextMesh LeftText;
	public TextMesh RightText;

	/// <summary>
	/// Everything starts inactive, so OpenDialog is what makes the dialog appear.
	/// </summary>
	protected override void OnStart ()
	{
		base.OnStart ();
		MainWindow.SetGameObjectActive (false);
		LeftText.SetGameObjectActive (false);
		RightText.SetGameObjectActive (false);
	}

	public void OpenDialog()
	{
		MainWindow.SetGameObjectActive (true);
		// The texts become active only after the forward animation finishes.
		MainWindow.AnimationFinished = sss => {
			MainWindow.ReleaseOnfinished ();
			LeftText.SetGameObjectActive (true);
			RightText.SetGameObjectActive (true);
		};
		LssProc.PlayForward (new SsSprite[] { MainWindow });
	}

	/// <summary>
	/// Texts are hidden before the reverse animation, and onClosed runs after the window has been
	/// deactivated.
	/// </summary>
	public void CloseDialog(System.Action onClosed)
	{
		LeftText.SetGameObjectActive (false);
		RightText.SetGameObjectActive (false);
		MainWindow.AnimationFinished = sss => {
			MainWindow.ReleaseOnfinished ();
			MainWindow.SetGameObjectActive (false);
			onClosed ();
		};
		LssProc.PlayReverse (new SsSprite[] { MainWindow });
	}

	public void SetDialogText(CharaPersonalMaster.PersonalEntry dat)
	{
		// The left text is a fixed label followed by "×" and the stone price.
		LeftText.text = string.Format ("マナストーン×{0}", dat.RelatedShopData.StonePrice);
		RightText.text = ComsumableItemMaster.CreateSpecialsCostDescription (dat.RelatedShopData.SpecialInfo);
	}
}
