using UnityEngine;

[DisallowMultipleComponent]
public class PoolObject : MonoBehaviour {
	public Pool pool;

	public virtual void Pool(){

		if(pool){
			pool.Push(this);
			transform.SetParent(pool.transform);
			gameObject.BroadcastMessage("OnPool", SendMessageOptions.DontRequireReceiver);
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
