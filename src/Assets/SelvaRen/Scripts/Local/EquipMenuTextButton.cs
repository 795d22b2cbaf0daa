/*
 * Relays each MainTouch event from this button to the EquipMenuScene in EventSendTo, tagged with
 * the button's GameObject.
 */
using UnityEngine;
using UnityEngine.UI;

using LitJson;
//------------------------------------------------------------------------------

public class EquipMenuTextButton : LocalMono
{
	public EquipMenuScene EventSendTo;

	//------------------------------------------------------------------------------
	protected override void OnAwake()
	{
		base.OnAwake();
		this.RegisterTouchProc ("MainTouch", (TouchProcessEvent e, int b) => {
			// Read at touch time, so EventSendTo must be set before then.
			this.EventSendTo.OnTouched(this.gameObject, e, b);
		});
	}

}
