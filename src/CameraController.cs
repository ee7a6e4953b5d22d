/*
 * Keeps the camera on a target at a fixed offset of five units back on z. After SetTarget it eases
 * toward that point, then locks onto it once close enough.
 */
using UnityEngine;

public class CameraController : MonoBehaviour
{
    readonly Vector3 offset = new Vector3(0.0f, 0.0f, -5.0f);
    Transform target;
    bool lerpToTarget = true;
    const float snapDistance = 0.05f;
    const float lerpSpeed = 10.0f;

    public void SetTarget(Transform a_target)
    {
        target = a_target;
        // Every new target restarts the eased approach instead of jumping straight to it.
        lerpToTarget = true;
    }

    private void Update()
    {
        if (target != null)
        {
            // set camera's position to the target plus the offset
            if (lerpToTarget)
            {
                // Each frame closes a share of the remaining gap; at 60 fps that is 0.0167 × 10 ≈
                // 17%.
                transform.position = Vector3.Lerp(transform.position, target.position + offset, Time.deltaTime * lerpSpeed);

                if (Vector3.Distance(transform.position, target.position + offset) < snapDistance)
                {
                    // Within 0.05 units the easing stops and the camera follows the target
                    // exactly.
                    lerpToTarget = false;
                }
            }
            else
            {
                transform.position = target.position + offset;
            }
        }
    }
}
