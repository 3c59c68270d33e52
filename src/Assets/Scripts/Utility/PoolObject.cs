/*
 * Returns its object to the owning Pool after sending OnPool, or destroys it when it has no pool;
 * objects under the previous sector root pool themselves on warp exit.
 */
using UnityEngine;

[DisallowMultipleComponent]
public class PoolObject : MonoBehaviour {
	public Pool pool;

	public virtual void Pool(){

		if(pool){
			gameObject.BroadcastMessage("OnPool", SendMessageOptions.DontRequireReceiver);
			pool.Push(this);
			transform.SetParent(pool.transform);
		}else{
			Destroy(gameObject);
		}
	}

	public void OnPlayerWarpExit(){

		if(transform.root == StarMap.prevSectorRoot){
			Pool();
		}
	}
}
