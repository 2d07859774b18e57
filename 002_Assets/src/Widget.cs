/*
 * Base class for UI widgets. It holds a size, provides overridable rect, destroy and update hooks,
 * routes Unity's OnDestroy to ManualDestroy, and spawns child objects parented to itself.
 */
using UnityEngine;

public class Widget : MonoBehaviour
{
	public int _Width;
	public int _Height;
	
	public virtual Rect GetRect()
	{
		return new Rect();
	}
	
	public virtual void ManualDestroy()
	{
	}
	
	public virtual void ManualUpdate()
	{
	}
	
	void OnDestroy()
	{
		ManualDestroy();
	}
	
	protected T InstantiateGui<T>(T prefab) where T: MonoBehaviour
	{
		// A missing prefab or a failed cast returns null, so callers must check the result before
		// using it.
		if (!prefab)
			return null;
		
		T obj = Instantiate(prefab) as T;
		if (!obj)
			return null;
		
		obj.transform.parent = transform;
		
		return obj;
	}
}
