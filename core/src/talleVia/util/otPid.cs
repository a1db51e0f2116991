/*
 * Computes a PID controller output from an error and a measured position, keeping the running
 * error sum and the previous position between calls, so each instance serves one control loop.
 */
using core.talleVia;
using core.talleVia.prideDexs;

namespace core.talleVia.util
{
    internal class otPid : otObject
    {
        protected double mImax;
        protected double mImin;

        protected double mIstate;
        protected double mDstate;

        protected double mPgain;
        protected double mIgain;
        protected double mDgain;

        protected bool mInit;

        public otPid(double p, double i, double d, double iMin, double iMax)
        {

            mPgain = p;
            mIgain = i;
            mDgain = d;

            mImax = iMax;
            mImin = iMin;

            mIstate = 0.0;
            mDstate = 0.0;

            mInit = false;

        }

        public virtual double UpdatePid(double error, double position)
        {
            double iTerm = 0, dTerm = 0;

            // On the first call the current position stands in as the previous one, so the
            // derivative term starts at zero rather than measuring a jump from 0.
            if (!mInit)
            {
                mDstate = position;
                mInit = true;
            }

            double pTerm = mPgain * error;

            mIstate += error;

            // The clamp bounds the raw error sum before mIgain scales it, not the resulting
            // integral term.
            if (mIstate > mImax)
            {
                mIstate = mImax;
            }
            else if (mIstate < mImin)
            {
                mIstate = mImin;
            }

            iTerm = mIgain * mIstate;
            dTerm = mDgain * (position - mDstate);
            mDstate = position;
            // The derivative is taken on position rather than on error and is subtracted. Example
            // with p=2, i=0.5, d=1 on a first call with error 3 and position 10: 6 + 1.5 - 0 =
            // 7.5.
            return pTerm + iTerm - dTerm;
        }
    }
}
