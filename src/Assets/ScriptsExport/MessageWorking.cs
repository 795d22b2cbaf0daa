
/// <summary>
/// Subclass of MessageWindowSetComponent that adds no members or overrides.
/// </summary>
public class MessageWorking : MessageWindowSetComponent
{
	
}
