using UnityEngine;

/// <summary>
/// Scales its label with the camera's screen height, against a 1280-pixel reference.
/// </summary>
public class TextScale : MonoBehaviour
{
    public Camera camera;
    Vector3 baseScale;
    bool scaled;

    public void resize()
    {
        if (!scaled)
        {
            baseScale = transform.localScale;
            scaled = true;
        }
        float f = camera.pixelRect.height / 1280f;
        transform.localScale = new Vector3(baseScale.x * f, baseScale.y * f, baseScale.z);
    }
}
