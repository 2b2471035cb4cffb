/*
 * Describes a closed stadium-shaped loop: two parallel straights of straightLength joined by two
 * semicircles of radius r. The loop is built once in Awake from three locators and stored in this
 * object's local space. CalcPosition and CalcRotation take a distance along the loop, wrapped into
 * 0 to length, and return a local point and a rotation about the loop's normal. GetPosition maps a
 * local point back to a distance, so callers pass and receive local-space values.
 */
using UnityEngine;

public class LozengePath : MonoBehaviour {
    public UnityEngine.Transform m_locatorTopLeft, m_locatorTopRight, m_locatorBottom;
    public float m_speed = 3;
    public bool m_drawPathDebug;

    public float length { get; private set; }

    private UnityEngine.Vector3 straightDirection, downDirection, c0, c1;
    private float r, straightLength;
    void UpdatePath()
    {
        // Without two distinct top locators, the loop falls back to a straight of 10 along world x
        // from this object, with radius 1, giving a length of 20 + 2π ≈ 26.28.
        if(!m_locatorTopLeft || !m_locatorTopRight || m_locatorTopRight == m_locatorTopLeft)
        {
            straightLength = 10;
            straightDirection = UnityEngine.Vector3.right;
            downDirection = UnityEngine.Vector3.down;
            r = 1;
            c0 = transform.position;
            c1 = c0 + straightDirection * straightLength;
            length = straightLength * 2 + UnityEngine.Mathf.PI * 2 * r;
        }
        else
        {
            // If there is no bottom locator, TopRight is used. The cross product below is then
            // zero, so downDirection and r become zero and the loop lies flat on the straight.
            // This is why the calculation methods test r == 0.
            UnityEngine.Vector3 pointDown = (m_locatorBottom ? m_locatorBottom.position : m_locatorTopRight.position);

            UnityEngine.Vector3 straight = (m_locatorTopRight.position - m_locatorTopLeft.position);
            // The normal is perpendicular to the plane of the three locators. downDirection lies
            // in that plane, perpendicular to the straight, on the bottom locator's side.
            UnityEngine.Vector3 normal = UnityEngine.Vector3.Cross(straight, pointDown - m_locatorTopLeft.position).normalized;
            downDirection = UnityEngine.Vector3.Cross(normal, straight).normalized;

            // For example, top-left (0,0,0), top-right (4,0,0) and bottom (2,-2,0) give
            // downDirection (0,-1,0) and pointH 2. This places the centres at (0,-1,0) and
            // (4,-1,0) with r 1, so length is 8 + 2π ≈ 14.28.
            float pointH = UnityEngine.Vector3.Dot(downDirection, pointDown - m_locatorTopLeft.position);
            UnityEngine.Vector3 toBottom = downDirection * pointH;

            c0 = m_locatorTopLeft.position + toBottom / 2;
            c1 = m_locatorTopRight.position + toBottom / 2;

            r = UnityEngine.Mathf.Abs(pointH / 2);
            straightLength = straight.magnitude;
            straightDirection = straight / straightLength;

            length = straightLength * 2 + UnityEngine.Mathf.PI * 2 * r;
        }

        // Converting to local space makes the loop follow this transform. straightLength, r and
        // length stay as measured in world space.
        UnityEngine.Matrix4x4 worldToLocal = transform.worldToLocalMatrix;

        c0 = worldToLocal.MultiplyPoint(c0);
        c1 = worldToLocal.MultiplyPoint(c1);
        straightDirection = worldToLocal.MultiplyVector(straightDirection);
        downDirection = worldToLocal.MultiplyVector(downDirection);
    }

    public float GetPosition(UnityEngine.Vector3 v)
    {
        UnityEngine.Vector3 dv = v - c0;
        // x is measured along the straight from the left centre and y downward from the centre
        // line. x < 0 selects the left arc and x > straightLength the right arc. Otherwise,
        // negative y selects the top straight and positive y the bottom straight, which is
        // measured backward. In the example, local (2,-2,0) gives 8 + π - 2 ≈ 9.14.
        float x = UnityEngine.Vector3.Dot(dv, straightDirection), y = UnityEngine.Vector3.Dot(dv, downDirection);

        if(x < 0)
            return length - UnityEngine.Mathf.Atan2(-x, -y) * r;
        if(x > straightLength)
            return straightLength + UnityEngine.Mathf.Atan2(x - straightLength, -y) * r;
        if(y < 0)
            return x;
        return straightLength * 2 + UnityEngine.Mathf.PI * r - x;
    }

    void Awake()
    {
        UpdatePath();
    }

    public UnityEngine.Vector3 CalcPosition(float pos)
    {
        // Wraps by whole loop lengths. For example, -1 becomes 13.28 when length is 14.28. A value
        // exactly equal to length is not wrapped, and the last branch returns the top-left point,
        // the same as 0.
        if(pos < 0 || pos > length)
            pos -= UnityEngine.Mathf.Floor(pos / length) * length;

        // The loop starts at the top-left point (c0 - downDirection * r). It runs along the top
        // straight, round the right semicircle about c1, back along the bottom straight, then
        // round the left semicircle about c0.
        if(pos < straightLength)
            return c0 - downDirection * r + straightDirection * pos;
        if(pos < straightLength + UnityEngine.Mathf.PI * r)
        {
            float angle = (pos - straightLength) / r;
            return c1 + straightDirection * (UnityEngine.Mathf.Sin(angle) * r) - downDirection * (UnityEngine.Mathf.Cos(angle) * r);
        }
        // The r == 0 test keeps the last branch from dividing by zero when a flat loop is asked
        // for exactly length.
        if(pos < length - UnityEngine.Mathf.PI * r || r == 0)
            return c0 + downDirection * r + straightDirection * (length - UnityEngine.Mathf.PI * r - pos);
        else
        {
            float angle = (length - pos) / r;
            return c0 - straightDirection * (UnityEngine.Mathf.Sin(angle) * r) - downDirection * (UnityEngine.Mathf.Cos(angle) * r);
        }
    }

    public UnityEngine.Quaternion CalcRotation(float pos)
    {
        // Rotations are about cross(down, straight). The top straight has none and the bottom
        // straight is turned 180 degrees. The right arc goes from 0 to -180 degrees, so a quarter
        // of the way round gives -90. The left arc runs from 180 back to 0.
        UnityEngine.Vector3 axis = UnityEngine.Vector3.Cross(downDirection, straightDirection);

        if(pos < 0 || pos > length)
            pos -= UnityEngine.Mathf.Floor(pos / length) * length;

        if(pos < straightLength)
            return UnityEngine.Quaternion.identity;
        if(pos < straightLength + UnityEngine.Mathf.PI * r)
        {
            float angle = (pos - straightLength) / r;
            return UnityEngine.Quaternion.AngleAxis(-angle * UnityEngine.Mathf.Rad2Deg, axis);
        }
        if(pos < length - UnityEngine.Mathf.PI * r || r == 0)
            return UnityEngine.Quaternion.AngleAxis(180, axis);
        else
        {
            float angle = (length - pos) / r;
            return UnityEngine.Quaternion.AngleAxis(angle * UnityEngine.Mathf.Rad2Deg, axis);
        }
    }
}
