using UnityEngine;

/// <summary>
/// short helpers over components, transforms and game objects, called both as Ext.X(c, ...) and c.X(...).
/// A destroyed or missing target is left alone.
/// </summary>
public static class Ext {

	public static GameObject GetOrCreateGameObject(string name) {
		var g = GameObject.Find(name);
		if (g == null) {
			g = new GameObject(name);
		}
		return g;
	}

	public static Vector2 CreateRandomOne() {
		double rad = Random.Range(0f, Mathf.PI * 2f);
		return new Vector2((float)System.Math.Cos(rad), (float)System.Math.Sin(rad));
	}

	#region active / renderer

	public static void SetGameObjectActive(this Component c, bool active) {
		if (c == null) {
			return;
		}
		c.gameObject.SetActive(active);
	}

	public static bool IsGameObjectActive(this Component c) {
		if (c == null) {
			return false;
		}
		return c.gameObject.activeSelf;
	}

	public static void SetRendererEnable(this Component c, bool enable) {
		if (c == null) {
			return;
		}
		var r = c.GetComponent<Renderer>();
		if (r != null) {
			r.enabled = enable;
		}
	}

	public static void SetParent(this Component c, Component parent) {
		if (c == null) {
			return;
		}
		c.transform.parent = parent == null ? null : parent.transform;
	}

	#endregion

	#region position

	public static void SetLocalPositionX(this Component c, float x) {
		if (c == null) {
			return;
		}
		var p = c.transform.localPosition;
		p.x = x;
		c.transform.localPosition = p;
	}

	public static void SetLocalPositionY(this Component c, float y) {
		if (c == null) {
			return;
		}
		var p = c.transform.localPosition;
		p.y = y;
		c.transform.localPosition = p;
	}

	public static void SetLocalPositionZ(this Component c, float z) {
		if (c == null) {
			return;
		}
		var p = c.transform.localPosition;
		p.z = z;
		c.transform.localPosition = p;
	}

	public static void SetLocalPosition(this Component c, Vector3 pos) {
		if (c == null) {
			return;
		}
		c.transform.localPosition = pos;
	}

	/// <summary>
	/// sets local x and y, keeps z.
	/// </summary>
	public static void SetLocalPosition2D(this Component c, float x, float y) {
		if (c == null) {
			return;
		}
		var p = c.transform.localPosition;
		p.x = x;
		p.y = y;
		c.transform.localPosition = p;
	}

	public static void SetLocalPosition2D(this Component c, Vector2 pos) {
		SetLocalPosition2D(c, pos.x, pos.y);
	}

	/// <summary>
	/// sets world x and y, keeps z.
	/// </summary>
	public static void SetPosition2D(this Component c, Vector2 pos) {
		if (c == null) {
			return;
		}
		var p = c.transform.position;
		p.x = pos.x;
		p.y = pos.y;
		c.transform.position = p;
	}

	public static void SetPosition2D(this Component c, float x, float y) {
		SetPosition2D(c, new Vector2(x, y));
	}

	/// <summary>
	/// moves in the local x-y plane.
	/// </summary>
	public static void Move2D(this Component c, float dx, float dy) {
		if (c == null) {
			return;
		}
		var p = c.transform.localPosition;
		p.x += dx;
		p.y += dy;
		c.transform.localPosition = p;
	}

	#endregion

	#region rotation / scale

	/// <summary>
	/// turns around the z axis. unit : degree
	/// </summary>
	public static void Rotate2D(this Component c, float deg) {
		if (c == null) {
			return;
		}
		c.transform.Rotate(0f, 0f, deg);
	}

	/// <summary>
	/// sets the angle around the z axis. unit : degree
	/// </summary>
	public static void Set2DAngle(this Component c, float deg) {
		if (c == null) {
			return;
		}
		var e = c.transform.localEulerAngles;
		e.z = deg;
		c.transform.localEulerAngles = e;
	}

	/// <summary>
	/// sets the scale of x and y, keeps z.
	/// </summary>
	public static void Set2DScale(this Component c, float s) {
		if (c == null) {
			return;
		}
		var v = c.transform.localScale;
		v.x = s;
		v.y = s;
		c.transform.localScale = v;
	}

	public static void AddLocalScale2D(this Component c, float d) {
		if (c == null) {
			return;
		}
		var v = c.transform.localScale;
		v.x += d;
		v.y += d;
		c.transform.localScale = v;
	}

	public static void MultiLocalScale2D(this Component c, float m) {
		if (c == null) {
			return;
		}
		var v = c.transform.localScale;
		v.x *= m;
		v.y *= m;
		c.transform.localScale = v;
	}

	#endregion
}
