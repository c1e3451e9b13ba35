/*
 * Maps progress p in [0, 1] through a cubic Bezier easing curve from (0,0) to (1,1) with control
 * points (mX1, mY1) and (mX2, mY2). ease solves x(t) = p for the curve parameter t and returns
 * y(t). The constructor stores x at 11 values of t spaced 0.1 apart, and getTForX uses that table
 * to bracket p and interpolate a first guess, which Newton-Raphson or bisection then refines.
 * Control points on the diagonal make the curve y = x, and the table is not filled.
 */
using System;

namespace velleza.tween
{
    public class CubicBezier
    {
        public float mX1;
        public float mY1;
        public float mX2;
        public float mY2;

        private const int NEWTON_ITERATIONS = 4;
        private const float NEWTON_MIN_SLOPE = 0.001f;
        private const float SUBDIVISION_PRECISION = 0.0000001f;
        private const int SUBDIVISION_MAX_ITERATIONS = 10;

        private const int kSplineTableSize = 11;

        private float kSampleStepSize;
        private float[] sampleValues;

        public CubicBezier(float mX1, float mY1, float mX2, float mY2)
        {
            this.mX1 = mX1;
            this.mY1 = mY1;
            this.mX2 = mX2;
            this.mY2 = mY2;

            this.kSampleStepSize = 1.0f / (float)(kSplineTableSize - 1);

            if (!(mX1 >= 0 && mX1 <= 1 && mX2 >= 0 && mX2 <= 1))
            {
                throw new Exception("bezier x values must be in [0, 1] range");
            }

            this.sampleValues = new float[kSplineTableSize];

            if (mX1 != mY1 || mX2 != mY2)
            {
                for (int i = 0; i < kSplineTableSize; ++i)
                {
                    sampleValues[i] = calcBezier(i * this.kSampleStepSize, mX1, mX2);
                }
            }
        }

        public float ease(float p)
        {
            float value = 0;
            // Exact 0 and 1 are returned directly, so the endpoints carry no solver error.
            if (mX1 == mY1 && mX2 == mY2)
            {
                value = p;
            }
            else if (p == 0)
            {
                value = 0;
            }
            else if (p == 1)
            {
                value = 1;
            }
            else
            {
                value = calcBezier(getTForX(p), mY1, mY2);
            }
            return value;
        }

        private float calcBezier(float aT, float aA1, float aA2)
        {
            // Horner form of A*t^3 + B*t^2 + C*t; for control values 0.25 and 0.75, A = -0.5, B =
            // 0.75, C = 0.75, and t = 0.5 gives ((-0.25 + 0.75) * 0.5 + 0.75) * 0.5 = 0.5.
            return ((this.fA(aA1, aA2) * aT + this.fB(aA1, aA2)) * aT + this.fC(aA1)) * aT;
        }

        private float getSlope(float aT, float aA1, float aA2)
        {
            return 3.0f * this.fA(aA1, aA2) * aT * aT + 2.0f * this.fB(aA1, aA2) * aT + this.fC(aA1);
        }

        private float fA(float aA1, float aA2)
        {
            return 1.0f - 3.0f * aA2 + 3.0f * aA1;
        }

        private float fB(float aA1, float aA2)
        {
            return 3.0f * aA2 - 6.0f * aA1;
        }

        private float fC(float aA1)
        {
            return 3.0f * aA1;
        }

        private float getTForX(float aX)
        {
            float intervalStart = 0.0f;
            int currentSample = 1;
            // Walks samples 1 to 9 while they stay at or below aX, and the decrement then names
            // the left sample of the bracketing interval; if x(0.3) = 0.32 and x(0.4) = 0.41, aX =
            // 0.35 stops at index 4, steps back to 3, and the guess is 0.3 + (0.03 / 0.09) * 0.1,
            // about 0.333.
            for (int lastSample = SUBDIVISION_MAX_ITERATIONS; currentSample != lastSample && this.sampleValues[currentSample] <= aX; ++currentSample)
            {
                intervalStart += this.kSampleStepSize;
            }
            --currentSample;

            float dist = (aX - this.sampleValues[currentSample]) / (this.sampleValues[currentSample + 1] - this.sampleValues[currentSample]);
            float guessForT = intervalStart + dist * this.kSampleStepSize;

            float retVal = 0;
            float slope = getSlope(guessForT, mX1, mX2);
            // Newton is used only when the slope is at least 0.001; a zero slope keeps the guess,
            // and any other slope falls back to bisecting the bracketing interval.
            if (slope >= NEWTON_MIN_SLOPE)
            {
                retVal = newtonRaphsonIterate(aX, guessForT, mX1, mX2);
            }
            else if (slope == 0.0f)
            {
                retVal = guessForT;
            }
            else
            {
                retVal = binarySubdivide(aX, intervalStart, intervalStart + this.kSampleStepSize, mX1, mX2);
            }

            return retVal;
        }

        private float binarySubdivide(float aX, float aA, float aB, float mX1, float mX2)
        {
            float currentX = 0;
            float currentT = 0;
            int i = 0;

            do
            {
                currentT = aA + (aB - aA) * 0.5f;
                currentX = calcBezier(currentT, mX1, mX2) - aX;

                // Keeps the half whose ends still straddle aX, stopping once x is within 1e-7 of
                // aX or after 10 steps.
                if (currentX > 0)
                {
                    aB = currentT;
                }
                else
                {
                    aA = currentT;
                }
            } while (Math.Abs(currentX) > SUBDIVISION_PRECISION && ++i < SUBDIVISION_MAX_ITERATIONS);

            return currentT;
        }

        private float newtonRaphsonIterate(float aX, float aGuessT, float mX1, float mX2)
        {
            // Each step applies t -= (x(t) - aX) / x'(t), at most four times, and stops early if
            // the slope reaches zero.
            for (int i = 0; i < NEWTON_ITERATIONS; i++)
            {
                float currentSlope = this.getSlope(aGuessT, mX1, mX2);
                if (currentSlope == 0.0f)
                {
                    return aGuessT;
                }
                float currentX = this.calcBezier(aGuessT, mX1, mX2) - aX;
                aGuessT -= currentX / currentSlope;
            }
            return aGuessT;
        }
    }
}
