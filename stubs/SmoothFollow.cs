// Stand-in for the outside SmoothFollow camera script: each LateUpdate it places its camera behind and
// above the target, at once rather than smoothly.
using UnityEngine;

public class SmoothFollow : MonoBehaviour
{
    public Transform target;
    public float distance = 10.0f;
    public float height = 5.0f;

    void LateUpdate()
    {
        if (!target) return;
        transform.position = target.position - target.forward * distance + new Vector3(0, height, 0);
        transform.rotation = Quaternion.Euler(0, 0, 0);
    }
}
