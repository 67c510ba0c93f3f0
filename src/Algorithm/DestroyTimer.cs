/*
 * Counts m_LifeTime down each frame and destroys the object below zero, or on disable when
 * m_DisableDestroy is set.
 */
using UnityEngine;



public class DestroyTimer :MonoBehaviour{
  public float m_LifeTime;
  public bool m_DisableDestroy;
  void Update () {
    m_LifeTime -= Time.deltaTime;
    if(m_LifeTime < 0.0f){
      Destroy(gameObject);
    }
  }
  void  OnDisable() {
    if(m_DisableDestroy)
    {
    Destroy(gameObject);
    }
  }
}
