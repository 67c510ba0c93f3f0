/*
 * Each late update after other updates, sets this object's rotation to the camera's, using the
 * assigned camera or else the main camera, and skipping when neither exists.
 */
using UnityEngine;

//카메라를 바라보게 하는 오브젝트를 만들땐 이 컴포넌트를 사용합니다.

public class Billboard:MonoBehaviour
{
	public Camera lookCamera;
	public bool vertical = false;
	private void Start(){
	}
	
	private void LateUpdate(){
		Camera cam = lookCamera;
		if(cam == null){
			cam = Camera.main;
		}
		if(cam == null) return;

		// Vertical mode flattens the camera's forward onto the ground plane so the object turns
		// only about the world up axis.
		if(vertical)
		{
			Vector3 dir = cam.transform.forward;
			dir.y = 0;
			dir.Normalize();
			this.transform.rotation = Quaternion.LookRotation( dir , Vector3.up);
		}else
			this.transform.rotation = cam.transform.rotation;
	}
  
}
