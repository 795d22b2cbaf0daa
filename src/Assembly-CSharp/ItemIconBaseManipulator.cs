/*
 * Gives a named sprite part a grade-dependent icon frame. It swaps the part's material, then
 * selects a 96-by-96 picture area, passing the grade along; a negative grade leaves the part
 * untouched.
 */
using UnityEngine;

public static class ItemIconBaseManipulator
{
	public static void SetItemIconBase(SsSprite sss, Material mat, string name, int grade)
	{
		if (grade < 0)
		{
			return;
		}
		ItemIconBaseManipulator.SetItemIconBaseMaterial(sss, mat, name);
		ItemIconBaseManipulator.SetIconBase(sss, name, grade);
	}

	public static void SetItemIconBaseMaterial(SsSprite sss, Material mat, string name)
	{
		sss.GetPart(name).ChangeMaterialAndSetNewSize(mat);
	}

	public static void SetIconBase(SsSprite sss, string name, int grade)
	{
		sss.SetPictAreaTemporaryForUnitRepeatX(name, 0, 0, 96, 96, grade);
	}
}
