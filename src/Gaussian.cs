/*
 * Models Gaussian distributions through an abstract base. The base holds the mean, the dimension,
 * a seeded random generator and a variance floor. A spherical subclass implements the model with a
 * single variance shared by every dimension. It scores points by log density and draws samples two
 * coordinates at a time. Its Train computes a class's mean and variance from dense or sparse
 * continuous sets and merges each batch into what earlier calls learned, weighted by sample
 * counts.
 */
using System;
using System.Collections.Generic;
using ShoNS.Array;
using System.Diagnostics;
using L1LR;

namespace Classifier
{
    public abstract class Gaussian
    {
        protected DoubleArray mean;
        protected GaussianType type;

        public abstract double LogLikelihood(DoubleArray x, bool fIncludePi);
        public abstract void Train(DataSet dataSet, object classNum);
        public abstract ShoNS.Array.DoubleArray GetSample();

        internal int numDimension = 0;

        public Gaussian()
        { }

        public Gaussian(int dimension)
        {
            numDimension = dimension;
            mean = new DoubleArray(dimension);
        }

        public Gaussian(int dimension, DoubleArray mean)
        {
            numDimension = dimension;
            this.mean = mean;
        }
        public int NumDimension { get { return numDimension; } }


        protected int numTrainingExamples = 0;
        /// <summary>
        /// The fixed seed gives every instance the same random sequence, so samples repeat from run
        /// to run.
        /// </summary>
        protected Random rand = new Random(123456);

        /// <summary>
        /// The lower bound that Train applies to the variance, so the log density never divides by
        /// zero.
        /// </summary>
        protected double minCovarianceValue = 0.00001;
    }

    public class SphericalCovarianceGaussian : Gaussian
    {
        private double variance;
        private double prevCorrelation;

        public SphericalCovarianceGaussian()
        {
            type = GaussianType.SphericalCovariance;
            // Default unit variance. With the zero mean from the dimension constructor, this is
            // the standard normal.
            this.variance = 1.0;
            prevCorrelation = 0;
        }

        public SphericalCovarianceGaussian(int dimension)
            : base(dimension)
        {
            type = GaussianType.SphericalCovariance;
            this.variance = 1.0;
            this.prevCorrelation = 0;
        }

        public SphericalCovarianceGaussian(int dimension, DoubleArray mean, double variance)
            : base(dimension, mean)
        {
            type = GaussianType.SphericalCovariance;
            this.variance = variance;
            this.prevCorrelation = 0;
        }

        /// <summary>
        /// Log density of x under N(mean, variance * I), whose determinant is variance to the power
        /// of the dimension. Variance 2 and a squared distance of 12 give l1 = -0.5/2*12 = -3.
        /// </summary>
        public override double LogLikelihood(DoubleArray x, bool fIncludePi)
        {
            DoubleArray mdiff = x.Sub(mean);
            double v2 = System.Math.Pow(variance, this.numDimension);
            double l1 = -.5 / variance * mdiff.Dot(mdiff);
            double l2;   // See Bishop, 2003, p. 80, eq 2.43
            if (fIncludePi)
            {
                // When fIncludePi is false, the (2π)^(d/2) constant is left out. Values then
                // compare only between models of the same dimension.
                l2 = -System.Math.Log(System.Math.Sqrt(System.Math.Pow(2 * System.Math.PI, numDimension) * v2));
            }
            else
            {
                l2 = -System.Math.Log(System.Math.Sqrt(v2));
            }
            return (l1 + l2);
        }

        public override DoubleArray GetSample()
        {
            double Z1, Z2;
            DoubleArray sample = new DoubleArray(numDimension);
            // Fills two coordinates per pass. For an odd dimension, the last pass uses only Z1.
            for (int ii = 0; ii < numDimension; ii += 2)
            {
                double U1, U2, V1, V2;
                do
                {
                    U1 = rand.NextDouble();
                }
                while (U1 == 0);
                U2 = rand.NextDouble();
                Z1 = System.Math.Sqrt(-2 * System.Math.Log(U1)) * System.Math.Cos(2 * System.Math.PI * U2);
                Z2 = System.Math.Sqrt(-2 * System.Math.Log(U1)) * System.Math.Sin(2 * System.Math.PI * U2);
                // Rejection loop: keeps a point drawn uniformly in the square only if it falls
                // strictly inside the unit disc. U1 becomes its squared radius.
                do
                {
                    U1 = rand.NextDouble();
                    U2 = rand.NextDouble();
                    V1 = 2 * U1 - 1;
                    V2 = 2 * U2 - 1;
                    U1 = V1 * V1 + V2 * V2;
                }
                while (U1 >= 1);

                Z1 = System.Math.Sqrt(-2 * System.Math.Log(U1) / U1) * V1;
                Z2 = System.Math.Sqrt(-2 * System.Math.Log(U1) / U1) * V2;

                // Scales by the standard deviation, the square root of the variance, and shifts by
                // the mean.
                sample[ii] = mean[ii] + System.Math.Sqrt(variance) * Z1;
                if (ii + 1 < numDimension)
                    sample[ii + 1] = mean[ii + 1] + System.Math.Sqrt(variance) * Z2;
            }
            return (sample);
        }

        public override void Train(DataSet dataSet, object classNum)
        {
            object cn;
            // newMean holds per-coordinate sums for the class, and s holds the sum of squared
            // norms. Both are divided by the running total only when the batch is merged below.
            DoubleArray newMean = new DoubleArray(mean.Length);
            double s = 0;
            int numClassExamples = 0;
            if (dataSet is DenseContinuousDataSet)
            {
                DenseContinuousDataSet dSet = dataSet as DenseContinuousDataSet;
                for (int i = 0; i < dSet.DataObject.NumSamples; i++)
                {
                    DoubleArray dta;
                    dSet.GetDataSampleShallow(i, out dta, out cn);
                    if (cn.Equals(classNum))
                    {
                        numClassExamples++;
                        for (int j = 0; j < numDimension; j++)
                        {
                            newMean[j] += dta[j];
                            s += dta[j] * dta[j];
                        }
                    }
                }
            }
            else if (dataSet is SparseContinuousDataSet)
            {
                SparseContinuousDataSet dSet = dataSet as SparseContinuousDataSet;
                for (int i = 0; i < dSet.NumSamples; i++)
                {
                    IEnumerable<ArrayEntry<double>> dta;
                    dSet.GetDataSample(i, out dta, out cn);
                    if (cn.Equals(classNum))
                    {
                        numClassExamples++;
                        foreach (ArrayEntry<double> d in dta)
                        {
                            // Absent columns add 0, the same as a stored zero.
                            newMean[d.Col] += d.Val;
                            s += d.Val * d.Val;
                        }
                    }
                }
            }
            else
            {
                throw (new Exception("The method or operation is not implemented."));
            }
            // Merged with earlier batches as DiagonalCovarianceGaussian does; prevCorrelation is the
            // running mean of the squared norm. A batch with no sample and no earlier training
            // leaves the model as it is.
            int total = numTrainingExamples + numClassExamples;
            if (total > 0)
            {
                // Weights the old mean by its share of the samples. For example, 2 earlier samples
                // with mean 1 plus 2 new ones summing to 6 give 1·2/4 + 6/4 = 2.
                mean = mean.Mult((double)numTrainingExamples / total).Add(newMean.Div(total));
                prevCorrelation = (prevCorrelation * numTrainingExamples + s) / total;
                // The mean squared deviation from the mean, per coordinate, floored as the other
                // Gaussians floor theirs.
                variance = System.Math.Max((prevCorrelation - mean.Dot(mean)) / numDimension, minCovarianceValue);
                numTrainingExamples = total;
            }
        }

    }

}
