/*
 * Parses a CSV table into named skit scenarios, each an ordered list of entries holding a graphic
 * id, a balloon title and balloon text. The scenarios live in one static instance that each
 * InitInstance call replaces, so InitInstance must run before any lookup. A row with a non-empty
 * first column starts a new scenario, and the rows after it add entries until the next id appears.
 * Character scenarios are found by formatting a character id and a scenario type into a scenario
 * id.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class SkitScenarioMaster
{
    static SkitScenarioMaster theInstance;

    public Dictionary<string,SkitScenario> Scenarios;

    public SkitScenarioMaster()
    {
        Scenarios = new Dictionary<string, SkitScenario>();
    }

    static public string AssetBundlePath
    {
        get{ return "assets/exportitemroot/tables/skit_scenario.txt.mobile"; }
    }

    /// <summary>
    /// The numeric value of each member becomes the last digit of a character scenario id in
    /// GetScenarioIdForChara.
    /// </summary>
    public enum CharaScenarioType
    {
        None=-1,
        OnInivtation=0,
        OnInvited=1,
        OnCaravanBeforeInvitation=2,
        OnCaravanAfterInbitation=3,
        // キャラバンにいるキャラの会話（CaravanScene）: 仲間にした後 / まだ仲間にしていない
        Echi=OnCaravanAfterInbitation,
        Lock06=OnCaravanBeforeInvitation,
    }

    public static void InitInstance (string str)
    {
        theInstance = new SkitScenarioMaster ();


        var parse = CSVReader.ParseCSV (str);

        SkitScenario scenario = null;

        // A scenario is stored in the dictionary only when the next id row starts or after the
        // loop ends, so all of its entry rows must follow its id row.
        foreach (var e in parse) {
            if (!string.IsNullOrEmpty (e [0])) {
                if (scenario != null) {
                    // A repeated scenario id replaces the scenario stored earlier under that id.
                    theInstance.Scenarios [scenario.ScenarioId] = scenario;
                }

                scenario = new SkitScenario ();
                scenario.ScenarioId = e [0];

            } 

            // A row with empty text adds no entry, but an id on that row still starts a scenario,
            // which can then end up with no entries.
            if (string.IsNullOrEmpty (e [3])) {
                continue;
            }

            // Text rows that come before the first id row belong to no scenario and are dropped.
            if (scenario == null) {
                continue;
            }

            SkitScenarioEntry ent = new SkitScenarioEntry ();
            ent.GraphicId = e [1];
            ent.BaloonTitleName = e [2];
            ent.BoloonText = e [3];

            scenario.Entries.Add (ent);
        }

        // Stores the scenario that was still open when the loop ended, because no later id row
        // saved it.
        theInstance.Scenarios [scenario.ScenarioId] = scenario;

    }

    public class SkitScenario
    {
        public string ScenarioId;

        public List<SkitScenarioEntry> Entries;

        public SkitScenario()
        {
            Entries = new List<SkitScenarioEntry> ();
        }
    }

    public class SkitScenarioEntry
    {
        public string GraphicId;
        public string BaloonTitleName;
        public string BoloonText;

    }

    public static Dictionary<string,SkitScenario> GetAllScenario ()
    {
        return theInstance.Scenarios;
    }

    /// <summary>
    /// Scenarios from id.
    /// </summary>
    /// <returns>The scenario.</returns>
    /// <param name="id">Identifier.</param>
    public static SkitScenarioPlayerEntry GetScenario (string id)
    {
        SkitScenarioPlayerEntry ent=new SkitScenarioPlayerEntry();
        // The Dictionary indexer throws KeyNotFoundException for an unknown id.
        ent.SetEntry (theInstance.Scenarios[id]);
        return ent;
    }

    /// <summary>
    /// Gets the scenario for chara.
    /// </summary>
    /// <returns>The scenario for chara.</returns>
    /// <param name="cid">Cid.</param>
    public static SkitScenarioPlayerEntry GetScenarioForChara (int cid,CharaScenarioType t)
    {
        return GetScenario (GetScenarioIdForChara (cid, t));
    }
    /// <summary>
    /// Gets the scenario identifier for chara.
    /// </summary>
    /// <returns>The scenario identifier for chara.</returns>
    /// <param name="cid">Cid.</param>
    /// <param name="t">T.</param>
    public static string GetScenarioIdForChara (int cid,CharaScenarioType t)
    {
        // The id is "skit1", then the character id padded to three digits, then the type value.
        // For example, cid 5 with OnInvited (1) gives "skit10051".
        return string.Format("skit1{0:D3}{1:D1}",cid,(int)t);
    }
}
