/*
 * Defines string-keyed read and write access to a document; ADocumentInterface supplies virtual
 * members that do nothing and return null, for subclasses to override.
 */
using UnityEngine;

public interface IDocumentInterface
{
	object this [string key]{ get; set;}

	void SetValue(string pos, object val);
	object GetValue(string pos);
}

public abstract class ADocumentInterface : IDocumentInterface
{
	protected ADocumentInterface()
	{
	}

	public virtual object this [string key]{ get{ return null; } set{ } }
	public virtual void SetValue(string pos, object val){}
	public virtual object GetValue(string pos){ return null; }
}
