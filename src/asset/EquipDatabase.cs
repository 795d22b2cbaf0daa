/// <summary>
/// Maps an equipment tab and an id to a PassiveSkillParameterType through fixed inclusive id
/// ranges; any tab or id not covered falls back to Type1.
/// </summary>
public class EquipDatabase
{
	public static PassiveSkillParameterType GetPassiveSkillParameterType (EquipWindowState.TabName etype, int sid)
	{
		switch (etype) {
		case EquipWindowState.TabName.Weapon:
			// Example: weapon id 60 gives Type3, 117 gives Type5, and 120 falls through to Type1.
			if (0 <= sid && sid <= 49) {
				return PassiveSkillParameterType.Type1;
			}
			if (50 <= sid && sid <= 54) {
				return PassiveSkillParameterType.Type2;
			}
			if (55 <= sid && sid <= 114) {
				return PassiveSkillParameterType.Type3;
			}
			if (115 <= sid && sid <= 119) {
				return PassiveSkillParameterType.Type5;
			}
			break;
		case EquipWindowState.TabName.Shield:
			// Shield and accessory ids are Type1 except for the five-id bands that return Type4.
			if (0 <= sid && sid <= 14) {
				return PassiveSkillParameterType.Type1;
			}
			if (15 <= sid && sid <= 19) {
				return PassiveSkillParameterType.Type4;
			}
			if (20 <= sid && sid <= 54) {
				return PassiveSkillParameterType.Type1;
			}
			if (55 <= sid && sid <= 59) {
				return PassiveSkillParameterType.Type4;
			}
			if (60 <= sid && sid <= 64) {
				return PassiveSkillParameterType.Type1;
			}
			break;
		case EquipWindowState.TabName.Accessory:
			if (0 <= sid && sid <= 79) {
				return PassiveSkillParameterType.Type1;
			}
			if (80 <= sid && sid <= 84) {
				return PassiveSkillParameterType.Type4;
			}
			if (85 <= sid && sid <= 129) {
				return PassiveSkillParameterType.Type1;
			}
			break;
		}

		return PassiveSkillParameterType.Type1;
	}
}
