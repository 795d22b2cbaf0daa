/// <summary>
/// Holds the build version label and the client version as compile-time string constants.
/// </summary>
public class BCGameMetaData
{
	public const string GameCoreUnityBuildVersionString="Ver. 1.2.3";

    public const string ClientVersion = "1.2.3";
}
