/*
 * Text that rises faster each frame and removes itself after 60 frames.
 */
using UnityEngine;

public class FloatingText : DEGameObject {

    public Component follow { get; set; }
    public TextMesh ThisText;
    private int ttl;
    

	public override int Priority {
		get { return 7; }
    }

    protected override bool startOnRestart
    {
        get { return true ; }
    }

    protected override void OnStart()
    {
        base.OnStart();
        ttl = 60;
    }

    public void SetContent(string text, Color col)
    {
        ThisText.text = text;
        ThisText.color = col;
    }

    public override void OnFrame()
    {
        base.OnFrame();
        --ttl;

        // The step grows quadratically: ttl 59 moves 0.03, and the last frame (ttl 0) moves 27.
        // Translate works in local space here.
        transform.Translate(0,3*(30-ttl)*(30-ttl)/100.0f, 0);

        // At zero it leaves the frame updates and releases itself.
        if (ttl <= 0)
        {
            theStage.UnregisterActionInFrame(this);
            this.ReleaseOnLastUpdate();
        }
    }
}
