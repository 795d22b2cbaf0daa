/*
 * Loads the login bonus table from an asset into a static instance, grouping rows into entries
 * keyed by the text after "LB:", and looks entries up by that id. InitInstance must run before
 * GetEntry, because GetEntry reads the static instance that InitInstance builds. Inside each
 * block, fixed row positions supply the start, end and message, and any row whose required columns
 * are filled adds one detail.
 */
using System.Collections.Generic;
using UnityEngine;
using System;
public class LoginBonusMaster {
	private static LoginBonusMaster theInstance;
	public Dictionary<string, LoginBonusEntry> AllEntries;

	public LoginBonusMaster() {
		this.AllEntries = new Dictionary<string, LoginBonusEntry>();
	}

	public static string AssetBundlePath {
		get {
			return  "assets/exportitemroot/tables/lb_all.txt.asset.mobile";
		}
	}

	/// <summary>
	/// Returns null for an id no "LB:" row defined.
	/// </summary>
	public static LoginBonusEntry GetEntry( string eventId) {
		if (!theInstance.AllEntries.ContainsKey( eventId)) return null;

		return theInstance.AllEntries[ eventId];
	}
	
	public static void InitInstance(HSDLocalScene scene) {
		var lines = LocalAsset.GetLLString( scene, AssetBundlePath);
		theInstance = new LoginBonusMaster();
		LoginBonusEntry currEntry = null;
		// Stays at -1 until the first "LB:" row, so rows above it are skipped. Each header resets
		// it to 1 and it rises after every row, so the second row of a block sees 2, the third
		// sees 3, and later rows only contribute details.
		int lineState = -1;
		foreach (var line in lines) {
			if (line[0].StartsWith( "LB:")) {
				currEntry = new LoginBonusEntry();
				var lbid = line[0].Substring( 3);
				theInstance.AllEntries[ lbid] = currEntry;
				currEntry.LBID = lbid;
				lineState = 1;
			} else if (lineState < 0) {
				continue;
			}

			switch (lineState) {
				case 1: break;
				case 2:
					currEntry.LBStart = line[0];
					currEntry.Message = line[8];
					break;
				case 3:
					currEntry.LBEnd = line[0];
					break;
			}
			// Checked on every row of a block, the header included, so the header row can also
			// carry a detail. Column 4 may be empty, and then Amount becomes -1.
			if (LocalExt.TrueForAll<string>( (s)=>!String.IsNullOrEmpty(s), line[1], line[2], line[3], line[5], line[6])) {
				var detail = new LoginBonusDetailEntry();
				detail.id = line[1].ToInt32();
				detail.IconName = line[2];
				detail.Message = line[3];
				detail.Amount = line[4].ToInt32Or( -1);
				detail.MessageId = line[5];
				detail.RuleId = line[6];
				currEntry.Entries.Add( detail);
			}
			lineState++;
		}
	}
	
	
	public class LoginBonusEntry {
		public string LBID;
		public string LBStart;
		public string LBEnd;
		public string Message;
		public List<LoginBonusDetailEntry> Entries;

		public LoginBonusEntry() {
			this.Entries = new List<LoginBonusDetailEntry>();
		}
	}
	
	public class LoginBonusDetailEntry {
		public int id;
		public string IconName;
		public string Message;
		public string MessageId;
		public string RuleId;
		public int Amount;
	}
	
}
