/*
 * Stores the given speed, treats 0.8 or more as maximum, and sends the display speed over 0.8, so
 * a speed of 0.4 shows as 0.5.
 */
using UnityEngine;

public abstract class SimplePowerGenerator : GeneratorBase
{
    protected const float cSpeedMax = 0.8f;

    protected float mSpeed;

    public override bool IsGeneratorMax()
    {
        return mSpeed >= cSpeedMax;
    }

    public override void UpdateSpeed(float speed)
    {
        mSpeed = speed;
        mDisplay.ApplyPower(mSpeed / cSpeedMax);
    }
}
