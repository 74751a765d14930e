/*
 * Compares the spherical, diagonal and full covariance Gaussians, and a two component full
 * covariance mixture, with a two dimensional normal log density computed by hand. It checks their
 * log likelihoods, the average of their samples, and the mean and covariance they learn from one
 * class of a data set. Every exact value comes from LogDensity, so its formula is the reference
 * for all of them.
 */
using System;
using System.Linq;
using Classifier;
using ShoNS.Array;
using Xunit;
using static Classifier.Tests.TestData;

namespace Classifier.Tests
{
    public class GaussianTests
    {
        /// <summary>
        /// The log density of the 2-D normal N(mean, cov) at x, worked out by hand.
        /// </summary>
        static double LogDensity(double[] x, double[] mean, double[,] cov)
        {
            // The determinant of the 2 by 2 covariance. For Full it is 2·1 − 0.6·0.6 = 1.64.
            double det = cov[0, 0] * cov[1, 1] - cov[0, 1] * cov[1, 0];
            double d0 = x[0] - mean[0], d1 = x[1] - mean[1];
            // d·Σ⁻¹·d written out with the 2 by 2 inverse [[c11, −c01], [−c10, c00]] / det. For X
            // and Mean, d = (−0.5, 0.75), which gives (0.25 + 0.45 + 1.125) / 1.64 ≈ 1.113.
            double quadratic = (cov[1, 1] * d0 * d0 - (cov[0, 1] + cov[1, 0]) * d0 * d1 + cov[0, 0] * d1 * d1) / det;
            // In two dimensions the normalising term (d/2)·log 2π is exactly log 2π.
            return -0.5 * quadratic - Math.Log(2 * Math.PI) - 0.5 * Math.Log(det);
        }

        static readonly double[] X = { 0.5, -0.25 };
        static readonly double[] Mean = { 1.0, -1.0 };
        static readonly double[] OtherMean = { -2.0, 3.0 };
        static readonly double[,] Full = { { 2.0, 0.6 }, { 0.6, 1.0 } };

        static FullCovarianceGmm TwoComponentGmm()
        {
            // Two components, with the second one's covariance being diag(1, 3).
            return new FullCovarianceGmm(2, 2, new[] { Row(Mean), Row(OtherMean) },
                new[] { Dense(Full), Dense(new double[,] { { 1.0, 0.0 }, { 0.0, 3.0 } }) });
        }

        [Fact]
        public void LogLikelihoodIsTheLogDensity()
        {
            Gaussian spherical = new SphericalCovarianceGaussian(2, Row(Mean), 2.0);
            Gaussian diagonal = new DiagonalCovarianceGaussian(2, Row(Mean), Row(2.0, 0.5));
            Gaussian full = new FullCovarianceGaussian(2, Row(Mean), Dense(Full));

            // The spherical constructor's scalar is compared as a variance shared by both axes,
            // and the diagonal row as per-axis variances.
            Assert.Equal(LogDensity(X, Mean, new double[,] { { 2, 0 }, { 0, 2 } }), spherical.LogLikelihood(Row(X), true), 1e-9);
            Assert.Equal(LogDensity(X, Mean, new double[,] { { 2, 0 }, { 0, 0.5 } }), diagonal.LogLikelihood(Row(X), true), 1e-9);
            Assert.Equal(LogDensity(X, Mean, Full), full.LogLikelihood(Row(X), true), 1e-9);
            // without pi, only the 2 pi term is dropped
            foreach (Gaussian gaussian in new[] { spherical, diagonal, full })
                Assert.Equal(gaussian.LogLikelihood(Row(X), true) + Math.Log(2 * Math.PI), gaussian.LogLikelihood(Row(X), false), 1e-9);

            // The expected mixture value gives each component a weight of 0.5.
            double mixture = Math.Log(0.5 * Math.Exp(LogDensity(X, Mean, Full)) + 0.5 * Math.Exp(LogDensity(X, OtherMean, new double[,] { { 1, 0 }, { 0, 3 } })));
            Assert.Equal(mixture, TwoComponentGmm().LogLikelihood(Row(X), true), 1e-9);
        }

        static void AssertSampleMean(Func<DoubleArray> getSample, double[] mean)
        {
            double[] sum = new double[2];
            // The mean of 10000 draws has to fall within 0.15 of the target on each axis.
            const int draws = 10000;
            for (int n = 0; n < draws; n++)
            {
                DoubleArray sample = getSample();
                for (int j = 0; j < 2; j++)
                    sum[j] += sample[j];
            }
            for (int j = 0; j < 2; j++)
                Assert.Equal(mean[j], sum[j] / draws, 0.15);
        }

        [Fact]
        public void SamplesAverageToTheMean()
        {
            AssertSampleMean(new SphericalCovarianceGaussian(2, Row(Mean), 2.0).GetSample, Mean);
            AssertSampleMean(new DiagonalCovarianceGaussian(2, Row(Mean), Row(2.0, 0.5)).GetSample, Mean);
            AssertSampleMean(new FullCovarianceGaussian(2, Row(Mean), Dense(Full)).GetSample, Mean);
            // The two components are weighted equally, so the expected mean is their midpoint,
            // (−0.5, 1.0).
            AssertSampleMean(TwoComponentGmm().GetSample, new[] { (Mean[0] + OtherMean[0]) / 2, (Mean[1] + OtherMean[1]) / 2 });
        }

        [Fact]
        public void TrainingKeepsTheMeanAndCovarianceOfTheClass()
        {
            // class 1 (boxed apart from the label asked for) is every other row of SeparablePoints
            DenseContinuousDataSet set = DenseContinuousSet(2);
            double[,] points = SeparablePoints(2);
            double[][] rows = Enumerable.Range(0, points.GetLength(0)).Where(i => i % 2 == 1)
                .Select(i => new[] { points[i, 0], points[i, 1] }).ToArray();
            // Average divides by the row count, so mean and cov are the maximum likelihood
            // estimates rather than the n − 1 sample covariance.
            double[] mean = { rows.Average(r => r[0]), rows.Average(r => r[1]) };
            double[,] cov = new double[2, 2];
            for (int a = 0; a < 2; a++)
                for (int b = 0; b < 2; b++)
                    cov[a, b] = rows.Average(r => (r[a] - mean[a]) * (r[b] - mean[b]));
            // A spherical model keeps one variance, so the expected value is the mean of the two
            // per-axis variances.
            double variance = (cov[0, 0] + cov[1, 1]) / 2;

            Gaussian spherical = new SphericalCovarianceGaussian(2);
            Gaussian diagonal = new DiagonalCovarianceGaussian(2);
            Gaussian full = new FullCovarianceGaussian(2);
            foreach (Gaussian gaussian in new[] { spherical, diagonal, full })
                gaussian.Train(set, 1);

            // The expectations are compared at a single point, which is not taken from the data.
            double[] x = { 5.0, 0.5 };
            Assert.Equal(LogDensity(x, mean, new double[,] { { variance, 0 }, { 0, variance } }), spherical.LogLikelihood(Row(x), true), 1e-9);
            Assert.Equal(LogDensity(x, mean, new double[,] { { cov[0, 0], 0 }, { 0, cov[1, 1] } }), diagonal.LogLikelihood(Row(x), true), 1e-9);
            Assert.Equal(LogDensity(x, mean, cov), full.LogLikelihood(Row(x), true), 1e-9);
        }
    }
}
