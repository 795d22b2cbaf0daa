/*
 * Shows the object, plays its sprite once, and hides the object again when the animation ends.
 */
using UnityEngine;

public class OneShotAnimeDestroying : LocalMono
{
    public SsSprite ThisSprite;
    
    public void PlayOnce()
    {
        gameObject.SetActive(true);
        ThisSprite.PlayCount = 1;
        ThisSprite.AnimationFinished = (s) => { gameObject.SetActive(false); };


        ThisSprite.Play();
    }
}
