/*
 * Rotates the object around the center of its first child MeshRenderer's bounds while exactly one
 * finger drags mostly sideways, and adds pinch scaling at start; the turn grows with drag length,
 * fingerSpeed and frame time.
 */
using UnityEngine;

/// <summary>
/// 添加到指定模型上
/// </summary>
public class ARModelTraslate : MonoBehaviour
{
    public Lean.Touch.LeanFingerFilter Use = new Lean.Touch.LeanFingerFilter(true);
    public float fingerSpeed = 15f;
    public float rotateSpeed = 20f;

    MeshRenderer modelMesh;

    private void Start()
    {
        this.gameObject.AddComponent<Lean.Touch.LeanPinchScale>();
        modelMesh = this.gameObject.GetComponentInChildren<MeshRenderer>();
    }

    //主动旋转模型
    void Update()
    {
        // React to touch input
        if (Lean.Touch.LeanTouch.Fingers.Count == 1)
        {
            FingerRorate();
        }
    }

    void FingerRorate()
    {
        //当左右滑动大于上下时，才进行左右旋转
        Vector2 ff = Lean.Touch.LeanGesture.GetScreenDelta(Use.UpdateAndGetFingers());
        if (ff != Vector2.zero)
        {
            float x = Mathf.Abs(ff.x);
            // The ratio |y|/|x| is below 1 when horizontal motion dominates. For a delta of (10,
            // 4) the ratio is 0.4, so the object turns about 10.77 * 15 * deltaTime degrees around
            // Vector3.down. A purely vertical drag gives an infinite ratio and no turn.
            if (Mathf.Abs(ff.y) / x < 1) //说明往左右滑动
            {
                if (ff.x > 0) //向右滑动时
                {
                    // The `modeMesh` objects bounds encapsulates the entire model
                    this.transform.RotateAround(modelMesh.bounds.center, Vector3.down, ff.magnitude * fingerSpeed * Time.deltaTime);
                }

                if (ff.x < 0) //向左滑动时
                {
                    this.transform.RotateAround(modelMesh.bounds.center, Vector3.up, ff.magnitude * fingerSpeed * Time.deltaTime);
                }
            }
        }
    }

}
