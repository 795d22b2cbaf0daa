/// <summary>
/// the layers of the project (the numbers of Unity's layer settings; UI is Unity's built-in UI layer).
/// </summary>
public enum GameLayers {
	UI = 5,
}
