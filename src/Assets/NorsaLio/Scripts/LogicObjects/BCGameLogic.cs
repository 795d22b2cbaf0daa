/// <summary>
/// Static tables for a 30-level skill curve: cumulative experience needed per level, experience
/// granted per level and gold cost per level. Each returns 0 for levels outside 1 to 30, except
/// GetRequiredExp, which returns -1 above 30. GetCurrentLevelByExp walks the experience table
/// upward to find a level. ProcessNewGetFlag flags newly obtained items whose drop group is new for
/// the current stage.
/// </summary>
public class BCGameLogic {
	public const int MaxLevelOfActiveSkill = 30;

	public BCGameLogic() {
	}

	/// <summary>
	/// Starts at level 1 and climbs while the next level's threshold is within exp. For exp 40, the
	/// thresholds 10 and 35 pass and 75 does not, giving 3. Exp below 10, including negative exp,
	/// gives 1.
	/// </summary>
	public static int GetCurrentLevelByExp(int exp) {
		var i = 1;
		while ( GetRequiredExp(i + 1) <= exp ) {
			++i;
			// Past level 30, GetRequiredExp returns -1, which any non-negative exp passes, so this
			// cap is what ends the loop for large exp.
			if (i > MaxLevelOfActiveSkill)
				return MaxLevelOfActiveSkill;
		}


		return i;
	}

	/// <summary>
	/// The thresholds are cumulative totals that rise with level, which the upward walk in
	/// GetCurrentLevelByExp relies on.
	/// </summary>
	public static int GetRequiredExp(int level) {
		if (level > MaxLevelOfActiveSkill)
			return -1;
		switch (level) {
		case 1: return 0;
		case 2: return 10;
		case 3: return 35;
		case 4: return 75;
		case 5: return 135;
		case 6: return 225;
		case 7: return 345;
		case 8: return 495;
		case 9: return 695;
		case 10: return 945;
		case 11: return 1445;
		case 12: return 2445;
		case 13: return 4445;
		case 14: return 7445;
		case 15: return 11445;
		case 16: return 16445;
		case 17: return 22445;
		case 18: return 29445;
		case 19: return 37445;
		case 20: return 46445;
		case 21: return 61445;
		case 22: return 79445;
		case 23: return 100445;
		case 24: return 124445;
		case 25: return 151445;
		case 26: return 181445;
		case 27: return 214445;
		case 28: return 250445;
		case 29: return 289445;
		case 30: return 331445;
		default: return 0;
		}
	}

	public static int GetGainedExp(int level) {
		switch (level) {
		case 1: return 10;
		case 2: return 20;
		case 3: return 30;
		case 4: return 60;
		case 5: return 100;
		case 6: return 150;
		case 7: return 210;
		case 8: return 280;
		case 9: return 360;
		case 10: return 450;
		case 11: return 900;
		case 12: return 1800;
		case 13: return 2700;
		case 14: return 3600;
		case 15: return 4500;
		case 16: return 5400;
		case 17: return 6300;
		case 18: return 7200;
		case 19: return 8100;
		case 20: return 9000;
		case 21: return 10000;
		case 22: return 20000;
		case 23: return 30000;
		case 24: return 40000;
		case 25: return 50000;
		case 26: return 60000;
		case 27: return 70000;
		case 28: return 80000;
		case 29: return 90000;
		case 30: return 100000;
		default: return 0;
		}
	}

	public static int GetRequiredGold(int level) {
		switch (level) {
		case 1: return 10;
		case 2: return 14;
		case 3: return 21;
		case 4: return 42;
		case 5: return 70;
		case 6: return 105;
		case 7: return 147;
		case 8: return 196;
		case 9: return 252;
		case 10: return 315;
		case 11: return 450;
		case 12: return 900;
		case 13: return 1350;
		case 14: return 1800;
		case 15: return 2250;
		case 16: return 2700;
		case 17: return 3150;
		case 18: return 3600;
		case 19: return 4050;
		case 20: return 4500;
		case 21: return 5000;
		case 22: return 10000;
		case 23: return 15000;
		case 24: return 20000;
		case 25: return 25000;
		case 26: return 30000;
		case 27: return 35000;
		case 28: return 40000;
		case 29: return 45000;
		case 30: return 50000;
		default: return 0;
		}
	}

 	public static void ProcessNewGetFlag(MainGameData main,HSDLocalDocuments doc) {
		foreach (var it in main.NewItemsValues) {
			// Ids below 1000 are skipped and keep whatever IsNewDropGroup value they already had.
			if (it.AbstractItemId < 1000)
				continue;
			var dropGroup = ItemsMaster.GetEntry (it.AbstractItemId).DropGroup;
			// A negative DropGroup makes the item its own group, so its id is used as the key.
			if (dropGroup < 0)
				dropGroup = it.AbstractItemId;
			var isNew = doc.SetDropInStage (doc.CurrentTryingStageId, dropGroup);
			it.IsNewDropGroup = isNew;
		}
	}
}
