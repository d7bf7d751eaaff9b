// Replacement for MathNet "Iridium" (MathNet.Numerics.Complex, Fn, Transformations.ComplexFourierTransformation),
// which no registry serves: the members HVProfilerPro calls, handing the FFT on to the MathNet.Numerics package.
using MathNet.Numerics.IntegralTransforms;

namespace MathNet.Numerics
{
    public struct Complex
    {
        public double Real;
        public double Imag;

        public Complex(double real, double imag) { Real = real; Imag = imag; }

        public double ModulusSquared { get { return Real * Real + Imag * Imag; } }

        public static implicit operator Complex(double real) { return new Complex(real, 0); }
    }

    public static class Fn
    {
        /// <summary>The smallest power of two not below value.</summary>
        public static int CeilingToPowerOf2(int value)
        {
            int pot = 1;
            while (pot < value) pot <<= 1;
            return pot;
        }
    }
}

namespace MathNet.Numerics.Transformations
{
    public class ComplexFourierTransformation
    {
        /// <summary>Forward transform, in place.</summary>
        public void TransformForward(Complex[] samples)
        {
            System.Numerics.Complex[] work = new System.Numerics.Complex[samples.Length];
            for (int i = 0; i < samples.Length; i++) work[i] = new System.Numerics.Complex(samples[i].Real, samples[i].Imag);
            Fourier.Forward(work, FourierOptions.Default);
            for (int i = 0; i < samples.Length; i++) samples[i] = new Complex(work[i].Real, work[i].Imaginary);
        }
    }
}
