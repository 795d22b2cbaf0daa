/*
 * Sets up the global menu bar. On start, canvases shorter than 960 units get the bar base and
 * buttons moved down in proportion, and the button for CurrentMenu is made non-interactable.
 * Button clicks are passed on as an index to OnMenuClicked.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

public class UIGlobalMenuRoot : LocalMono
{
	protected override void OnStart()
	{
		base.OnStart();
		if (this.ParentCanvas == null)
		{
			return;
		}
		float y = this.ParentCanvas.sizeDelta.y;
		if (y < 960f)
		{
			// For example, a canvas height of 800 gives a base y of 800 * 100 / 960 ≈ 83.3, and
			// the buttons sit 14 higher at about 97.3. Taller canvases keep the authored layout.
			float num = y * 100f / 960f;
			foreach (RectTransform rectTransform in this.Buttons)
			{
				Vector2 anchoredPosition = rectTransform.anchoredPosition;
				anchoredPosition.y = num + 14f;
				rectTransform.anchoredPosition = anchoredPosition;
			}
			Vector2 anchoredPosition2 = this.MenuBase.anchoredPosition;
			anchoredPosition2.y = num;
			this.MenuBase.anchoredPosition = anchoredPosition2;
		}
		// Buttons needs at least five entries, in Home, Prepare, Shop, Etc, Dungeon order. None
		// leaves every button interactive.
		switch (this.CurrentMenu)
		{
		case UIGlobalMenuRoot.HSDGlobalMenu.Home:
			this.Buttons[0].GetComponent<Button>().interactable = false;
			break;
		case UIGlobalMenuRoot.HSDGlobalMenu.Prepare:
			this.Buttons[1].GetComponent<Button>().interactable = false;
			break;
		case UIGlobalMenuRoot.HSDGlobalMenu.Shop:
			this.Buttons[2].GetComponent<Button>().interactable = false;
			break;
		case UIGlobalMenuRoot.HSDGlobalMenu.Etc:
			this.Buttons[3].GetComponent<Button>().interactable = false;
			break;
		case UIGlobalMenuRoot.HSDGlobalMenu.Dungeon:
			this.Buttons[4].GetComponent<Button>().interactable = false;
			break;
		}
	}

	public void OnMenuButtonClicked(int button)
	{
		print(button);
		this.OnMenuClicked(button);
	}

	public Sprite HomeHead;

	public Sprite HomeTail;

	public Sprite PrepareHead;

	public Sprite PrepareTail;

	public Sprite ShopHead;

	public Sprite ShopTail;

	public Sprite EtcHead;

	public Sprite EtcTail;

	public Sprite DungeonHead;

	public Sprite DungeonTail;

	public RectTransform ParentCanvas;

	public RectTransform ThisTransform;

	public RectTransform MenuBase;

	public RectTransform[] Buttons;

	/// <summary>
	/// Starts as an empty delegate, so a click with no subscriber does not throw.
	/// </summary>
	public Action<int> OnMenuClicked = delegate(int n)
	{
	};

	public UIGlobalMenuRoot.HSDGlobalMenu CurrentMenu;

	public enum HSDGlobalMenu
	{
		None,
		Home,
		Prepare,
		Shop,
		Etc,
		Dungeon
	}
}
