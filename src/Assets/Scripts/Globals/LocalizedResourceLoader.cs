/*
 * Loads text assets from Resources by adding a ".ja" or ".csv.ja" suffix to the path. The CSV form
 * is parsed into a dictionary that maps each row's first column to its second column. A later row
 * with the same key overwrites an earlier one.
 */
using System.Collections.Generic;
using UnityEngine;

public class LocalizedResourceLoader {

	public static string LoadString(string path, SystemLanguage lang){
		var s = Resources.Load(path+".ja") as TextAsset;
		return s.text;
	}
	
	public static Dictionary<string,string> LoadStringAsCSVKVTable(string path, SystemLanguage lang){
		var s = Resources.Load(path+".csv.ja") as TextAsset;
		var p = s.text;
		var x = CSVReader.ParseCSV(p);
		var d = new Dictionary<string,string>();
		foreach(var m in x){
			d[m[0]] = m[1];
		}
		return d;
	}

}
