/*
 * A Gaussian mixture whose components each carry a full covariance matrix. The constructors size
 * the component array to the mixture count and fill it with Gaussians of the given dimension.
 */
using ShoNS.Array;

namespace Classifier
{
    public class FullCovarianceGmm : Gmm 
    {
        public FullCovarianceGmm()
            :base()
        {
        }

        public FullCovarianceGmm(int numMixtures, int numDimension)
            : base(numMixtures, numDimension)
        {
            // One component per mixture.
            gaussians = new FullCovarianceGaussian[numMixtures];
            for (int i = 0; i < numMixtures; i++)
                gaussians[i] = new FullCovarianceGaussian(numDimension);
        }

        public FullCovarianceGmm(int numMixtures, int numDimension, DoubleArray[] mean, DoubleArray[] covariance)
            : base(numMixtures, numDimension)
        {
            gaussians = new FullCovarianceGaussian[numMixtures];
            // The mean and covariance arrays must hold at least numMixtures entries, and entry i
            // sets component i.
            for (int i = 0; i < numMixtures; i++)
                gaussians[i] = new FullCovarianceGaussian(numDimension, mean[i], covariance[i]);
        }

    }
}
