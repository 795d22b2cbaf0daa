using UnityEngine;


using System.IO;


/// <summary>
/// Global デバイスデータアクセサクラス。
/// </summary>
public class VELROLIXAppData : AppDataBase
{
	// インスタンス
	private static VELROLIXAppData thisInstance;
	
	public MainGameData data;
	
	// コンストラクタ
	public VELROLIXAppData()
	{
	}
	
	// クラスのインスタンス生成用（VELROLIXAppData）
	public static   VELROLIXAppData InitInstance()
	{      
		thisInstance = new VELROLIXAppData();

		// MainGameData
		thisInstance.data		= new MainGameData();
		
		return thisInstance;
	}
	
	// 既にインスタンスがあればそれを返し、
	// なければ新規にインスタンス生成
	// （VELROLIXAppData）
	public static VELROLIXAppData CreateInstance(string path)
	{
		if( thisInstance != null )
			return thisInstance;
		
		// インスタンスを初期化
		thisInstance = InitInstance();
		
		return thisInstance;
	}
	
	public override void ConvertTo(int newVersion)
	{
	}
	
	protected override void Initialize()
	{
		this.data		= new MainGameData();
	}
	
	protected override int CurrentVersion
	{
		get
		{
			return 0;
		}
	}
	
	protected override void Load(System.IO.BinaryReader br, int ver)
	{
	}
	
	// VELROLIXAppData
	protected override void Save( System.IO.BinaryWriter bw )
	{
	}
}
