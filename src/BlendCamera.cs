/*
 * Each LateUpdate, places this camera between the from camera and the to transform. Orthographic
 * size blends from from's size to this camera's size recorded at Start, and position and rotation
 * blend from from's values to to's. A blend of 0 or below copies the from value exactly, 1 or
 * above copies the end value, and values between interpolate linearly.
 */
using UnityEngine;

[RequireComponent(typeof(Camera))]
public class BlendCamera : MonoBehaviour {
    public Camera from;
    public Transform to;
    [Range(0,1)] public float sizeBlend;
    [Range(0,1)] public float positionBlend;
    [Range(0,1)] public float rotationBlend;

    Camera camera;
    float originalOrthographicSize;

    private void Start() {
        camera = GetComponent<Camera>();
        originalOrthographicSize = camera.orthographicSize;
    }

    private void LateUpdate() {
        if (sizeBlend <= 0) {
            camera.orthographicSize = from.orthographicSize;
        }
        else if (sizeBlend >= 1) {
            camera.orthographicSize = originalOrthographicSize;
        }
        else {
            camera.orthographicSize = Mathf.Lerp(from.orthographicSize, originalOrthographicSize, sizeBlend);
        }

        if (positionBlend <= 0) {
            transform.position = from.transform.position;
        }
        else if (positionBlend >= 1) {
            transform.position = to.position;
        }
        else {
            transform.position = Vector3.Lerp(from.transform.position, to.position, positionBlend);
        }

        if (rotationBlend <= 0) {
            transform.rotation = from.transform.rotation;
        }
        else if (rotationBlend >= 1) {
            transform.rotation = to.rotation;
        }
        else {
            transform.rotation = Quaternion.Lerp(from.transform.rotation, to.rotation, rotationBlend);
        }
    }
}
