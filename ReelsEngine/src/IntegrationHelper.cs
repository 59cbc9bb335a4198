/*
 * Numerically integrates the Y value of a velocity interpolation and caches the sum per
 * interpolator and step size. Integrating steps the interpolator until IsDone, so the interpolator
 * is used up. A repeated call with an equal pair returns the cached number without stepping again.
 */
using System;
using System.Collections.Generic;
using ReelsEngine.Components;

namespace ReelsEngine
{
    class InterpolationPair : IEquatable<InterpolationPair>
    {
        public VelocityInterpolation Interpolator;
        public float Step;

        public InterpolationPair(VelocityInterpolation interpolator, float step)
        {
            Interpolator = interpolator;
            Step = step;
        }

        public bool Equals(InterpolationPair obj)
        {
            return obj != null && Interpolator.Equals(obj.Interpolator) && Step == obj.Step;
        }

        public override bool Equals(object obj)
        {
            return Equals(obj as InterpolationPair);
        }

        public override int GetHashCode()
        {
            // A step of 0.5 contributes 5000 to the low bits, which are OR-ed with the
            // interpolator hash shifted left by 4.
            return  Interpolator.GetHashCode() << 4 | (int)(Step * 10000);
        }
    }

    public class IntegrationHelper
    {
        #region Properties
        private Dictionary<InterpolationPair, float> integrationCache;
        #endregion

        public IntegrationHelper()
        {
            integrationCache = new Dictionary<InterpolationPair, float>();
        }

        public float Integrate(VelocityInterpolation interpolator, float step)
        {
            float result;

            var pair = new InterpolationPair(interpolator, step);
            if (!integrationCache.TryGetValue(pair, out result))
            {
                result = IntegrateInternal(interpolator, step);
                integrationCache.Add(pair, result);
            }

            return result;
        }

        private float IntegrateInternal(VelocityInterpolation interpolator, float step)
        {
            float result = 0;

            while (!interpolator.IsDone)
            {
                interpolator.Step(step);
                // Sums Y after each step, then scales the total by the step: Y values 2 and 4 with
                // step 0.5 give (2 + 4) * 0.5 = 3.
                result += interpolator.Value.Y;
            }

            return result * step;
        }
    }
}
