/*
 * Models one class's data as a Gaussian with independent dimensions, keeping a per-dimension
 * variance vector in place of a full matrix. Train scans a continuous data set for samples of one
 * target and accumulates their sums and sums of squares. It folds these into the running mean and
 * variance, weighted by the earlier example count, so repeated Train calls act as incremental
 * updates. LogLikelihood scores a point against the current mean and variances, and GetSample
 * draws a random point from them.
 */
#define DEBUG

using System;
using System.Collections.Generic;
using ShoNS.Array;
using ShoNS.MathFunc;

namespace Classifier
{
    /*
     * Uses the diagonal of the covariance.  It is suppose to be more stable.
     *
     */

    public class DiagonalCovarianceGaussian : Gaussian
    {
        /// <summary>
        /// Per-dimension variances; Train floors each one at minCovarianceValue.
        /// </summary>
        private DoubleArray covariance;
        /// <summary>
        /// Running mean of squared values over all trained examples. It is kept because covariance
        /// has the squared mean subtracted and the floor applied, so covariance cannot be rescaled
        /// for the next batch.
        /// </summary>
        private DoubleArray prevCorrelation;

        public DiagonalCovarianceGaussian()
        {
            type = GaussianType.DiagonalCovariance;
        }

        public DiagonalCovarianceGaussian(int dimension)
            : base(dimension)
        {
            type = GaussianType.DiagonalCovariance;
            covariance = new DoubleArray(dimension);
            prevCorrelation = new DoubleArray(dimension);
        }

        /// <summary>
        /// When the trained count is still zero, the first Train weights the given mean and
        /// prevCorrelation by zero and replaces both.
        /// </summary>
        public DiagonalCovarianceGaussian(int dimension, DoubleArray mean, DoubleArray covariance) :
            base(dimension, mean)
        {
            type = GaussianType.DiagonalCovariance;
            this.covariance = covariance;
            prevCorrelation = new DoubleArray(covariance.Length);
        }

        public override double LogLikelihood(DoubleArray x, bool fIncludePi)
        {
            DoubleArray zeroMeanX = x.Sub(mean); // vector
            // resultA ends as the product of the variances, which for a diagonal matrix is its
            // determinant.
            double resultA = 1;
            for (int i = 0; i < covariance.size1; i++)
            {
                resultA *= covariance[i];
            }

            DoubleArray resultB = zeroMeanX.ElementDiv(covariance);
            // Multiplying the difference by its element-wise scaled transpose yields the single
            // value sum of (x_i - mean_i)^2 / variance_i.
            resultB = zeroMeanX.Mult(resultB.Transpose());

            resultB = resultB.Mult(-0.5);
            double result = resultB[0];

            // Example with one dimension, variance 4 and x - mean = 2: the quadratic term is -0.5
            // * 4 / 4 = -0.5, and without pi the result is -0.5 - log 2, about -1.19.
            if (fIncludePi)
                result -= Math.Log(Math.Sqrt(Math.Pow(2 * Math.PI, numDimension) * resultA));
            else
                result -= Math.Log(Math.Sqrt(resultA));
            return result; // returns the log probability
        }

        public override DoubleArray GetSample()
        {
            double U1, U2, V1, V2, W;
            DoubleArray dblRet = new DoubleArray(numDimension);

            for (int i = 0; i < numDimension; i += 2)
            {
                do
                {
                    U1 = rand.NextDouble();
                } while (U1 == 0);

                U2 = rand.NextDouble();

                double gaussianValA = Math.Sqrt(-2 * Math.Log(U1)) * Math.Cos(2 * Math.PI * U2);
                double gaussianValB = Math.Sqrt(-2 * Math.Log(U1)) * Math.Sin(2 * Math.PI * U2);

                // Polar method: (V1, V2) is drawn uniformly from the square (-1,1)^2 until it
                // lands inside the unit circle, then scaled into two independent standard normal
                // values.
                do
                {

                    U1 = rand.NextDouble();
                    U2 = rand.NextDouble();

                    V1 = 2 * U1 - 1;
                    V2 = 2 * U2 - 1;
                    W = V1 * V1 + V2 * V2;
                } while (W >= 1);

                gaussianValA = Math.Sqrt((-2 * Math.Log(W)) / W) * V1;
                gaussianValB = Math.Sqrt((-2 * Math.Log(W)) / W) * V2;

                // Each pass fills two dimensions; for an odd dimension count the last pass uses
                // only the first value.
                dblRet[i] = mean[i] + Math.Sqrt(covariance[i]) * gaussianValA;
                if (i + 1 < numDimension)
                    dblRet[i + 1] = mean[i + 1] + Math.Sqrt(covariance[i + 1]) * gaussianValB;
            }

            return dblRet;
        }

        /*
         * We assume that covariance is diag.
         */
        public override void Train(DataSet dataSet, object classNum)
        {
            DoubleArray feature;
            object fTarget;

            DoubleArray newMean = new DoubleArray(mean.Length);
            DoubleArray newCovariance = new DoubleArray(covariance.size0, covariance.size1);

            int numExamples = 0;

            // Only samples whose target equals classNum add to the sums. The dense path reads
            // every dimension, while the sparse path reads only stored entries; both give the same
            // sums because absent entries are zero.
            if (dataSet is DenseContinuousDataSet)
            {
                DenseContinuousDataSet dsdataSet = dataSet as DenseContinuousDataSet;
                for (int i = 0; i < dsdataSet.DataObject.NumSamples; i++)
                {
                    dsdataSet.GetDataSampleShallow(i, out feature, out fTarget);
                    if (fTarget.Equals(classNum))
                    {
                        numExamples++;
                        for (int j = 0; j < numDimension; j++)
                        {
                            newMean[j] += feature[j];
                            newCovariance[j] += feature[j] * feature[j];
                        }
                    }
                }
            }
            else if (dataSet is SparseContinuousDataSet)
            {
                SparseContinuousDataSet sdataSet = dataSet as SparseContinuousDataSet;
                for (int i = 0; i < sdataSet.DataObject.NumSamples; i++)
                {
                    IEnumerable<ArrayEntry<double>> features;
                    sdataSet.GetDataSample(i, out features, out fTarget);
                    if (object.Equals(fTarget, classNum))
                    {
                        numExamples++;
                        foreach (ArrayEntry<double> entry in features)
                        {
                            newMean[entry.Col] += entry.Val;
                            newCovariance[entry.Col] += entry.Val * entry.Val;
                        }
                    }
                }
            }
            else
            {
                // Any data set that is neither dense nor sparse continuous is rejected here.
                throw new Exception("The method or operation is not implemented.");
            }
            // With no earlier and no new examples nothing changes. Example: 2 earlier examples
            // with mean 1 and mean square 2, plus new values 3 and 3 (sum 6, squares 18), give
            // mean 1*2/4 + 6/4 = 2 and mean square 2*2/4 + 18/4 = 5.5. The variance is then 5.5 -
            // 4 = 1.5.
            if (numTrainingExamples + numExamples > 0)
            {
                mean = mean.Mult((double)numTrainingExamples / (numTrainingExamples + numExamples));
                newMean = newMean.Div(numTrainingExamples + numExamples);
                mean = mean.Add(newMean);
                covariance = prevCorrelation.Mult((double)numTrainingExamples / (numTrainingExamples + numExamples));

                newCovariance = newCovariance.Div(numTrainingExamples + numExamples);
                covariance = covariance.Add(newCovariance);
                prevCorrelation = covariance.CopyDeep();
                covariance = covariance.Sub(mean.ElementMult(mean));
                // The floor keeps every variance at least minCovarianceValue, so the product and
                // divisions in LogLikelihood never meet a zero variance.
                for (int i = 0; i < newCovariance.Length; i++)
                {
                    if (covariance[i] < minCovarianceValue)
                        covariance[i] = minCovarianceValue;
                }
                numTrainingExamples += numExamples;
            }
        }
    }
}
