/*
 * Holds surplus GameObjects in a queue capped at MaxObjects and destroys the oldest whenever an
 * add or a lower cap leaves too many. A negative cap switches pooling off, so AddObject then
 * ignores the object.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
 
namespace Framework
{
public class SimpleGameObjectPool : MonoBehaviour {
	
    public int MaxObjects
    {
        get { return _maxObjects; }
        set
        {
            _maxObjects = value;
            ClearOldObjects();
        }
    }
    
    void Awake()
	{
		_queue = new Queue<GameObject>();
	}

    public SimpleGameObjectPool WithMaxObjects(int maxObjects)
    {
        MaxObjects = maxObjects;

        return this;
    }

    public void AddObject(GameObject go)
	{
        if (_maxObjects < 0)
        {
            return; // no pooling
        }

		_queue.Enqueue(go);
		
		ClearOldObjects();
	}

	private void ClearOldObjects()
	{
        if (_maxObjects < 0)
        {
            return; // no pooling
        }

        while(_queue.Count > _maxObjects)
		{
            GameObject go = _queue.Dequeue();
            Destroy(go);
		}
	}

	private Queue<GameObject> _queue;
	/// <summary>
	/// Starts at 0, so until a cap is set every added object is destroyed right away.
	/// </summary>
	private int _maxObjects;
}
}
