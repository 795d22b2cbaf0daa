/**
	* 
	* 永続化設定のあるPrefabでは自身のPermanentスクリプトのインスタンスを
	* スタティックなPermanentのメンバーに保持しておき、そのゲームオブジェクト
	* がDontDestroyOnLoadに登録されていることをチェックする為に使えます。
	 * ローカル環境をそのまま持つけれど、複数シーンにまたがってチェックすると
	 * きは使うの推奨しません。
**/

public class PermanentComponent : LocalMono {
	
	public PermanentComponent ThisInstance;
	/// <summary>
	/// Static handle to the most recently awakened instance; each Awake overwrites it.
	/// </summary>
	public static PermanentComponent Instance;
	
	protected override void OnAwake ()
	{
		base.OnAwake ();
		// Both the component and its GameObject are marked to survive scene loads.
		DontDestroyOnLoad(this);
		DontDestroyOnLoad(gameObject);
		ThisInstance = this;
		Instance = ThisInstance;
	}
}
