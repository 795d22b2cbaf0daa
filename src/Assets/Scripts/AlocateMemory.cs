/*
 * On start, sets the app-wide target frame rate to 60 and fills the public fields with new arrays,
 * a list and a dictionary sized by count. DummyClass is a plain holder for an int, a string and a
 * Vector3.
 */
using System.Collections.Generic;
using UnityEngine;

public class AllocateMemory : MonoBehaviour {
	
	public int[] dummyInt;
	public string[] dummyString;
	public List<string> dummyString2;
	/// <summary>
	/// Unity does not serialize Dictionary fields, so this one does not appear in the inspector,
	/// unlike the arrays and lists.
	/// </summary>
	public Dictionary<string,string> dummyDic;
	public List<DummyClass> dummyClasses;
	
	// Use this for initialization
	void Start () {
		Application.targetFrameRate = 60;
		int count = 0;
		dummyInt = new int[count];
		dummyString = new string[count];
		dummyString2 = new List<string>();
		dummyDic = new Dictionary<string, string>();
		dummyClasses = new List<DummyClass>();
		
		for(int i=0;i<count;i++){
			dummyInt[i] = i;
			dummyString[i] = "12345";
			dummyString2.Add("12345");
			dummyDic[i.ToString()] = "12345";
			DummyClass d = new DummyClass();
			d.intField = i;
			d.stringField = "12345";
			d.vecField = new Vector3(Random.value,Random.value,Random.value);
			dummyClasses.Add(d);
		}
	}
	
	// Update is called once per frame
	void Update () {
	}
}

public class DummyClass{
	public int intField;
	public string stringField;
	public Vector3 vecField;
}
