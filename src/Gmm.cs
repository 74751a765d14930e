/*
 * Holds a Gaussian mixture: one mixing coefficient and one Gaussian component per mixture, stored
 * in parallel arrays. The base constructor sets the coefficients to a uniform split, and each
 * subclass constructor then fills the component array with spherical- or diagonal-covariance
 * Gaussians. LogLikelihood combines the components' log-likelihoods into the log of the weighted
 * sum, and GetSample picks a component at random by coefficient and then asks that component for a
 * sample. The parameterless constructors leave the coefficients and components unset.
 */
using System;
using System.Linq;
using ShoNS.Array;

namespace Classifier
{
    public class Gmm
    {
        /// <summary>
        /// Mixing weight of each component, indexed the same way as the component array.
        /// </summary>
        internal DoubleArray       mixCoeffs;
        internal Gaussian[]        gaussians;
        internal int               numMixtures = 0;
        internal int               numDimension = 0;

        /// <summary>
        /// A fixed seed makes each new instance draw the same sequence of samples on every run.
        /// </summary>
        protected Random           rand = new Random(123456);

        public Gmm() {}
        public Gmm(int numMixtures, int numDimension)
        {
            this.numMixtures = numMixtures;
            this.numDimension = numDimension;
            // Uniform start, for example 4 mixtures gives 0.25 each.
            mixCoeffs = new DoubleArray(numMixtures);
            for (int i = 0; i < numMixtures; i++)
                mixCoeffs[i] = 1.0 / numMixtures;
        }

        public double EStep(DoubleArray x, DoubleArray resp)
        {
            double logprob = 0.0;
            int[] dims = x.Size;
            int numFeat = dims[0];
            int numSamp = dims[1];

            return logprob;
        }
        public void MStep(DoubleArray x, DoubleArray resp)
        {
            int[] dims = x.Size;
            int numFeat = dims[0];
            int numSamp = dims[1];
        }
        /// <summary>
        /// Returns log(sum over i of coeff_i * p_i(x)) by the log-sum-exp method, and passes
        /// includePiFlag unchanged to every component.
        /// </summary>
        public double LogLikelihood(DoubleArray x, bool includePiFlag)
        {
            var logLik = new DoubleArray(numMixtures);

            for (int i = 0; i < numMixtures; ++i)
                logLik[i] = gaussians[i].LogLikelihood(x, includePiFlag) + Math.Log(mixCoeffs[i]);

            // Subtracting the largest term before exponentiating keeps exp from underflowing. The
            // largest shifted term is exp(0) = 1, so sumExp is at least 1. Example: terms -1000
            // and -1001 shift to 0 and -1, sumExp = 1 + 0.368 = 1.368, and the result is -1000 +
            // 0.313 = -999.687.
            double max = logLik.Max();

            logLik = logLik.Sub(max);
            var sumExp = Math.Exp(logLik[0]);

            for (int i = 1; i < numMixtures; ++i)
                sumExp += Math.Exp(logLik[i]);
            
            return max + Math.Log(sumExp);
        }
        
        public void Train(DataSet dataSet, object classNum)
        {
            if (numMixtures == 1)
                gaussians[0].Train(dataSet, classNum);
        }
        public void EM(DataSet dataSet)
        {
            var x = new DoubleArray(3, 2);
        }
        /// <summary>
        /// Picks a component by walking the cumulative coefficients, which should sum to 1.
        /// Example: with [0.2, 0.5, 0.3] and a draw of 0.6, the running sums are 0.2 and then 0.7,
        /// so component 1 is chosen. A draw past the last running sum, when rounding leaves it below
        /// 1, takes the last component.
        /// </summary>
        public DoubleArray GetSample()
        {
            int mixNum = 0;
            // NextDouble lies in [0, 1).
            double value = rand.NextDouble();
            double pCoeff = 0;

            for (; mixNum < numMixtures - 1; ++mixNum) {
                pCoeff += mixCoeffs[mixNum];
                if (value < pCoeff)
                    break;
            }

            return gaussians[mixNum].GetSample();
        }
    }

    public class SphericalCovarianceGmm : Gmm
    {
        public SphericalCovarianceGmm() {}
        public SphericalCovarianceGmm(int numMixtures, int numDimension)
            : base(numMixtures, numDimension)
        {
            // Each component is created from the dimension only.
            gaussians = new SphericalCovarianceGaussian[numMixtures];
            for (int i = 0; i < numMixtures; i++)
                gaussians[i] = new SphericalCovarianceGaussian(numDimension);
        }
        public SphericalCovarianceGmm(int numMixtures, int numDimension,
            DoubleArray[] mean, DoubleArray variance)
            : base(numMixtures, numDimension)
        {
            // Component i takes mean[i] and the scalar variance[i], so both inputs need at least
            // numMixtures entries.
            gaussians = new SphericalCovarianceGaussian[numMixtures];
            for (int i = 0; i < numMixtures; i++)
                gaussians[i] = new SphericalCovarianceGaussian(numDimension,
                    mean[i],variance[i]);
        }
    }

    public class DiagonalCovarianceGmm : Gmm
    {
        public DiagonalCovarianceGmm() { }
        public DiagonalCovarianceGmm(int numMixtures, int numDimension) 
            : base(numMixtures, numDimension)
        {
            // Each component is created from the dimension only.
            gaussians = new DiagonalCovarianceGaussian[numMixtures];
            for (int i = 0; i < numMixtures; i++)
                gaussians[i] = new DiagonalCovarianceGaussian(numDimension);
        }
        public DiagonalCovarianceGmm(int numMixtures, int numDimension,
            DoubleArray[] mean, DoubleArray[] covariance)
            : base(numMixtures, numDimension)
        {
            // Component i takes mean[i] and covariance[i], so both arrays need at least
            // numMixtures entries.
            gaussians = new DiagonalCovarianceGaussian[numMixtures];
            for (int i = 0; i < numMixtures; i++)
                gaussians[i] = new DiagonalCovarianceGaussian(numDimension,
                    mean[i], covariance[i]);
        }
    }
}
