/*
 * Table view for the character list that hands its scene to every cell and checks its close
 * button.
 */
using UnityEngine;


public class CharaListSelectorRoot : PrefabTableView
{
	public SsSprite CloseButton;

	private HSDLocalScene scene;

	public void SetParentScene(HSDLocalScene s)
	{
		scene = s;
	}

	public override object ProvideDataForCell(int i)
	{
		return scene;
	}

	public bool CheckCloseButton(Vector3 pos)
	{
		return CloseButton.CheckPointForInput(pos);	
	}
}
