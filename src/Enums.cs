/*
 * Two enumerations name covariance forms and optimization methods for selecting options.
 */
using ShoNS.Array;

namespace Classifier
{
    public enum GaussianType { SphericalCovariance, DiagonalCovariance, FullCovariance };
    public enum ShoOptimizationMethod { StochasticGradientDescent, L_BFGS };
}
