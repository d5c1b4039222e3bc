/*
 * Adds touch control to a loaded model. At Start it attaches LeanSelectableByFinger,
 * LeanDragTranslate, CustomPitchScale and CustomRorate. Each frame with exactly one finger down,
 * it rotates the model about the bounds center of the first MeshRenderer found. No rotation
 * happens while the selectable reports the object as selected.
 */
using Lean.Touch;
using UnityEngine;

public class ModelTraslate : MonoBehaviour
{
    /// <summary>
    /// Filter that chooses which fingers feed the rotation delta.
    /// </summary>
    public LeanFingerFilter Use = new LeanFingerFilter(true);
    public float fingerSpeed = 10f;
    public float rotateSpeed = 20f;
    private LeanSelectableByFinger lsbf;
    private MeshRenderer modelMesh;
    
    void Start()
    {
        lsbf = gameObject.AddComponent<LeanSelectableByFinger>();
        gameObject.AddComponent<LeanDragTranslate>();
        gameObject.AddComponent<CustomPitchScale>();
        gameObject.AddComponent<CustomRorate>();
        
        // The first MeshRenderer found, this object included, supplies the rotation pivot.
        modelMesh = gameObject.GetComponentInChildren<MeshRenderer>();
    }

    void Update()
    {
        if (LeanTouch.Fingers.Count == 1)
            FingerRorate();
    }

    /// <summary>
    /// 单指旋转
    /// </summary>
    private void FingerRorate()
    {
        if (lsbf.IsSelected)
        {
            return;
        }

        Vector2 delta = LeanGesture.GetScreenDelta(Use.UpdateAndGetFingers());

        if (delta != Vector2.zero)
        {
            //球旋转的处理逻辑 
            //滑动大小不一样
            //滑动边框方向
            Vector3 dir = delta.normalized;
            float absx = Mathf.Abs(dir.x);
            float absy = Mathf.Abs(dir.y);
            // Diagonal swipes take this path when the normalized x and y magnitudes differ by less
            // than 0.7. The model then turns about the swipe direction rotated 90 degrees in the
            // screen plane. Example: delta (3,3) normalizes to about (0.71,0.71), a difference of
            // 0, so it takes this path. Delta (10,1) gives about (0.995,0.0995), a difference near
            // 0.9, so it falls through to the axis cases.
            if (Mathf.Abs(absx - absy) < 0.7)
            {
                dir = Quaternion.AngleAxis(90, Vector3.back) * dir; //容器顺时针90
                // The angle is delta length times fingerSpeed times frame time, in degrees.
                transform.RotateAround(modelMesh.bounds.center, dir, delta.magnitude * fingerSpeed * Time.deltaTime);
                return;
            }

            // Otherwise the dominant axis picks a fixed world axis. Horizontal swipes spin about
            // down or up, and vertical swipes about left or right.
            if (Mathf.Abs(delta.x) > Mathf.Abs(delta.y))
            {
                if (delta.x > 0)
                {
                    transform.RotateAround(modelMesh.bounds.center, Vector3.down,  delta.magnitude * fingerSpeed * Time.deltaTime);
                }

                if (delta.x < 0)
                {
                    transform.RotateAround(modelMesh.bounds.center, Vector3.up,  delta.magnitude * fingerSpeed * Time.deltaTime);
                }
            }
            else
            {
                if (delta.y < 0)
                {
                    transform.RotateAround(modelMesh.bounds.center, Vector3.left, delta.magnitude * fingerSpeed * Time.deltaTime);
                }

                if (delta.y > 0)
                {
                    transform.RotateAround(modelMesh.bounds.center, Vector3.right,  delta.magnitude * fingerSpeed * Time.deltaTime);
                }
            }
        }
    }
}
