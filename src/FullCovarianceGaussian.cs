using System;
using System.Collections.Generic;
using ShoNS.Array;
using ShoNS.MathFunc;

namespace Classifier
{
    public class FullCovarianceGaussian : Gaussian
    {
        /// <summary>
        /// Full dimension-by-dimension covariance matrix.
        /// </summary>
        private DoubleArray covariance;
        /// <summary>
        /// Running E[x x^T] matrix across Train calls, blended with each new batch before the outer
        /// product of the mean is subtracted.
        /// </summary>
        private DoubleArray prevCorrelation;

        public FullCovarianceGaussian()
        {
            type = GaussianType.FullCovariance;
        }

        public FullCovarianceGaussian(int dimension)
            : base(dimension)
        {
            type = GaussianType.FullCovariance;
            covariance = new DoubleArray(dimension, dimension);
            prevCorrelation = new DoubleArray(dimension, dimension);
        }

        public FullCovarianceGaussian(int dimension, DoubleArray mean, DoubleArray covariance)
            : base(dimension, mean)
        {
            type = GaussianType.FullCovariance;
            this.covariance = covariance;
            prevCorrelation = new DoubleArray(covariance.size0, covariance.size1);
        }

        /// <summary>
        /// Log density of x under N(mean, covariance), found from the determinant and the inverse
        /// of the covariance; fIncludePi false drops the 2*pi constant.
        /// </summary>
        public override double LogLikelihood(DoubleArray x, bool fIncludePi)
        {
            // Local name hides the field; it holds x minus the model mean.
            DoubleArray mean = x.Sub(this.mean); // vector
            double resultA = covariance.Det(); // determinent of covariance
            DoubleArray resultB;
            // Handles both column (size1 == 1) and row input so that the quadratic form always
            // collapses to a 1x1 result.
            if (mean.size1 == 1)
            {
                resultB = mean.Transpose();
                resultB = resultB.Mult(covariance.Inv()); // find the inverse of the covariance
                resultB = resultB.Mult(mean); // vector
            }
            else
            {
                resultB = mean.Mult(covariance.Inv());
                resultB = resultB.Mult(mean.Transpose());
            }
            resultB = resultB.Mult(-0.5);
            double result = resultB[0];

            if (fIncludePi)
                result -= Math.Log(Math.Sqrt(Math.Pow(2 * Math.PI, numDimension) * resultA));
            else
                result -= Math.Log(Math.Sqrt(resultA));
            return result; // returns the log probability
        }

        /*
         * First we need to create a matrix denoted (covarianceSqrootDecomp)  such that covarianceSqrootDecomp*
         * covarianceSqrootDecomp^T = covariance.
         * This can be done with a Cholesky decomposition.
         * Then let v be a vector of numDimension independent gaussian random
         * variables with mean 0 and variance 1. Consider the random vector
         * (covarianceSqrootDecomp*v) + mean
         * sinch the expectated value of the product is the product of the
         * expectations, we have E[covarianceSqrootDecomp*v] + mean = mean.
         * Also, consider the second moment matrix. since v has independent
         * zero-men components
         * E[v dot v.Transpose()] = Identity
         * Hence E[((covarianceSqrootDecomp * v)+mean) dotT ((covarianceSqrootDecomp*v)+mean)];
         * = E[(covarianceSqrootDecomp*v)*(covarianceSqrootDecomp * v).Transpose()]+ E[((covarianceSqrootDecomp * v))]T * mean + mean* E[covarianceSqrootDecomp * v]+ mean mean.Transpose()
         * = (covarianceSqrootDecomp * covarianceSqrootDecomp.Transpose) + mean mean.Transpose() = covariance + mean mean.Transpose
         */
        public override DoubleArray GetSample()
        {
            // SVD stands in for the Cholesky factor described above. For a symmetric positive
            // semidefinite covariance, U*sqrt(D)*V^T is a symmetric square root, so its product
            // with its transpose gives back the covariance.
            SVD svd = new SVD(covariance);
            DoubleArray D = svd.D;
            for (int i = 0; i < D.Diagonal.Length; ++i)
            {
                D.Diagonal[i] = Math.Sqrt(D.Diagonal[i]);
            }
            DoubleArray covarianceSqrootDecomp = svd.U.Mult(D.Mult(svd.V.TransposeShallow()));
            DoubleArray gaussianValues = new DoubleArray(1, numDimension);
            GaussRand gaussRand = new GaussRand();
            // We are creating a row vector of size numDimension
            // and the filling it w/ random independen 0-mean gaussian values.
            gaussianValues.FillRand(gaussRand);
            // Row vector times the matrix root: since the root is symmetric, the sample has
            // covariance root^T*root = covariance.
            DoubleArray sample = gaussianValues.Mult(covarianceSqrootDecomp);
            for (int i = 0; i < sample.size0; i++)
            {
                for (int j = 0; j < sample.size1; j++)
                {
                    // Then, the above sample (after it has been transformed by covarianceSqrootDecomp)
                    // is translated by the mean to create a point that is centered where we want it.
                    sample[i, j] = sample[i, j] + mean[j];
                }
            }
            return sample;
        }

        /// <summary>
        /// Same incremental moment update as the diagonal model, but over the full outer product x
        /// x^T.
        /// </summary>
        public override void Train(DataSet dataSet, object classNum)
        {
            DoubleArray feature;
            object fTarget;

            DoubleArray newMean = new DoubleArray(mean.Length);
            DoubleArray newCovariance = new DoubleArray(covariance.size0, covariance.size1);

            int numExamples = 0;

            if (dataSet is DenseContinuousDataSet)
            {
                DenseContinuousDataSet dsdataSet = dataSet as DenseContinuousDataSet;
                for (int i = 0; i < dsdataSet.NumSamples; i++)
                {
                    dsdataSet.GetDataSampleShallow(i, out feature, out fTarget);
                    if (fTarget.Equals(classNum))
                    {
                        numExamples++;
                        for (int j = 0; j < numDimension; j++)
                        {
                            newMean[j] += feature[j];
                            // O(d^2) work per matching sample.
                            for (int k = 0; k < numDimension; k++) 
                            {
                                newCovariance[j, k] += feature[j] * feature[k];

                            }
                        }
                    }
                }
            }
            else if (dataSet is SparseContinuousDataSet)
            {
                SparseContinuousDataSet sdataSet = dataSet as SparseContinuousDataSet;
                SparseContinuousDataObject soDataObject;
                for (int i = 0; i < sdataSet.NumSamples; i++)
                {
                    IEnumerable<ArrayEntry<double>> features;
                    sdataSet.GetDataSample(i, out features, out fTarget);
                    soDataObject = sdataSet.DataObject as SparseContinuousDataObject;
                    // Unlike the diagonal model, this calls Equals on fTarget, so a null target
                    // throws here.
                    if (fTarget.Equals(classNum))
                    {
                        numExamples++;
                        foreach (ArrayEntry<double> entry in features)
                        {
                            newMean[entry.Col] += entry.Val;
                            for (int j = 0; j < numDimension; j++)
                            {
                                // Only the row of each nonzero entry is filled through the sparse
                                // loop, but the other factor is read densely through GetDataValue,
                                // so every pair that has one nonzero factor is summed once.
                                newCovariance[entry.Col, j] += entry.Val * soDataObject.GetDataValue(i, j);
                            }
                        }
                    }
                }
            }
            else
            {
                throw new Exception("The method or operation is not implemented.");
            }
            if (numTrainingExamples + numExamples > 0)
            {
                mean = mean.Mult((double)numTrainingExamples / (numTrainingExamples + numExamples));
                newMean = newMean.Div(numTrainingExamples + numExamples);
                mean = mean.Add(newMean);
                covariance = prevCorrelation.Mult((double)numTrainingExamples / (numTrainingExamples + numExamples));
                newCovariance = newCovariance.Div(numTrainingExamples + numExamples);
                covariance = covariance.Add(newCovariance);
                // Stores raw second moments before centering so that the next Train call can
                // weight them by sample count.
                prevCorrelation = covariance.CopyDeep();
                for (int i = 0; i < numDimension; i++)
                {
                    for (int j = 0; j < numDimension; j++)
                    {
                        covariance[i, j] = covariance[i, j] - (mean[i] * mean[j]);
                    }
                }
                // Only the diagonal is floored; off-diagonal terms can still leave the matrix
                // singular or not positive definite, in which case Det or Inv fails or gives NaN.
                for (int i = 0; i < covariance.size0; i++)
                {
                    if (covariance[i, i] < minCovarianceValue)
                        covariance[i, i] = minCovarianceValue;
                }
                numTrainingExamples += numExamples;
            }
        }
    }
}
