/*
 * Stores values of mixed reference types under string keys, retrieved by casting to a requested
 * type.
 */
using UnityEngine;
using System.Collections.Generic;

public class GenericDictionary {
	private Dictionary<string,object> _dict = new Dictionary<string, object>();
	
	public void Add<T> (string key, T value) where T : class {
		_dict.Add(key, value);
	}
	
	public T GetValue<T>(string key) where T : class
	{
		// A missing key throws; a stored value of another type yields null instead.
		return _dict[key] as T;
	}
}
