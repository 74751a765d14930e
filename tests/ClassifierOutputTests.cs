/*
 * Checks ClassifierOutput's class decisions, error counts and ROC curve on hand-written
 * probability rows. One helper builds an output from rows given in input-target order. Another
 * builds a data set whose only content is its targets, with one zero feature per sample. Each
 * expected number follows from stored columns being ordered by sorted target, then thresholding or
 * taking the largest column.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Classifier;
using ShoNS.Array;
using Xunit;
using static Classifier.Tests.TestData;

namespace Classifier.Tests
{
    public class ClassifierOutputTests
    {
        static DataSet TargetSet(params object[] targets)
        {
            // DoubleArray(n, 1) gives n rows of a single zero feature, so only the targets matter.
            return new DenseContinuousDataSet(new DenseContinuousDataObject(new DoubleArray(targets.Length, 1)), Targets(targets));
        }

        static ClassifierOutput Output(object[] inputTargets, params double[][] rows)
        {
            ClassifierOutput output = new ClassifierOutput();
            // Every row passed in below gives its values in the order of these input targets.
            output.SetInputTargets(inputTargets.ToList());
            foreach (double[] values in rows)
                output.AddRow(Row(values));
            return output;
        }

        /// <summary>
        /// Rows in input order "yes", "no": stored sorted, column 1 is P("yes").
        /// </summary>
        static ClassifierOutput YesNo(params double[] probabilityOfYes)
        {
            // Each row is [P("yes"), P("no")], given in input order.
            return Output(new object[] { "yes", "no" }, probabilityOfYes.Select(p => new[] { p, 1 - p }).ToArray());
        }

        [Fact]
        public void TwoClassesAreCalledAtTheProbabilityOrTheEqualErrorRateThreshold()
        {
            ClassifierOutput output = YesNo(0.1, 0.4, 0.6, 0.9, 0.3, 0.7);
            DataSet set = TargetSet("no", "no", "yes", "yes", "yes", "no");
            Assert.Equal(new List<object> { "no", "yes" }, output.GetSortedTargets());
            // At 0.5 the P("yes") values 0.1, 0.4, 0.6, 0.9, 0.3, 0.7 call no, no, yes, yes, no,
            // yes against no, no, yes, yes, yes, no, which gives errors at samples 4 and 5.
            Assert.Equal(2, output.Test(set));
            output.ProbabilityThreshold = 0.65;
            // At 0.65, sample 2 (0.6) is also called "no", which adds a third error.
            Assert.Equal(3, output.Test(set));

            // every posterior below 0.5: the equal error rate threshold is 0.075
            output = YesNo(0.2, 0.05, 0.3, 0.1);
            set = TargetSet("yes", "no", "yes", "no");
            // At 0.5 every sample is called "no", so both "yes" samples are errors.
            Assert.Equal(2, output.Test(set, false));
            // At 0.075 the calls are yes, no, yes, yes, so only sample 3 (0.1, target "no") is
            // wrong.
            Assert.Equal(1, output.Test(set, true));
        }

        [Fact]
        public void SeveralClassesAreCalledByArgMaxOrOneAgainstTheRest()
        {
            ClassifierOutput output = Output(new object[] { 0, 1, 2 },
                new[] { 0.7, 0.2, 0.1 }, new[] { 0.2, 0.5, 0.3 }, new[] { 0.1, 0.6, 0.3 }, new[] { 0.5, 0.3, 0.2 }, new[] { 0.2, 0.2, 0.6 });
            DataSet set = TargetSet(0, 1, 2, 1, 2);
            // The largest column gives 0, 1, 1, 0, 2 against targets 0, 1, 2, 1, 2, which gives
            // errors at samples 2 and 3.
            Assert.Equal(2, output.Test(set));
            // The counts match calling a class when its probability is at least 0.5. For class 0,
            // samples 0 and 3 are called, but only sample 0 is class 0, so there is one error. For
            // class 1, samples 1 and 2 are called while samples 1 and 3 are class 1, so there are
            // two errors.
            Assert.Equal(1, output.Test(set, 0, false));
            Assert.Equal(2, output.Test(set, 1, false));
        }

        [Fact]
        public void BothRocCurvesGiveTheSameCurveWithTheTargetsOfTheSortedSamples()
        {
            ClassifierOutput output = YesNo(0.2, 0.05, 0.3, 0.1);
            double fpFromSet, fnFromSet, thresholdFromSet, fp, fn, threshold;
            List<double> fpsFromSet, fnsFromSet, precisionsFromSet, recallsFromSet, thresholdsFromSet, logOddsFromSet;
            List<double> fps, fns, precisions, recalls, thresholds, logOdds;
            List<object> logOddsTargetsFromSet, logOddsTargets;
            output.RocCurve(TargetSet("yes", "no", "yes", "no"), out fpFromSet, out fnFromSet, out thresholdFromSet,
                out fpsFromSet, out fnsFromSet, out precisionsFromSet, out recallsFromSet, out thresholdsFromSet, out logOddsFromSet, out logOddsTargetsFromSet);
            output.RocCurve(Targets("yes", "no", "yes", "no"), out fp, out fn, out threshold,
                out fps, out fns, out precisions, out recalls, out thresholds, out logOdds, out logOddsTargets);

            // Sorted P("yes") values are 0.05, 0.1, 0.2, 0.3. The thresholds are the midpoints
            // 0.075, 0.15 and 0.25, followed by the largest value, 0.3.
            Assert.Equal(new[] { 0.075, 0.15, 0.25, 0.3 }, thresholds, new ToleranceComparer());
            // At 0.075 one of the two "no" samples (P = 0.1) lies above the threshold, which gives
            // a false positive rate of 0.5.
            Assert.Equal(new[] { 0.5, 0.0, 0.0, 0.0 }, fps, new ToleranceComparer());
            Assert.Equal(new[] { 0.0, 0.0, 0.5, 1.0 }, fns, new ToleranceComparer());
            Assert.Equal(0.075, threshold, 1e-12);
            Assert.Equal(new[] { 0.05, 0.1, 0.2, 0.3 }.Select(p => Math.Log(p / (1 - p))), logOdds, new ToleranceComparer());
            // These are the targets listed in ascending P("yes") order.
            Assert.Equal(new object[] { "no", "no", "yes", "yes" }, logOddsTargets);

            Assert.Equal(thresholds, thresholdsFromSet);
            Assert.Equal(fps, fpsFromSet);
            Assert.Equal(fns, fnsFromSet);
            Assert.Equal(precisions, precisionsFromSet);
            Assert.Equal(recalls, recallsFromSet);
            Assert.Equal(logOddsTargets, logOddsTargetsFromSet);
            // The overload taking a DataSet and the one taking a target array must agree on every
            // output.
            Assert.Equal(new[] { fp, fn, threshold }, new[] { fpFromSet, fnFromSet, thresholdFromSet });
        }

        [Fact]
        public void AddRowRefusesAColumnAndRocCurveMoreThanTwoClasses()
        {
            ClassifierOutput output = Output(new object[] { 0, 1 });
            // A 2 x 1 column is refused; a row must be 1 x n.
            Assert.Throws<ArgumentException>(() => output.AddRow(new DoubleArray(2, 1)));

            output = Output(new object[] { 0, 1, 2 }, new[] { 0.2, 0.3, 0.5 });
            double fp, fn, threshold;
            List<double> fps, fns, precisions, recalls, thresholds, logOdds;
            List<object> logOddsTargets;
            Assert.Throws<ArgumentException>(() => output.RocCurve(Targets(2), out fp, out fn, out threshold,
                out fps, out fns, out precisions, out recalls, out thresholds, out logOdds, out logOddsTargets));
        }

        class ToleranceComparer : IEqualityComparer<double>
        {
            public bool Equals(double x, double y) { return Math.Abs(x - y) < 1e-6; }

            /// <summary>
            /// Values equal within the tolerance can have different exact values, so only a
            /// constant hash stays consistent with this Equals.
            /// </summary>
            public int GetHashCode(double value) { return 0; }
        }
    }
}
