/// <summary>
/// Builds asset-bundle and Resources paths for audio, character, dungeon, home, item, skill,
/// opening and window images from numeric or string ids. Numbers are zero-padded with D2 or D3,
/// which set a minimum width, so 100 still formats as 100. The item helpers look up ItemsMaster
/// entries to get the icon class and name.
/// </summary>
public static class AudioSourceMaster
{
	/// <summary>
	/// BGM01 resolves to bgm01.wav.mobile and CaravanBGM to bgm22.wav.mobile through GetFieldBGM.
	/// </summary>
	public static	string BGM01 {		get { return GetFieldBGM(1);			}	}
	public static	string CaravanBGM {		get { return GetFieldBGM(22);			}	}

	public static string GetFieldBGM(int no)
	{
		return string.Format("assets/exportitemroot/sound/bgm/bgm{0:D2}.wav.mobile", no);
	}

	public static string	GetJingle(int no)
	{
		return string.Format("assets/exportitemroot/sound/bgm/jingle{0:D2}.wav.mobile", no);
	}

}

public static class CharaImages
{
	public static string GetCharaFaceIconAssetBundlePath(int id)
	{
		return string.Format("assets/exportitemroot/charaimages/ch{0:D2}_face.png.mobile", id);
	}

	public static string GetCharaStandingImageAssetBundlePath(int id)
	{
		return string.Format("assets/exportitemroot/charaimages/ch{0:D2}.png.mobile", id);
	}

	/// <summary>
	/// The prefix properties here are the leading parts of the paths the matching Get methods
	/// build; for example, id 12 gives chara_012.png.mobile.
	/// </summary>
	public static string CharaTextureForDungeonAssetBundlePathBase
	{
		get {
			return "assets/exportitemroot/charaimages/chara_";
		}
	}

	public static string GetCharaTextureForDungeonAssetBundlePath(int id)
	{
		return string.Format("assets/exportitemroot/charaimages/chara_{0:D3}.png.mobile", id);
	}

	public static string StandingImage
	{
		get { return "assets/exportitemroot/charaimages/ch"; }
	}

	/// <summary>
	/// A string accepted by IsNumeric goes through the numeric builder, so "3" gives
	/// ch03.png.mobile, while any other id is used as the file name, as in boss.png.mobile.
	/// </summary>
	public static string GetStandingImageAssetBundlePath(string id)
	{
		var iid=0;
		if (id.IsNumeric (out iid)) {
			return GetCharaStandingImageAssetBundlePath (iid);
		}
		return string.Format("assets/exportitemroot/charaimages/{0}.png.mobile", id);
	}

	public static string LoadingImage
	{
		get { return "assets/exportitemroot/loadingimage/loadingimage_ch"; }
	}

	public static string GetLoadingImage(int id)
	{
		return string.Format("assets/exportitemroot/loadingimage/loadingimage_ch{0:D2}.png.mobile", id);
	}

	public static string LoadingChara
	{
		// The trailing 0 in this prefix plus D2 padding yields three digits, so id 5 gives
		// loading_chara_005.
		get { return "assets/exportitemroot/loadingsdchar/loading_chara_0"; }
	}

	public static string GetLoadingSDCharImage(int id)
	{
		return string.Format("assets/exportitemroot/loadingsdchar/loading_chara_0{0:D2}.png.mobile", id);
	}

    public static string DisplayInfo
    {
        get
        {
            return "assets/exportitemroot/loading_def";
        }
    }

    /// <summary>
    /// Returns two paths per id, interleaved: ids {1, 7} give face ch01, dungeon chara_001, face
    /// ch07, dungeon chara_007.
    /// </summary>
    public static string[] GetCharaImagePathes(int[] ids)
    {
        string[] arr = new string[ids.Length * 2];
        for (int i = 0; i < ids.Length; i++)
        {
            arr[i * 2] = GetCharaFaceIconAssetBundlePath(ids[i]);
            arr[i * 2 + 1] = GetCharaTextureForDungeonAssetBundlePath(ids[i]);
        }
        return arr;
    }
}

public class DungeonIconImage
{
	public DungeonIconImage ()
	{
	}

	public static string AssetBundlePath(int no)
	{
		return string.Format("assets/exportitemroot/dungeonicons/dg_icon{0:D2}.png.mobile", no);
	}

	/// <summary>
	/// Covers icons 0 through 18 inclusive, so the array holds 19 paths.
	/// </summary>
	public static string[] GetAllIconImage()
	{
		var max = 18;
		var arr = new string[max + 1];
		for (int i = 0; i<= max;i++) {
			arr [i] = AssetBundlePath (i);
		}
		return arr;
	}
}

public class HomeImage
{
	public HomeImage ()
	{
	}

	public static string AssetBundlePath(int no)
	{
		return string.Format("assets/exportitemroot/homeimages/home_bg_{0:D2}.png.mobile", no);
	}
}

public class ItemIcons
{
    /// <summary>
    /// Item ids map to material icon numbers, so 212 gives item_material_018. Unlisted ids fall
    /// back to item_material_001, and 400 returns a fixed ItemImage path.
    /// </summary>
    public static string GetItemIconResourceById(int itemId)
    {
        var val = 1;

        switch (itemId)
        {
            case 301: val= 6; break;
            case 302: val = 7; break;
            case 303: val= 8; break;
            case 304: val = 9; break;
            case 305: val = 10; break;
            
            case 311: val = 21; break;
            case 312: val = 22; break;
            case 313: val = 23; break;
            case 314: val = 24; break;

            case 201: val = 1; break;
            case 202: val = 2; break;
            case 203: val = 3; break;
            case 204: val = 4; break;
            case 205: val = 5; break;

            case 211: val = 17; break;
            case 212: val = 18; break;
            case 213: val = 19; break;
            case 214: val = 20; break;

            case 103: val = 13; break;
            case 102: val = 12; break;
            case 101: val = 11; break;

            case 112: val = 16; break;
            case 111: val = 15; break;
            case 110: val = 14; break;
            case 400:
                return "ItemImage/expen_item_icon_011";
        }

        return string.Format("material_icon/item_material_{0:D3}", val);
    }

	/// <summary>
	/// Ids below 1000 return an empty string without consulting ItemsMaster.
	/// </summary>
	public static string GetItemIconAssetBundlePathById(int itemid)
	{
		if (itemid < 1000) {
			return string.Empty;
		}
		
		return GetItemIconAssetBundlePath (ItemsMaster.GetEntry(itemid));
	}

	public static string GetItemIconAssetBundlePath(ItemsMaster.ItemImplEntry ent)
	{
        return string.Format ("assets/exportitemroot/itemicons/equip_icon/{0}/{1}.png.mobile", ent.ItemClass, ent.ItemIcon);
	}

	/// <summary>
	/// Converts each id with GetItemIconAssetBundlePathById through the Map extension, so ids below
	/// 1000 become empty strings.
	/// </summary>
	public static string[] GetItemIconsAssetBundlePathById(System.Collections.Generic.List<int> itemids)
	{
		return itemids.Map (i => GetItemIconAssetBundlePathById (i));
	}

	public static string GetItemEquipImageAssetBundlePathById(int itemid)
	{
		return GetItemEquipImageAssetBundlePath (ItemsMaster.GetEntry (itemid));
	}

	/// <summary>
	/// Accessories have no equip image and return empty. For other items the first five characters
	/// of ItemIcon, the length of "item_", are dropped, so item_sword01 becomes sword01; a shorter
	/// ItemIcon makes Substring throw.
	/// </summary>
	public static string GetItemEquipImageAssetBundlePath(ItemsMaster.ItemImplEntry ent)
	{
		if (ent.ItemType == "accessory") {
			return string.Empty;
		}
		return string.Format ("assets/exportitemroot/itemicons/equip_image/{0}/{1}.png.mobile", ent.ItemClass, ent.ItemIcon.Substring ("item_".Length));
	}
}
public static class ItemAttributeIcons{
	/// <summary>
	/// Only id is used; item and grade have no effect on the path.
	/// </summary>
	public static string GetItemAttributeIconResoursePath(ItemsMaster.ItemImplEntry item, int id, int grade)
	{
		return string.Format ("SkillIconTex/element/skl_atv{0:D3}_r01", id);
	}
	/// <summary>
	/// None yields null; any other value is turned into a three-digit icon number by
	/// ToIndexForCommonIcon.
	/// </summary>
	public static string GetItemAttributeIconResoursePath(HSActiveAttrType attr, int grade)
	{
		if (attr == HSActiveAttrType.None) {
			return null;
		}
		return string.Format ("SkillIconTex/element/skl_atv{0:D3}_r01", attr.ToIndexForCommonIcon());
	}
	/// <summary>
	/// Same as the common icon path but numbered through ToIndexForRegIcon, and grade is again
	/// unused.
	/// </summary>
	public static string GetItemRegAttributeIconResoursePath(HSActiveAttrType attr, int grade)
	{
		if (attr == HSActiveAttrType.None) {
			return null;
		}
		return string.Format ("SkillIconTex/element/skl_atv{0:D3}_r01", attr.ToIndexForRegIcon());
	}

}

public static class WoodBoxItemIcons{
	/// <summary>
	/// Returns an empty string for any id.
	/// </summary>
	public static string GetIconPath(string id)
	{
		return string.Empty;
	}
}

public static class PassiveSkillIcons{
	public static string  GetIconPath(int psid)
	{
		
		// A passive skill id of 7 gives PassiveIconTex/ch_skl007.
		return string.Format ("PassiveIconTex/ch_skl{0:D3}", psid);
		 
	}
}

public class OpImages
{
	public OpImages ()
	{
	}

	public static string AssetBundlePath(int no)
	{
		return string.Format("assets/exportitemroot/openingevent/op_gr_{0:D2}.png.mobile", no);
	}
}

public static class WindowImages
{
	public static string GetWindowImageAssetPath(int id)
	{
		return string.Format("assets/exportitemroot/windowimages/window_img{0:D2}.png.mobile", id);
	}
	/// <summary>
	/// Strings ignore the D2 specifier, so the id is inserted unchanged.
	/// </summary>
	public static string GetWindowImageAssetPathByStringId(string id)
	{
		return string.Format("assets/exportitemroot/windowimages/{0:D2}.png.mobile", id);
	}
}
