/*
 * Wraps a short code string that names a scene or a process step. These codes form the prefixes of
 * error codes. The static fields are the fixed codes. CreateSubCode appends a suffix after an
 * underscore to make a narrower code. CreateDisplayErrorCode joins the code with a cause that has
 * been normalised to start with "EC". Each call builds a new instance, and the static instances
 * are never changed by these methods.
 */
using System;

public class SceneNameCode
{
    public static readonly SceneNameCode NoScene					 = new SceneNameCode("CC00000");

    public static readonly SceneNameCode BuyCharaDetailComponentMedal = new SceneNameCode("CC00010");
    public static readonly SceneNameCode BuyCharaDetailComponentStone = new SceneNameCode("CC00011");

    public static readonly SceneNameCode EndStageProcess = new SceneNameCode("CC00020");

    public static readonly SceneNameCode MessageItemIkkatsuReceiveDel = new SceneNameCode("CC00030");
    public static readonly SceneNameCode MessageItemIkkatsuReceivePut = new SceneNameCode("CC00040");
    public static readonly SceneNameCode MessageItemIkkatsuReceive_StockRefresh = new SceneNameCode("CC00050");

    public static readonly SceneNameCode DungeonResultFailedHogo = new SceneNameCode("CC00061");
    /// <summary>
    /// KikanFromShuren passes this code to GlobalErrorScene.LoadErrorScene when the server call
    /// that applies the dungeon result fails.
    /// </summary>
    public static readonly SceneNameCode DungeonResultFailedNoHogo = new SceneNameCode("CC00062");
    
    public static readonly SceneNameCode DungeonResultState = new SceneNameCode("CC00070");
	public static readonly SceneNameCode InitProcess = new SceneNameCode("CC00080");



    public static readonly SceneNameCode BaseScene			= new SceneNameCode("SC0100");
    public static readonly SceneNameCode CaravanScene		= new SceneNameCode("SC0110");
    public static readonly SceneNameCode OtherMenuScene		= new SceneNameCode("SC0120");
    public static readonly SceneNameCode ShopCharaScene		= new SceneNameCode("SC0130");
    public static readonly SceneNameCode ShopItemScene		= new SceneNameCode("SC0140");
    public static readonly SceneNameCode ShopMoneyScene		= new SceneNameCode("SC0150");
    public static readonly SceneNameCode ShopScene			= new SceneNameCode("SC0160");
    public static readonly SceneNameCode TitleScene			= new SceneNameCode("SC0170");
    public static readonly SceneNameCode DungeonSelectScene = new SceneNameCode("SC0180");
    public static readonly SceneNameCode ItemBaikyakuScene	= new SceneNameCode("SC0190");
    public static readonly SceneNameCode ItemGouseiScene	= new SceneNameCode("SC0200");
    public static readonly SceneNameCode WaitingScene		= new SceneNameCode("SC0210");
    public static readonly SceneNameCode MainDungeonScene   = new SceneNameCode("SC0220");

    /// <summary>
    /// Every method builds its result from this public string, so changing it on a shared static
    /// instance changes every code derived from that instance afterwards.
    /// </summary>
    public string SceneCode;

    public SceneNameCode(string code)
    {
        SceneCode = code;
    }
    /// <summary>
    /// The suffix is used as given. For example, "SC0100" with "A" gives "SC0100_A".
    /// </summary>
    public SceneNameCode CreateSubCode(string subCode)
    {
        return new SceneNameCode(string.Format("{0}_{1}",SceneCode,subCode));
    }

    /// <summary>
    /// D3 pads to at least three digits without cutting longer ones. For example, 5 gives
    /// "SC0100_005" and 1234 gives "SC0100_1234".
    /// </summary>
    public SceneNameCode CreateSubCode(int subCode)
    {
        return new SceneNameCode(string.Format("{0}_{1:D3}",SceneCode, subCode));
    }

    /// <summary>
    /// The result is a formatted string, although it is typed as object. A null or empty cause
    /// becomes EC999, and any other cause not starting with "EC" becomes EC998. For example, "X" on
    /// "SC0100" gives "SC0100_EC998", while "EC123" gives "SC0100_EC123".
    /// </summary>
    public object CreateDisplayErrorCode(string cause)
    {
        if (string.IsNullOrEmpty(cause))
        {
            cause = "EC999";
        }
        if (!cause.StartsWith("EC"))
        {
            cause = "EC998";
        }



        return string.Format("{0}_{1}", SceneCode, cause);
    }
}
