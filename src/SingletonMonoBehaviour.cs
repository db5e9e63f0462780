/*
 * Base class for components meant to exist once. Instance returns the cached component or, if none
 * is cached, searches the objects tagged with findTags for a component of type T and caches the
 * first one found. Awake registers the first instance through CheckInstance and removes later
 * duplicates.
 */
using System;
using UnityEngine;

/// <summary>
/// 一つだけのゲームオブジェクトにアタッチされるスクリプトを実装するクラスのひな形
/// </summary>
public abstract class SingletonMonoBehaviour<T> : CacheBehaviour where T : SingletonMonoBehaviour<T>
{
	/// <summary>
	/// 検索対象タグ
	/// </summary>
	static protected readonly string[] findTags = {"GameController"};

	static protected T instance;

	public static T Instance
	{
		get
		{
			// The == comparison uses Unity's null check, so a destroyed component also triggers a
			// new search.
			if( null == instance ) //  Unity null
			{
				Type type = typeof(T);
				foreach (var tag in findTags)
				{
					foreach (GameObject go in GameObject.FindGameObjectsWithTag(tag))
					{
						instance = go.GetComponent(type) as T;
						if (null != instance)
						{
							return instance;
						}
					}
				}
				
				// 見つからなかった
				Debug.LogWarning(string.Format("{0} is not found", type.Name));
			}

			// If no tagged object carries the component, the warning has been logged and null is
			// returned.
			return instance;
		}
	}
 
	protected virtual void Awake()
	{
		CheckInstance();
	}
 
 
	protected bool CheckInstance()
	{
		if( instance == null )
		{
			// The first component to reach Awake claims the slot.
			instance = (T)this;
			return true;
		}
 
		// 二重起動
		if( Instance == this )
		{
			return true;
		}
 
		// Only the duplicate component is destroyed; its GameObject is left in place.
		Destroy (this);

		return false;
	}
}
