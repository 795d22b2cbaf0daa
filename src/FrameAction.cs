/// <summary>
/// an object that a scene steps once a frame, in the order of its Priority.
/// </summary>
public interface FrameAction {
	void OnFrame();
	int Priority { get; }
}
