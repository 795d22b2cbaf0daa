/*
 * Tracks pending keys; when a Remove leaves the table empty, OnFlagAllRemoved runs once and is
 * then reset to a no-op.
 */
using UnityEngine;
using System;
using System.Collections;

public class MultiFlag : Hashtable {

	public Action OnFlagAllRemoved = ()=>{};

	public void AddFlag(object key){
		this[key] = true;
	}
	public override void Remove(object key){
		base.Remove(key);

		if(Count == 0){
			OnFlagAllRemoved();
			OnFlagAllRemoved = ()=>{};
		}
	}
}
