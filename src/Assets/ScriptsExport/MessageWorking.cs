using HSDLocalScene;

public class MessageWorking : MessageWindowSetComponent
{
	
}
