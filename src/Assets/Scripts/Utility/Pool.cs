/*
 * Pools instances per prefab. The static dictionary maps each prefab to one Pool, created on
 * demand under Game.instance. Pop reuses an inactive instance or instantiates a new one and sends
 * OnPop. Push reparents an instance under the pool and deactivates it.
 */
using UnityEngine;
using System.Collections.Generic;

[DisallowMultipleComponent]
public class Pool : MonoBehaviour {
	static Dictionary<GameObject, Pool> pools = new Dictionary<GameObject, Pool>();
	public GameObject prefab;

	public static PoolObject Pop(GameObject key){
		return GetOrAddPool(key).Pop();
	}

	public static PoolObject Pop(GameObject key, Vector3 pos, Quaternion rot){
		return GetOrAddPool(key).Pop(pos, rot);
	}

	public void Push(PoolObject obj){

		inactive.Add(obj);

		obj.transform.SetParent(transform);
		obj.gameObject.SetActive(false);
	}
	
	/// <summary>
	/// The default FILO takes the instance pushed most recently.
	/// </summary>
	public PoolObject Pop(EPoolOp op = EPoolOp.FILO){
		return Pop(Vector3.zero, Quaternion.identity, op);
	}

	public PoolObject Pop(Vector3 position, Quaternion rotation, EPoolOp op = EPoolOp.FILO){
		
		PoolObject ret;
		
		if(inactive.Count == 0){
			ret = CreateNew(position, rotation);
		}else{

			int i = 0;
			switch(op){
			case EPoolOp.FIFO:
				i = 0;
				break;
			case EPoolOp.FILO:
				i = inactive.Count - 1;
				break;
			case EPoolOp.FIRO:
				i = Random.Range(0, inactive.Count);
				break;
			}

			ret = inactive[i];
			inactive.RemoveAt(i);
			
			// An entry destroyed while it sat inactive tests false and is replaced with a new
			// instance.
			if(!ret){ // broken. replace it
				ret = CreateNew(position, rotation);
			}
		}
		
		ret.transform.position = position;
		ret.transform.rotation = rotation;

		ret.gameObject.SetActive(true);
		
		// Sent after activation to the object and its children, so components can reset; no
		// receiver is required.
		ret.BroadcastMessage("OnPop", SendMessageOptions.DontRequireReceiver);
		
		return ret;
	}
	public List<PoolObject> inactive = new List<PoolObject>();
	
	PoolObject CreateNew(Vector3 pos, Quaternion rot){

		PoolObject ret = Instantiate(prefab, pos, rot).GetOrAddComponent<PoolObject>();
		
		ret.pool = this;
		
		return ret;
	}



    public static Pool GetOrAddPool(GameObject key){
		// The first request for a prefab creates its pool, named after that prefab.
		if(!pools.ContainsKey(key)){

			Pool pool = new GameObject(key.name).AddComponent<Pool>();
			pool.transform.SetParent(Game.instance.transform);
			pool.prefab = key;
			pools[key] = pool;
        }
        return pools[key];
    }
}
