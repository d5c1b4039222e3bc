using UnityEngine;

/// <summary>
/// Spins the model while CameraDistance reports it close and visible within 2.
/// </summary>
public class ARBoxModelRorate : MonoBehaviour
{
  /// <summary>
  /// Degrees per second.
  /// </summary>
  public float rotateSpeed = 30; //旋转速度
  MeshRenderer modelMesh;
  // Start is called before the first frame update
  void Start()
  {
    // A MeshRenderer on this object or a child is required, otherwise Update throws.
    modelMesh = gameObject.GetComponentInChildren<MeshRenderer>();
  }

  // Update is called once per frame
  void Update()
  {
    if (CameraDistance.IsCloseAndVisableCamera(transform, 2f))
    {
      // The pivot is the mesh's world bounds center, so the model turns about its visual middle
      // rather than its transform origin.
      transform.RotateAround(modelMesh.bounds.center, Vector3.down, rotateSpeed * Time.deltaTime);
    }
  }
}
