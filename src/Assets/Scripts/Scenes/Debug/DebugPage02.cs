using UnityEngine;
using UnityEngine.UI;

using System.Collections.Generic;

public class DebugPage02 : LocalMono
{
    public InputField IFMainValue;
    public InputField IFSubValue;
    public Text EquipName;

    public InputField[] IFActiveIds;
    public InputField[] IFActiveValues;
    public Text[] ActiveNames;

    public InputField[] IFAbiIds;
    public InputField[] IFAbiValue01s;
    public InputField[] IFAbiValue02s;
    public Text[] AbiNames;

    public Button ButtonExecute;

    ActiveAttrs.ActiveAttrEntry[] currentAttrs;
    int[] currentAttrLvs;
    int[] currentAttrExps;
    ItemsMaster.ItemImplEntry currentItemEnt;

    protected override void OnAwake()
    {
        base.OnAwake();

        currentAttrs = new ActiveAttrs.ActiveAttrEntry[3];
        currentAttrExps = new int[3];
        currentAttrLvs = new int[3];
    }

    
    public void OnEIDSubmitted(string eid)
    {
        var ent = ItemsMaster.GetEntry(eid.ToInt32Or(0));
        if (ent == null)
        {
            return;
        }


        currentItemEnt = ent;

        IFMainValue.text = ent.MaxValue.ToString();
        IFSubValue.text = ent.MaxSubValue.ToString();
        EquipName.text = ent.ItemName;
    }

    public void OnAID01Submitted(string aid)
    {
        OnAIDSubmmited(1, aid);
    }

    public void OnAID02Submitted(string aid)
    {
        OnAIDSubmmited(2, aid);
    }

    public void OnAID03Submitted(string aid)
    {
        OnAIDSubmmited(3, aid);
    }

    public void OnAIDSubmmited(int no, string aid)
    {
        var attrType = aid.ToInt32Or((int)-1);
        if (attrType < 0)
        {
            currentAttrs[no - 1] = null;
            PrintAttrInfo(no);
            return;
        }

        var ent = ActiveAttrs.GetActiveAttrEntryByAttr((HSActiveAttrType)attrType);

        currentAttrs[no - 1] = ent;
        PrintAttrInfo(no);
    }

    public void OnAID01ExpSubmitted(string exp)
    {
        OnAIDSubmitted(1, exp);
    }

    public void OnAID02ExpSubmitted(string exp)
    {
        OnAIDSubmitted(2, exp);
    }

    public void OnAID03ExpSubmitted(string exp)
    {
        OnAIDSubmitted(3, exp);
    }

    public void OnAIDSubmitted(int no, string exp)
    {
        currentAttrExps[no - 1] = exp.ToInt32Or(0);

        PrintAttrInfo(no);
    }

    public void PrintAttrInfo(int no)
    {
        var attr = currentAttrs[no - 1];
        if (attr == null)
        {
            ActiveNames[no - 1].text = string.Empty;
            return;
        }

        currentAttrLvs[no - 1] = BCGameLogic.GetCurrentLevelByExp(currentAttrExps[no - 1]);

        ActiveNames[no - 1].text = string.Format("{0} Lv.{1}", attr.AttrText, currentAttrLvs[no - 1]);
    }

    public void OnAbiID01Submitted(string abiid)
    {
        OnAbiIdSubmitted(1, abiid);
    }

    public void OnAbiID02Submitted(string abiid)
    {
        OnAbiIdSubmitted(2, abiid);
    }

    public void OnAbiID03Submitted(string abiid)
    {
        OnAbiIdSubmitted(3, abiid);
    }

    public void OnAbiID04Submitted(string abiid)
    {
        OnAbiIdSubmitted(4, abiid);
    }

    public void OnAbiID05Submitted(string abiid)
    {
        OnAbiIdSubmitted(5, abiid);
    }

    public void OnAbiIdSubmitted(int no, string abiid)
    {
        if (currentItemEnt == null)
        {
            return;
        }

        var ent = WeaponSkillMaster.GetSkillEntry(currentItemEnt.ItemType, abiid.ToInt32Or(0));

        AbiNames[no - 1].text = ent.SkillName;

    }

    public void OnExecuteCreateItem()
    {
        if (currentItemEnt == null)
        {
            return;
        }

        string jsonFormat = @"
{{
	""itemid"": {0},
	""values"": [{1}],
	""attrs"": [{2}],
	""pasvs"": [{3}]
}}
";

        var jsonStr = string.Format(
            jsonFormat,
            currentItemEnt.ItemId,
            (new int[] { (int)currentItemEnt.MaxValue, (int)currentItemEnt.MaxSubValue}).ToCSVString(),
            createAttrJson(),
            createPasvJson()
            );


        ButtonExecute.interactable = false;

        var exchange = new HCObjectsExchange();
        exchange.DebugCreateEquip(this, jsonStr, (bo, he) =>
        {
            ButtonExecute.interactable = true;
        }, err =>
        {
            ButtonExecute.interactable = true;
        });
    }

    string createAttrJson()
    {
        var sources = new List<string>();

        for (int i = 0; i < 3; i++)
        {
            if (currentAttrs[i] == null)
            {
                continue;
            }

            string attrJsonFormat = "[{0}]";


            var elements = StringExt.Join(",", currentAttrs[i].AltUnqAttrId, currentAttrLvs[i], currentAttrExps[i]);

            var json = string.Format(attrJsonFormat, elements);

            sources.Add(json);
        }

        return sources.ToCSVString();
    }

    string createPasvJson()
    {
        var sources = new List<string>();

        for (int i = 0; i < 5; i++)
        {
            if (string.IsNullOrEmpty(IFAbiIds[i].text))
            {
                continue;
            }
            
            string pasvJsonFormat = "[{0}]";


            var arg = StringExt.Join(",", IFAbiValue01s[i].text.ToInt32Or(0).ToString(), IFAbiValue02s[i].text.ToInt32Or(0).ToString());
            var argJson = string.Format("[{0}]", arg);

            var elements = StringExt.Join(",", IFAbiIds[i].text, argJson);
            var json = string.Format(pasvJsonFormat, elements);

            sources.Add(json);


        }// END FOR




        return sources.ToCSVString();
    }
}
