/*
 * Each LateUpdate poses this object from animClip at time, then advances time by speed times the
 * frame delta.
 */
using UnityEngine;
public class SampleAnimation : MonoBehaviour
{
    public AnimationClip animClip;
    public float time;
    public float speed;
    void LateUpdate()
    {
        if (animClip != null)
        {
            animClip.SampleAnimation(gameObject, time);
            time += speed * Time.deltaTime;
        }
    }
}
