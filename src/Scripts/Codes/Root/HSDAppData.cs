/*
 * Keeps the app-wide MainGameData in a static instance built on AppDataBase. CreateInstance
 * returns the existing instance if there is one and otherwise calls InitInstance, and it does not
 * use its path argument. InitInstance replaces any stored instance with a new one holding fresh
 * MainGameData.
 */
using UnityEngine;


using System.IO;


/// <summary>
/// Global デバイスデータアクセサクラス。
/// </summary>
public class HSDAppData : AppDataBase
{
	// インスタンス
	private static HSDAppData thisInstance;
	
	public MainGameData data;
	
	// コンストラクタ
	public HSDAppData()
	{
	}
	
	// クラスのインスタンス生成用（HSDAppData）
	public static   HSDAppData InitInstance()
	{      
		thisInstance = new HSDAppData();

		// MainGameData
		thisInstance.data		= new MainGameData();
		
		return thisInstance;
	}
	
	// 既にインスタンスがあればそれを返し、
	// なければ新規にインスタンス生成
	// （HSDAppData）
	public static HSDAppData CreateInstance(string path)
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
	
	// HSDAppData
	protected override void Save( System.IO.BinaryWriter bw )
	{
	}
}
