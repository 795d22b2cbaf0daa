/*
 * Shows the skill detail window for an equipment item, for either an active attribute or a passive
 * skill. A StartWindow overload picks which icon part shows and fills the title, description,
 * experience gauge and level digits. openWindowCore then plays the window animation forward once
 * and reveals the texts and skill parts when it ends. CloseWindow hides parts and texts first and
 * plays the same animation in reverse, deactivating the window before calling the caller's
 * callback. Static helpers build the resource path for passive icons.
 */
using System;
using UnityEngine;

public class EqSkillRootComponent : LocalMono
{
    public SsSprite MainWindow;
    public TextMesh TitleText;
    public TextMesh DescriptionText;
    /// <summary>
    /// Parts of the active-attribute layout. They are forced visible only when the window opened
    /// for an active attribute, and forced hidden before closing.
    /// </summary>
    private string[] activeSklParts = new string[] { "skl_base", "icon_skl_atv", "gauge01", "exp_parts_01", "exp_parts_02", "exp_parts_03", "exp_parts_04", "exp_parts_05", "exp_parts_06", "skl_lv", "skl_lv_10", "skl_lv_1" };

    public void CloseWindow(Action onWindowClosed)
    {
        this.SetForceInActiveASklParts();
        this.TitleText.gameObject.SetActive(false);
        this.DescriptionText.gameObject.SetActive(false);
        this.MainWindow.PlayDirection = SsAnimePlayDirection.Reverse;
        // Starting in reverse from the end frame makes the close the opening animation played
        // backwards.
        this.MainWindow.AnimFrame = this.MainWindow.Animation.EndFrame;
        this.MainWindow.PlayCount = 1;
        this.MainWindow.AnimationFinished = sss => {
            // The window is deactivated before onWindowClosed runs, and the finish handler is
            // released only after the callback returns.
            LssProc.SetGameObjectActive(this.MainWindow, false);
            onWindowClosed();
            LssProc.ReleaseOnfinished(this.MainWindow);
        };
        this.MainWindow.Play();
    }

    public static string GetResourcePathForPassiveIcon(string itemType, HSDItemPassiveSkill psk) => 
        GetResourcePathForPassiveIconById(itemType, psk.PassiveSkillId);

    public static string GetResourcePathForPassiveIconById(string itemType, int psid) => 
        ((psid != 0x3e7) ? $"SkillIconTex/passive/skl_psv_{itemType}_{psid:D3}" : $"SkillIconTex/passive/skl_psv_{itemType}_any");

    private void openWindowCore(Action onWindowOpened, bool b)
    {
        LssProc.SetGameObjectActive(this.MainWindow, true);
        this.MainWindow.PlayDirection = SsAnimePlayDirection.Forward;
        this.MainWindow.AnimFrame = 0f;
        this.MainWindow.PlayCount = 1;
        // Texts appear and the caller is told only after the opening animation ends. The skill
        // parts are switched after the callback returns.
        this.MainWindow.AnimationFinished = sss => {
            this.TitleText.gameObject.SetActive(true);
            this.DescriptionText.gameObject.SetActive(true);
            onWindowOpened();
            LssProc.ReleaseOnfinished(this.MainWindow);
            this.SetActiveASklParts(b);
        };
        this.MainWindow.Play();
    }

    /// <summary>
    /// With b true the active parts show and the passive icon is forced hidden; with b false it is
    /// the reverse.
    /// </summary>
    public void SetActiveASklParts(bool b)
    {
        foreach (string str in this.activeSklParts)
        {
            this.MainWindow.SetForceVisible(str, b);
        }
        this.MainWindow.SetForceVisible("icon_skl_psv", !b);
    }

    /// <summary>
    /// Hides the passive icon as well, so nothing from either layout stays forced visible while
    /// closing.
    /// </summary>
    public void SetForceInActiveASklParts()
    {
        foreach (string str in this.activeSklParts)
        {
            this.MainWindow.SetForceVisible(str, false);
        }
        this.MainWindow.SetForceVisible("icon_skl_psv", false);
    }

    private void SetIconInfo(string itemType, HSDItemActiveAttr aattr)
    {
        // Weapons use the attribute icon path and every other item type the Reg variant, both with
        // a second argument of 0.
        if (itemType == "weapon")
        {
            this.MainWindow.SetNewTexture("icon_skl_atv", Resources.Load<Texture2D>(ItemAttributeIcons.GetItemAttributeIconResoursePath(aattr.AttrType, 0)));
        }
        else
        {
            this.MainWindow.SetNewTexture("icon_skl_atv", Resources.Load<Texture2D>(ItemAttributeIcons.GetItemRegAttributeIconResoursePath(aattr.AttrType, 0)));
        }
        int attrLevel = aattr.AttrLevel;
        HSActiveAttrType attrType = aattr.AttrType;
        // For shields, attribute values below 1000 are raised by 1000 for the text lookup only.
        // Attribute 5 reads entry 1005, while the icon above used 5.
        if (itemType == "shield")
        {
            int num2 = (int) attrType;
            if (num2 < 0x3e8)
            {
                attrType = (HSActiveAttrType) (num2 + 0x3e8);
            }
        }
        ActiveAttrs.ActiveAttrEntry entryByAttr = ActiveAttrs.GetActiveAttrEntryByAttr(attrType);
        if (entryByAttr != null)
        {
            this.TitleText.text = entryByAttr.AttrText;
            // Levels are 1-based: level 1 formats TableValues[0], truncated to int.
            this.DescriptionText.text = string.Format(entryByAttr.Description, (int) entryByAttr.TableValues[attrLevel - 1]);
        }
        else
        {
            // Placeholder title and description when no entry exists for the attribute.
            this.TitleText.text = "スキルのタイトルです";
            this.DescriptionText.text = "スキルの説明です";
        }
        // Gauge fill is progress within the current level. With 100 exp needed for the current
        // level, 200 for the next and AttrExp 150, num4 is 50/100 = 0.5 and the gauge scale is 5.
        // It stays 0 when either difference is not positive.
        float requiredExp = BCGameLogic.GetRequiredExp(attrLevel + 1) - BCGameLogic.GetRequiredExp(attrLevel);
        float num3 = aattr.AttrExp - BCGameLogic.GetRequiredExp(attrLevel);
        float num4 = 0f;
        if ((requiredExp > 0f) && (num3 > 0f))
        {
            num4 = num3 / requiredExp;
        }
        this.MainWindow.SetScaleXAllFrameTemporary("gauge01", 10f * num4);
        // The level is split into two digits; index 0 draws the tens part and index 1 the ones
        // part.
        int[] numArray = SystemExt.SplitToDigit(aattr.AttrLevel, 2);
        this.MainWindow.SetPictAreaTemporaryForDigit("skl_lv_10", 0x400, 440, 0x10, numArray[0]);
        this.MainWindow.SetPictAreaTemporaryForDigit("skl_lv_1", 0x400, 440, 0x10, numArray[1]);
    }

    private void SetIconInfo(string itemType, HSDItemPassiveSkill psk)
    {
        this.MainWindow.SetNewTexture("icon_skl_psv", Resources.Load<Texture2D>(GetResourcePathForPassiveIconById(itemType, psk.PassiveSkillId)));
        WeaponSkillMaster.WeaponSkillEntry skillEntry = WeaponSkillMaster.GetSkillEntry(itemType, psk.PassiveSkillId);
        if (skillEntry != null)
        {
            this.TitleText.text = skillEntry.SkillName;
            EquipWindowState.TabName kind;
            // Item types other than shield and accessory are treated as weapons for the
            // parameter-type lookup.
            switch (itemType)
            {
                case "shield":
                    kind = EquipWindowState.TabName.Shield;
                    break;

                case "accessory":
                    kind = EquipWindowState.TabName.Accessory;
                    break;

                default:
                    kind = EquipWindowState.TabName.Weapon;
                    break;
            }
            PassiveSkillParameterType passiveSkillParameterType = EquipDatabase.GetPassiveSkillParameterType(kind, psk.PassiveSkillId);
            string str2 = skillEntry.Description;
            // Type1 and Type4 descriptions take one parameter, and Type2, Type3 and Type5 take
            // two, each truncated to int. Any other type leaves the description unformatted.
            switch (passiveSkillParameterType)
            {
                case PassiveSkillParameterType.Type1:
                    str2 = string.Format(str2, (int) psk.ParameterF1);
                    break;

                case PassiveSkillParameterType.Type2:
                    str2 = string.Format(str2, (int) psk.ParameterF1, (int) psk.ParameterF2);
                    break;

                case PassiveSkillParameterType.Type3:
                    str2 = string.Format(str2, (int) psk.ParameterF1, (int) psk.ParameterF2);
                    break;

                case PassiveSkillParameterType.Type4:
                    str2 = string.Format(str2, (int) psk.ParameterF1);
                    break;

                case PassiveSkillParameterType.Type5:
                    str2 = string.Format(str2, (int) psk.ParameterF1, (int) psk.ParameterF2);
                    break;
            }
            this.DescriptionText.text = str2;
        }
        else
        {
            this.TitleText.text = "スキルのタイトルです";
            this.DescriptionText.text = "スキルの説明です";
        }
    }

    private void SetVisibleActiveIcon(bool b)
    {
        // SetForceInvisibleState takes the inverse flag, so showing the icon passes false.
        this.MainWindow.SetForceInvisibleState("icon_skl_atv", !b);
    }

    private void SetVisiblePassiveIcon(bool b)
    {
        this.MainWindow.SetForceInvisibleState("icon_skl_psv", !b);
    }

    public void SetWindowActive(bool b)
    {
        LssProc.SetGameObjectActive(this.MainWindow, b);
        this.TitleText.gameObject.SetActive(b);
        this.DescriptionText.gameObject.SetActive(b);
    }

    public void StartWindow(string itemType, HSDItemActiveAttr aattr, Action onWindowOpened)
    {
        // Active path: the active icon is shown and the passive icon hidden, and
        // openWindowCore(true) later forces the active parts visible.
        this.SetVisibleActiveIcon(true);
        this.SetIconInfo(itemType, aattr);
        this.SetVisiblePassiveIcon(false);
        this.openWindowCore(onWindowOpened, true);
    }

    public void StartWindow(string itemType, HSDItemPassiveSkill pskl, Action onWindowOpened)
    {
        // Passive path: icon visibility is set before the text is filled, and
        // openWindowCore(false) hides the active parts after opening.
        this.SetVisibleActiveIcon(false);
        this.SetVisiblePassiveIcon(true);
        this.SetIconInfo(itemType, pskl);
        this.openWindowCore(onWindowOpened, false);
    }
}
