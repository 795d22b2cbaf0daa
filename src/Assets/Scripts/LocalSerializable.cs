using System.IO;

/// <summary>
/// ローカルのバイナリに書き込み・読み込みできるもの（GListEx, MetaBinary）。
/// </summary>
public interface LocalSerializable
{
	void Write(BinaryWriter bw);
	void Load(BinaryReader br, int ver);
}
