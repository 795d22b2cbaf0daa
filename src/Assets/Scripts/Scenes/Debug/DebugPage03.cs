using System;

using UnityEngine;
using UnityEngine.UI;

using Random = UnityEngine.Random;

public static class LogInputFieldExt
{
    public static void SetInteractive(this Button[] all, bool interactive)
    {
        if (all == null)
        {
            return;
        }

        all.ForEach(e =>
        {
            e.interactable = interactive;
        });
    }

    public static string InsertString(this InputField field, string text)
    {
        if (field == null)
        {
            return string.Empty;
        }

        field.text = text + Environment.NewLine + field.text;
        field.text = field.text.Substring(0, Mathf.Min(256, field.text.Length));

        return field.text;
    }
}

public class DebugPage03 : LocalMono
{
    public InputField Log;

    public InputField IFStageId;
    public InputField IFCItemId;
    public InputField IFCItemAmount;

    public Button[] AllButtons;

    public void OnEnterOPButton()
    {
        WaitingScene.LoadNextWaitingSceneWithInit(ScenesDefinition.SceneOpName);
    }

    public void OnStageClearButton()
    {
        AllButtons.SetInteractive(false);

        var exchange = new HCObjectsExchange();
        exchange.DebugStageClear(this, IFStageId.text.ToInt32Or(0)
            , (bo, he) =>
            {
                Log.InsertString("ステージクリアフラグを追加しました");

                AllButtons.SetInteractive(true);
            }
            , er =>
            {
                Log.InsertString("通信に失敗しました");
                AllButtons.SetInteractive(true);
            });
    }

    public void OnChangeCItemButton()
    {
        AllButtons.SetInteractive(false);

        var exchange = new HCObjectsExchange();
        exchange.DebugChangeCItemAmount(this, IFCItemId.text.ToInt32Or(0), IFCItemAmount.text.ToInt32Or(0) 
            , (bo, he) =>
        {
            Log.InsertString("アイテム量を変更しました");

            AllButtons.SetInteractive(true);
        }
                , er =>
                {
                    Log.InsertString("通信に失敗しました");

                    AllButtons.SetInteractive(true);
                });
    }

    public void OnLoginBonusTimeResetButton()
    {
        AllButtons.SetInteractive(false);

        var exchange = new HCObjectsExchange();
        exchange.DebugRewindLoginBonus(this
            , (bo, he) =>
        {
            Log.InsertString("ログインボーナスフラグを修正しました");

            AllButtons.SetInteractive(true);
        }
                , er =>
                {
                    Log.InsertString("通信に失敗しました");
                    AllButtons.SetInteractive(true);
                });
    }

    public void OnShurenResetButton()
    {
        AllButtons.SetInteractive(false);

        var exchange = new HCObjectsExchange();
        exchange.DebugResetShuren(this
            , (bo, he) =>
            {
                Log.InsertString("修練場オープン状態を初期化しました");

                AllButtons.SetInteractive(true);
            }
            , er =>
            {
                Log.InsertString("通信に失敗しました");
                AllButtons.SetInteractive(true);
            });
    }

}
