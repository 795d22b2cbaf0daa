/*
 * A UI graphic that receives pointer clicks over its area and forwards each click to
 * OnFieldClicked, which defaults to an empty action.
 */
using System;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class WholeSizeEventClickable : Graphic, IPointerClickHandler {

    public Action OnFieldClicked = () => { };
    void IPointerClickHandler.OnPointerClick(PointerEventData eventData) {
        OnFieldClicked();
    }
    void LateUpdate() {
    }
}
