/*
 * Skill level-up window. SetVisible toggles the sprite and both text renderers and passes the
 * skill icon to the sprite's icon part. Play starts the sprite animation and raises OnWindowOpened
 * when it finishes.
 */
using UnityEngine;
using System;

public class WindowsLvupSkilRootComponent : LocalMono {
    public SsSprite MainSprite;
    public TextMesh TextSkillTitle;
    public TextMesh TextSkillDesc;

    public Action OnWindowOpened = () => { };
    public void SetVisible(bool v, Texture iconTex) {
        MainSprite.GetComponent<Renderer>().enabled = v;
        TextSkillTitle.GetComponent<Renderer>().enabled = v;
        TextSkillDesc.GetComponent<Renderer>().enabled = v;
        MainSprite.SetNewTextureIfNotNull("icon_skl", iconTex);
    }

    public void Play() {
        MainSprite.AnimationFinished = ss => {
            OnWindowOpened();
        };
        MainSprite.Play();
    }
}
