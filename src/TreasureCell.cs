/*
 * A result cell that reveals one item. After InitProc, OnFrame counts frames and on the 60th plays
 * the cover animation and light effects, then shows the stats, frame colour and item texture,
 * raising AnimeFinishedFlag when the cover animation ends. RevealImmideate shows the same end
 * state at once and pushes the counter past 60 so the timed reveal never fires afterwards.
 * CellType chooses the polygon's texture rectangle, and WakuColor picks the frame's colour strip
 * from the item's chest type and passive skills.
 */
using UnityEngine;

public class TreasureCell : LocalSinglePolygonColored , FrameAction {
	public enum CellDisplay {
		None,
		Invisible,
		Frame01,//左上
		Frame02,//上
		Frame03,//下
		Frame04,//左下
		FrameWhite,//白枠

		Box01,// 箱
		Box02,// 箱
		Box03,// 箱
		Box04,// 箱

		// 箱のグレード(BoxGradeForDisplay)での呼び名
		BoxWood = Box01,// 0
		BoxGold = Box02,// 1
		BoxRed = Box03,// 2
		NoBox = Box04,// 3 (箱でない特別なもの)
	}
	public SsSprite ResultRareTreasure;
	public ParticleSystem RareTreasure;
	public ItemsMaster.ItemImplEntry ThisItemEntry;
	/// <summary>
	/// Frame counter for the timed reveal, reset by InitProc.
	/// </summary>
	int f;
	public bool AnimeFinishedFlag;
	public int Content;
	public Texture ContentTexture;
	public SsSprite SsStats;
	public SsSprite SsStronger;
	public SsSprite DropAmount;
	
	public GameObject SelectingIcon;
	public SsSprite CoverCell;
	public LocalSinglePolygon ItemCell;
	public LocalSinglePolygon ItemBase;
	public ParticleSystem OpenEffect;

	public ItemBaseInterface ThisItemData {
		get;
		set;
	}
	public bool IsStronger {
		get;
		set;
	}
	protected override void OnAwake() {
		base.OnAwake();
	}
	protected override void OnStart() {
		base.OnStart();
		LssProc.SetGameObjectActive(SsStats, false);
		LssProc.SetGameObjectActive(SsStronger, false);
		LssProc.SetGameObjectActive(ResultRareTreasure, false);
		ParticleExt.SetActive(RareTreasure, false);
	}

	public void InitProc() {
		f = 0;
		AnimeFinishedFlag = false;
	}
	protected override void OnDraw() {
		base.OnDraw();
	}
	
	public void OnFrame () {
		f ++;
		// Equality, not a threshold, so the reveal runs once per InitProc.
		if(f == 60) {
			PlayLightEffect();

			OpenEffect.gameObject.SetActive(true);

			// None only disables the renderer; no CellType case turns it back on.
			CellType = CellDisplay.None;
			CoverCell.gameObject.SetActive(true);
			CoverCell.AnimFrame =0;
			CoverCell.PlayCount = 1;
			CoverCell.AnimationFinished = (s) => {
				CoverCell.gameObject.SetActive(false);
				AnimeFinishedFlag = true;
			};
			CoverCell.Play();

			LssProc.SetGameObjectActive(SsStats, true);
			SsItemStatsCell.SetAttrState(SsStats, ThisItemData.ActiveAttrs);
			displayAmountOfDrop();
			LssProc.SetGameObjectActive(SsStronger, IsStronger);
			
			// AnimUV
			ItemBase.TextureLeft = WakuColor * 96;
			SetDirtyFlag();
			Debug.Log("waku color id = " + WakuColor);
			ItemBase.gameObject.SetActive(true);
			
			ItemCell.gameObject.SetActive(true);
			ItemCell.SetTexture(ContentTexture);
		}
	}
	public void SetAmountOfDrop(int amount) {
		// The amount is split into five entries that go, in order, to the parts named for
		// ten-thousands down to ones.
		var atc = SystemExt.SplitToTrimmedDigit(amount, 5);
		DropAmount.SetPictAreaTemporaryForTrimmedDigit("item_num_10000", 0, 552,16, atc[0]);
		DropAmount.SetPictAreaTemporaryForTrimmedDigit("item_num_1000", 0, 552,16, atc[1]);
		DropAmount.SetPictAreaTemporaryForTrimmedDigit("item_num_100", 0, 552,16, atc[2]);
		DropAmount.SetPictAreaTemporaryForTrimmedDigit("item_num_10", 0, 552,16, atc[3]);
		DropAmount.SetPictAreaTemporaryForTrimmedDigit("item_num_1", 0, 552,16, atc[4]);
	}
	void displayAmountOfDrop() {
		// Only these item ids show a drop count, taken from the item's Gold value.
		switch(ThisItemData.AbstractItemId) {
		case 100:
		case 101:
		case 102:
		case 103:
		case 400:
			LssProc.SetGameObjectActive(DropAmount, true);
			SetAmountOfDrop(ThisItemData.OriginalData.Gold);
			break;
		}
	}
	public int Priority {
		get {
			return -1;
		}
	}
	CellDisplay cellType;
	
	// RareをITEMでの表示だけでなく、最終的なRareCelへの加算として使われ始めているので、
	// Silver,Goldが逆転する。
	public int WakuColor {
		// Item 400 or chest type 3 gives 3; otherwise passive skills whose id is not -1 are
		// counted: three or more gives 2, one or two gives 1, none gives 0. E.g. ids {-1, 12, 30}
		// count 2 and give 1.
		get {
			if(ThisItemEntry.ItemId == 400) {
				return 3; // Xp
			}
			if(ThisItemEntry.ChestType == 3) {
				return 3;// Platinum
			}
			int cnt = 0;
			for(int i = 0; i < ThisItemData.PassiveSkills.Count; i ++ ) {
				if(ThisItemData.PassiveSkills[i].PassiveSkillId != -1) {
					cnt ++;
				}
			}
			if(3 <= cnt) {
			return 2; // 金
			} else if(1 <= cnt) {
				return 1; //銀
			}
			return 0; // 銅
		}
	}
	
	
	void PlayLightEffect() {
		// Any nonzero chest type shows the rare sprite and replays it from frame 0; type 0 hides
		// both it and the particles. Only type 3 also starts the particles.
		if(ThisItemEntry.ChestType != 0) {
			LssProc.SetGameObjectActive(ResultRareTreasure, true);
			ResultRareTreasure.AnimFrame = 0;
			ResultRareTreasure.PlayCount = 0;
			ResultRareTreasure.Play();
		}else {
			LssProc.SetGameObjectActive(ResultRareTreasure, false);
			ParticleExt.SetActive(RareTreasure, false);
		}
		if(ThisItemEntry.ChestType == 1) {
		} else if(ThisItemEntry.ChestType == 2) {
		} else if(ThisItemEntry.ChestType == 3) {
			ParticleExt.SetActive(RareTreasure, true);
			RareTreasure.Play();
		}
	}
	public void RevealImmideate() {
		// A cell without item data shows nothing.
		if(ThisItemData == null) {
			return;
		}
		PlayLightEffect();

		// Content 0 picks Frame01, 1 picks Frame03, anything else Frame04; all three set the same
		// rectangle.
		CellType = (Content == 0)? CellDisplay.Frame01 : (Content == 1)? CellDisplay.Frame03 : CellDisplay.Frame04;
		SetDirtyFlag();

		if(!ItemCell.gameObject.activeSelf) {
			ItemCell.gameObject.SetActive(true);
			ItemCell.SetTexture(ContentTexture);
		}
		
		if(ThisItemData != null) {
			LssProc.SetGameObjectActive(SsStats, true);
			SsItemStatsCell.SetAttrState(SsStats, ThisItemData.ActiveAttrs);
			
			LssProc.SetGameObjectActive(SsStronger, IsStronger);
		}
		if(ThisItemEntry != null) {
			if(ThisItemEntry.ChestType != 0) {
				LssProc.SetGameObjectActive(ResultRareTreasure, true);
				ResultRareTreasure.AnimFrame = 0;
				ResultRareTreasure.Play();
			}
			if(ThisItemEntry.ChestType == 3) {
				ParticleExt.SetActive(RareTreasure, true);
				RareTreasure.Play();
			}
		}
		
		ItemBase.TextureLeft = WakuColor * 96;
		SetDirtyFlag();
		displayAmountOfDrop();
		ItemBase.gameObject.SetActive(true);
		
		CoverCell.gameObject.SetActive(false);
		AnimeFinishedFlag = true;
		// 121 is past 60, so a later OnFrame can no longer trigger the timed reveal.
		f = 120 + 1;
	}
	public CellDisplay CellType {
		get {
			return cellType;
		}
		set {
			cellType = value;
			// Every Frame case uses the same 96 by 96 rectangle at 1664,0, while each Box case has
			// its own size; Invisible matches no case and leaves the rectangle unchanged.
			switch(cellType) {
			case CellDisplay.None:
				GetComponent<Renderer>().enabled = false;
				break;
			case CellDisplay.Frame01:
				TextureLeft = 1664;
				TextureTop = 0;
				TextureWidth = 96;
				TextureHeight = 96;
				PolygonHeight = 96;
				PolygonWidth = 96;
				break;
			case CellDisplay.Frame02:
				TextureLeft = 1664;
				TextureTop = 0;
				TextureWidth = 96;
				TextureHeight = 96;
				PolygonHeight = 96;
				PolygonWidth = 96;
				break;
			case CellDisplay.Frame03:
				TextureLeft = 1664;
				TextureTop = 0;
				TextureWidth = 96;
				TextureHeight = 96;
				PolygonHeight = 96;
				PolygonWidth = 96;
				break;
				
			case CellDisplay.Frame04:
				TextureLeft = 1664;
				TextureTop = 0;
				TextureWidth = 96;
				TextureHeight = 96;
				PolygonHeight = 96;
				PolygonWidth = 96;
				break;
			case CellDisplay.FrameWhite:
				TextureLeft = 1664;
				TextureTop = 0;
				TextureWidth = 96;
				TextureHeight = 96;
				PolygonHeight = 96;
				PolygonWidth = 96;
				break;
				
			case CellDisplay.Box01:// 翻すと開き始めるBOX
				TextureLeft = 908;
				TextureTop = 164;
				TextureWidth = 80;
				TextureHeight = 48;
				PolygonWidth = 80;
				PolygonHeight = 48;
				break;
			case CellDisplay.Box02:// 翻すと開き始めるBOX
				TextureLeft = 908;
				TextureTop = 220;
				TextureWidth = 88;
				TextureHeight = 48;
				PolygonWidth = 88;
				PolygonHeight = 48;
				break;
			case CellDisplay.Box03:// 翻すと開き始めるBOX
				TextureLeft = 908;
				TextureTop = 276;
				TextureWidth = 84;
				TextureHeight = 48;
				PolygonWidth = 84;
				PolygonHeight = 48;
				break;
			case CellDisplay.Box04:// 翻すと開き始めるBOX
				TextureLeft = 900;
				TextureTop = 332;
				TextureWidth = 96;
				TextureHeight = 56;
				PolygonWidth = 96;
				PolygonHeight = 56;
				break;
			}
		}
		
	}
}
