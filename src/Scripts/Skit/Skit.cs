/*
 * Holds a skit as an ordered list of entries with a read cursor. Entries are copied from a
 * scenario master record, and NextEntry hands them out one at a time until the list is exhausted.
 */
using System.Collections.Generic;
using System.Linq;

public class SkitScenarioPlayerEntry {
	public List<SkitEntry> Flow;
	public string ScenarioId;

	/// <summary>
	/// Index of the next entry NextEntry returns.
	/// </summary>
	public int current = 0;

	public SkitScenarioPlayerEntry() {
		Flow = new List<SkitEntry>();
	}

	public SkitEntry NextEntry() {
		// Returns null once the cursor passes the end, for example with 3 entries after the third
		// call.
		if (Flow.Count <= current) {
			return null;
		}
		SkitEntry ret = Flow[current];
		++current;
		return ret;
	}

	/// <summary>
	/// Replaces the whole flow. The cursor is left as it is.
	/// </summary>
	public void SetEntry(SkitScenarioMaster.SkitScenario value) {
		Flow.Clear();
		foreach (SkitScenarioMaster.SkitScenarioEntry e in value.Entries) {
			SkitEntry se = new SkitEntry();
			se.CharaId = e.GraphicId;
			se.SerifName = e.BaloonTitleName;
			se.Serif = e.BoloonText;
			Flow.Add(se);
		}
	}

	/// <summary>
	/// Appends to the flow without clearing it, so several scenarios can be chained.
	/// </summary>
	public void AddEntry(SkitScenarioMaster.SkitScenario value) {
		foreach (SkitScenarioMaster.SkitScenarioEntry e in value.Entries) {
			SkitEntry se = new SkitEntry();
			se.CharaId = e.GraphicId;
			se.SerifName = e.BaloonTitleName;
			se.Serif = e.BoloonText;
			Flow.Add(se);
		}
	}
}
