/*
 * Draws debug crosses and orientation gizmos with Debug.DrawRay, so they show only in the Scene
 * view or Game view with gizmos on.
 */
using UnityEngine;

static public class DebugUtils{
  /// <summary>
  /// Six rays of the given length along each world axis form a 3D cross; this overload lasts a
  /// single frame.
  /// </summary>
  static public void DebugDrawPoint(Vector3 point , float size , Color color){
    Debug.DrawRay(point,Vector3.up*size,color);
    Debug.DrawRay(point,Vector3.down*size,color);
    Debug.DrawRay(point,Vector3.left*size,color);
    Debug.DrawRay(point,Vector3.right*size,color);
    Debug.DrawRay(point,Vector3.forward*size,color);
    Debug.DrawRay(point,Vector3.back*size,color);
  }
  static public void DebugDrawPoint(Vector3 point , float size , Color color , float duration){
    // Forwards to the full overload with depth testing on, so the cross is hidden behind geometry.
    DebugUtils.DebugDrawPoint(point,size,color,duration,true);
  }
  static public void DebugDrawPoint(Vector3 point , float size , Color color , float duration , bool depthTest){
    Debug.DrawRay(point,Vector3.up*size,color , duration , depthTest);
    Debug.DrawRay(point,Vector3.down*size,color , duration , depthTest);
    Debug.DrawRay(point,Vector3.left*size,color , duration , depthTest);
    Debug.DrawRay(point,Vector3.right*size,color , duration , depthTest);
    Debug.DrawRay(point,Vector3.forward*size,color , duration , depthTest);
    Debug.DrawRay(point,Vector3.back*size,color , duration , depthTest);
  }
  /// <summary>
  /// Axes are rotated by rot and colored red, green and blue for x, y and z; the negative half of y
  /// and z is drawn at half length, so direction reads at a glance.
  /// </summary>
  static public void DebugDrawPose(Vector3 point , Quaternion rot , float sizex , float sizey , float sizez){
    Debug.DrawRay(point,rot*Vector3.up*sizey,Color.green);
    Debug.DrawRay(point,rot*Vector3.down*(sizey*0.5f),Color.green);
    Debug.DrawRay(point,rot*Vector3.left*sizex,Color.red);
    Debug.DrawRay(point,rot*Vector3.right*sizex,Color.red);
    Debug.DrawRay(point,rot*Vector3.forward*sizez,Color.blue);
    Debug.DrawRay(point,rot*Vector3.back*(sizez*0.5f),Color.blue);
  } 
}
