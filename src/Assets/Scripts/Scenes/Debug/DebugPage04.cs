using LitJson;
using UnityEngine;
using UnityEngine.UI;

public class DebugPage04 : LocalMono
{
    public InputField IFUUID;
    public InputField IFToken;

    protected override void OnAwake()
    {
        base.OnAwake();

        IFUUID.text = PlayerPrefs.GetString(BCPPKeys.UUID, "Not Registered");
        IFToken.text = PlayerPrefs.GetString(BCPPKeys.PushToken, "Not Registered");
    }

    public void ForceSendToken()
    {
       
    }

    public void CallReviewAPI()
    {
        var exchange = new HCObjectsExchange();
        exchange.ProcessReview(this,
            (bo, he) =>
            {

            }, onerr =>
            {

            });
    }

    public void CallLocalNotification()
    {
        LocalNotificationBridge.SetLocalNotification(1, "キャラバン開発", "開発が完了しました！", 10);
    }


    
}
