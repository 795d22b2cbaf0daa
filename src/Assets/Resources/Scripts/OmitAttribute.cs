using System;

namespace HSDSerialize
{
	/// <summary>
	/// シリアライズから外すメンバーに付ける印です。
	/// </summary>
	[AttributeUsage(AttributeTargets.Field | AttributeTargets.Property)]
	public class OmitAttribute : Attribute
	{
	}
}
