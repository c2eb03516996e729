/*
 * Tilts the object around its local Z axis in proportion to horizontal movement each frame. When
 * it stops, the tilt swings back and forth as a damped cosine and then springs back to zero.
 */
using UnityEngine;

/// <summary>
/// Attach to an object and it will wobble it when moved.
/// </summary>

public class TiltObject : MonoBehaviour
{
	public float DegreesDeltaPos = 120f;
	public float CosStrength = 0.1f;
	public float LerpStrength = 4f;
	public float MaxAngle = 45f;

	Vector3 mLastPos;
	Transform mTrans;
	float mAngle;
    private float _maxAngle;
    private float _h;
    private float _time;

	void OnEnable()
	{
		mTrans = transform;
		mLastPos = mTrans.position;
	    _h = 1;
	}

	void OnDisable ()
	{
		mTrans.localRotation = Quaternion.Euler(0f, 0f, 0f);
	}

	void Update ()
	{
		Vector3 delta = mTrans.position - mLastPos;
		mLastPos = mTrans.position;

		if (delta.magnitude <= 0.005f)
		{
            if (Mathf.Abs(mAngle) > 0.1f)
            {
                _time += Time.deltaTime;
                // The swing reuses the last tilt reached while moving as its amplitude, and _h
                // shrinks it toward zero. For example, with a last tilt of 20 and CosStrength 0.1,
                // the angle passes 20·cos(_time/0.1)·_h.
                mAngle = _maxAngle*Mathf.Cos(_time/CosStrength)*_h;
                _h = Mathf.Lerp(_h, 0, Time.deltaTime*4f);
            }
		    else
		    {
		        mAngle = NGUIMath.SpringLerp(mAngle, 0f, 1f, Time.deltaTime);
		    }
		}
		else
		{
            _h = 1;
            _time = 0;
			// For example, with DegreesDeltaPos 120, a frame moving 0.1 units to the right adds 12
			// degrees, capped at ±MaxAngle before the spring pulls it back.
			mAngle += delta.x * DegreesDeltaPos;
			if (Mathf.Abs(mAngle) > MaxAngle) mAngle = MaxAngle * Mathf.Sign(mAngle);
            _maxAngle = mAngle;
			mAngle = NGUIMath.SpringLerp(mAngle, 0f, LerpStrength, Time.deltaTime);
		}
		mTrans.localRotation = Quaternion.Euler(0f, 0f, -mAngle);
	}
}
