// Stand-in for the outside library ShoNS.MathFunc, written from the calls that the Classifier
// library makes; the decomposition and the normal draws are handed on to MathNet.Numerics.
using System;
using MathNet.Numerics.Distributions;
using MathNet.Numerics.LinearAlgebra.Factorization;
using ShoNS.Array;

namespace ShoNS.MathFunc
{
    /// <summary>
    /// Singular value decomposition m = U * D * V^T, D being the diagonal matrix of the singular
    /// values.
    /// </summary>
    public class SVD
    {
        public SVD(DoubleArray m)
        {
            Svd<double> svd = m.ToMatrix().Svd(true);
            U = DoubleArray.FromMatrix(svd.U);
            D = DoubleArray.FromMatrix(svd.W);
            V = DoubleArray.FromMatrix(svd.VT.Transpose());
        }

        public DoubleArray U { get; }

        public DoubleArray D { get; }

        public DoubleArray V { get; }
    }

    /// <summary>
    /// Draws from the standard normal distribution.
    /// </summary>
    public class GaussRand
    {
        Normal _normal = new Normal(0.0, 1.0);

        internal double Next()
        {
            return _normal.Sample();
        }
    }
}
