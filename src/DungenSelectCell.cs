/*
 * A 196 by 96 table cell that replaces the base cell's throwing members with working ones and
 * fills its text with asterisks when created.
 */
using UnityEngine;

public class DungenSelectCell : LocalMonoPrefabCellBase {
	public TextMesh Contents;
	public override int ElementIndex { get; set; 
    }
    public override UnityEngine.GameObject ThisGameObject { get { 
        return base.gameObject; 
        } }
    public override void OnCreate(PrefabTableView parent, int i)
	{
		Contents.text = "***";
	}
	
	public override float PrefabWidth {
		get {
			return 196;
		}
	}
	public override float PrefabHeight {
		get {
			return 96;
		}
	}
}
