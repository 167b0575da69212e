/*
 * Drives a locomotive and its carriages around a closed spline while a camera follows. Each frame,
 * time advances in steps, and Step moves the state from stopped through two starting phases to
 * moving. Train.GetDistanceOffset gives how far the train travels in the elapsed part of the
 * current step. Distances are turned into spline parameters by dividing by the measured length,
 * wrapping at the ends. Each piece is placed and turned from points on the spline.
 */
using UnityEngine;
using UnityEngine.UI;

public class MoveTrainAlongSpline : MonoBehaviour
{
    public float stepsPerSecond = 5;

    public Sounds sounds;

    public BezierSpline spline;

    public Transform cameraContainer;
    public Transform cameraTransform;

    public Locomotive locomotive;
    public Carriage[] carriages;
    public float position;
    public float cameraPositionOffset;
    public float cameraPositionHalfLength;
    public Vector3 cameraTargetOffset;

    public TrainState state;

    /// <summary>
    /// Spline length from GetLength(3). All distances here use the same units, and wrapping adds or
    /// removes at most one length.
    /// </summary>
    private float length;

    private float time;
    private int step;

    private void Start()
    {
        length = spline.GetLength(3);

        time = 0;
        step = 0;
    }

    private void Update()
    {
        float dt = Time.deltaTime * stepsPerSecond;

        time += dt;

        int intTime = Mathf.FloorToInt(time);

        // A long frame can cross several integer steps, and each crossing runs Step once, so the
        // state machine never skips a phase.
        while (intTime > step)
        {
            step ++;
            Step();
        }

        // Both offsets are taken within the current step, one at the previous frame's fraction
        // (time - step - dt) and one at the current fraction. Their difference is this frame's
        // travel.
        float before = Train.GetDistanceOffset(state, time - step - dt);
        float after = Train.GetDistanceOffset(state, time - step);
        position = MoveForward(position, after - before);

        if (position > length)
        {
            position -= length;
        }

        UpdatePieceTransform(locomotive.transform, position, 0.5f);

        float currentPosition = position;

        for (int i = 0; i < carriages.Length; i ++)
        {
            // Each carriage sits one unit of straight-line distance behind the piece ahead of it.
            float newPosition = MoveBack(currentPosition, 1);

            Carriage carriage = carriages[i];
            UpdatePieceTransform(carriage.transform, newPosition, 0.5f);

            currentPosition = newPosition;
        }

        UpdateCamera();
    }

    public void UpdateCamera()
    {
        UpdatePieceTransform(cameraContainer, MoveForward(position, cameraPositionOffset), cameraPositionHalfLength);

        cameraTransform.LookAt(locomotive.transform.position + cameraTargetOffset, Vector3.up);
    }

    private void Step()
    {
        switch (state)
        {
            // Only the three stop/start states change; Moving and any other state stay as they
            // are.
            case TrainState.Stopped_2:
            {
                state = TrainState.Starting_1;
                locomotive.driver.Driving = true;

                break;
            }

            case TrainState.Starting_1:
            {
                state = TrainState.Starting_2;

                break;
            }

            case TrainState.Starting_2:
            {
                state = TrainState.Moving;

                break;
            }
        }
    }

    /// <summary>
    /// Walks t forward in 0.001 increments until the straight-line distance from the start point
    /// reaches delta, then interpolates between the last two samples. For example, with delta 1, a
    /// previous sample 0.98 away and a next one 1.01 away, the fraction is 0.02 / 0.03 ≈ 0.67. A
    /// zero or negative delta returns t, because Lerp clamps its fraction to 0.
    /// </summary>
    private float MoveForward(float t, float delta)
    {
        Vector3 worldPos = GetPositionAlongSpline(t);

        float oldSize = 0;
        float oldPosition = t;

        while (t < length * 2)
        {
            t += 0.001f;

            Vector3 point = GetPositionAlongSpline(t);

            float size = Vector3.Distance(worldPos, point);

            if (size >= delta)
            {
                return Mathf.Lerp(oldPosition, t, (delta - oldSize) / (size - oldSize));
            }

            oldSize = size;
            oldPosition = t;
        }

        // If no sample is far enough within two lengths, the search returns t minus one length.
        return t - length;
    }

    private float MoveBack(float t, float delta)
    {
        Vector3 worldPos = GetPositionAlongSpline(t);

        float oldSize = 0;
        float oldPosition = t;

        while (t > -length)
        {
            t -= 0.001f;

            Vector3 point = GetPositionAlongSpline(t);

            float size = Vector3.Distance(worldPos, point);

            if (size >= delta)
            {
                return Mathf.Lerp(oldPosition, t, (delta - oldSize) / (size - oldSize));
            }

            oldSize = size;
            oldPosition = t;
        }

        // The backward search falls back to 0 when no sample reaches delta.
        return 0;
    }

    private void UpdatePieceTransform(Transform pieceTransform, float distance, float halfLength)
    {
        // The heading comes from the chord between points halfLength behind and ahead, which
        // smooths turns. The piece is then lowered 0.3 along its own up.
        pieceTransform.rotation = Quaternion.LookRotation(GetPositionAlongSpline(distance + halfLength) - GetPositionAlongSpline(distance - halfLength), Vector3.up);

        pieceTransform.position = GetPositionAlongSpline(distance) - pieceTransform.up * 0.3f;
    }

    private Vector3 GetPositionAlongSpline(float distance)
    {
        // Only one length is added or removed, so a distance must lie within one lap of [0,
        // length).
        if (distance >= length)
        {
            distance -= length;
        }
        else if (distance < 0)
        {
            distance += length;
        }

        float percentage = distance / length;

        return spline.GetPoint(percentage);
    }
}
