/*
 * Trains discrete, continuous and general naive Bayes classifiers on dense, sparse, binary and
 * mixed sets and checks that each one classifies its training samples. The tests also check that
 * equivalent set forms, and equivalent training histories, give the same scores: sparse against
 * dense, a reset classifier against a fresh one, batched against single-pass training, and the
 * general classifier against a standalone classifier for its group. DiscreteAndContinuous builds
 * the two-group general sets, sharing one permutation array between both groups. Comparisons use
 * tolerances of 1e-12 or 1e-9, except for the discrete group check, which requires exact equality.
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
    public class NaiveBayesTests
    {
        [Fact]
        public void DiscreteNaiveBayesClassifiesDenseSparseAndBinarySets()
        {
            foreach (DataSet set in new DataSet[] { DenseDiscreteSet(), SparseDiscreteSet(), SparseBinarySet() })
            {
                DiscreteNaiveBayesClassifier classifier = new DiscreteNaiveBayesClassifier();
                classifier.Train(set);
                AssertClassifies(classifier.Evaluate(set.DataObject), set);
                for (int i = 0; i < set.NumSamples; i++)
                    Assert.Equal(set.GetTarget(i), classifier.EvaluateSample((dynamic)set, i));
            }

            // The smoothed probabilities of each feature's three values sum to one.
            DiscreteNaiveBayesClassifier dense = new DiscreteNaiveBayesClassifier();
            dense.Train(DenseDiscreteSet());
            for (int label = 0; label < 2; label++)
                for (int f = 0; f < 3; f++)
                    Assert.Equal(1.0, Enumerable.Range(0, 3).Sum(v => dense.ProbDiscreteFeatureGivenClass(label, 3 * f + v, f)), 1e-12);

            // 400 copies of each feature: every class's joint probability underflows a double.
            int[,] values = SeparableValues();
            // Column f copies column f % 3 of the separable values, so every feature is repeated
            // 400 times.
            IntArray data = new IntArray(20, 1200);
            for (int i = 0; i < 20; i++)
                for (int f = 0; f < 1200; f++)
                    data[i, f] = values[i, f % 3];
            DenseDiscreteDataSet many = new DenseDiscreteDataSet(new DenseDiscreteDataObject(data, DiscreteFeatures(Enumerable.Repeat(3, 1200).ToArray())), ClassTargets(20, 2));
            DiscreteNaiveBayesClassifier manyClassifier = new DiscreteNaiveBayesClassifier();
            manyClassifier.Train(many);
            ClassifierOutput output = manyClassifier.Evaluate(many.DataObject);
            AssertClassifies(output, many);
            for (int i = 0; i < 20; i++)
                Assert.Equal(1.0, output.GetRow(i)[0] + output.GetRow(i)[1], 1e-12);
        }

        [Fact]
        public void SparseDiscreteSamplesScoreAsTheirDenseCopies()
        {
            DiscreteNaiveBayesClassifier dense = new DiscreteNaiveBayesClassifier();
            DiscreteNaiveBayesClassifier sparse = new DiscreteNaiveBayesClassifier();
            DataSet denseSet = DenseDiscreteSet();
            DataSet sparseSet = SparseDiscreteSet();
            dense.Train(denseSet);
            sparse.Train(sparseSet);
            ClassifierOutput denseOutput = dense.Evaluate(denseSet.DataObject);
            ClassifierOutput sparseOutput = sparse.Evaluate(sparseSet.DataObject);
            for (int i = 0; i < denseSet.NumSamples; i++)
                for (int j = 0; j < 2; j++)
                    Assert.Equal(denseOutput.GetRow(i)[j], sparseOutput.GetRow(i)[j], 1e-12);
        }

        [Fact]
        public void ContinuousNaiveBayesClassifiesWithEveryCovarianceType()
        {
            // Enum.GetValues covers every covariance type, and a new dense set is built for each
            // one.
            foreach (GaussianType type in Enum.GetValues<GaussianType>())
            {
                DenseContinuousDataSet dense = DenseContinuousSet();
                foreach (DataSet set in new DataSet[] { dense, SparseContinuousSet() })
                {
                    ContinuousNaiveBayesClassifier classifier = new ContinuousNaiveBayesClassifier();
                    classifier.GmmGaussianType = type;
                    classifier.Train(set);
                    AssertClassifies(classifier.Evaluate(set.DataObject), set);
                }

                ContinuousNaiveBayesClassifier denseClassifier = new ContinuousNaiveBayesClassifier();
                denseClassifier.GmmGaussianType = type;
                denseClassifier.Train(dense);
                DoubleArray probabilities = null;
                // Eval allocates probabilities and fills them with one row per class and one
                // column per sample.
                denseClassifier.Eval(dense, ref probabilities);
                for (int i = 0; i < dense.NumSamples; i++)
                {
                    Assert.Equal(dense.GetTarget(i), denseClassifier.EvalSample(dense, i));
                    // Transposing and slicing row i picks out sample i's class scores, and their
                    // largest entry must be the sample's target.
                    Assert.Equal(dense.GetTarget(i), ArgMax(probabilities.TransposeShallow().RowSlice(i, 1, i)));
                }
            }
        }

        [Fact]
        public void ResetClassifiersScoreAsNewOnesTrainedOnTheNextSet()
        {
            // The first set is labelled unevenly, the next one with the classes swapped.
            ObjArray uneven = Targets(Enumerable.Range(0, 20).Select(i => (object)(i < 15 ? 0 : 1)).ToArray());
            // (i + 1) % 2 gives sample 0 the label 1, sample 1 the label 0, and so on.
            ObjArray swapped = Targets(Enumerable.Range(0, 20).Select(i => (object)((i + 1) % 2)).ToArray());
            DenseDiscreteDataObject discrete = (DenseDiscreteDataObject)DenseDiscreteSet().DataObject;
            DenseContinuousDataObject continuous = (DenseContinuousDataObject)DenseContinuousSet(2).DataObject;
            TrainResetAndTrainAgain(new DiscreteNaiveBayesClassifier(), new DiscreteNaiveBayesClassifier(),
                new DenseDiscreteDataSet(discrete, uneven), new DenseDiscreteDataSet(discrete, swapped));
            ContinuousNaiveBayesClassifier reset = new ContinuousNaiveBayesClassifier(), fresh = new ContinuousNaiveBayesClassifier();
            DenseContinuousDataSet next = new DenseContinuousDataSet(continuous, swapped);
            TrainResetAndTrainAgain(reset, fresh, new DenseContinuousDataSet(continuous, uneven), next);
            // Eval is not normalised, so priors still divided by the samples before Reset show here.
            DoubleArray values = null, freshValues = null;
            reset.Eval(next, ref values);
            fresh.Eval(next, ref freshValues);
            for (int i = 0; i < next.NumSamples; i++)
                Assert.Equal(freshValues[1, i], values[1, i], 1e-12);
        }

        /// <summary>
        /// The classifier is typed dynamic, so Train, Reset and Evaluate bind to the members of its
        /// run time type. It is trained on first, reset, trained on next, and then compared with
        /// fresh, which sees only next.
        /// </summary>
        static void TrainResetAndTrainAgain(dynamic classifier, NaiveBayesClassifier fresh, DataSet first, DataSet next)
        {
            classifier.Train(first);
            classifier.Reset();
            classifier.Train(next);
            fresh.Train(next);
            ClassifierOutput output = classifier.Evaluate(next.DataObject);
            ClassifierOutput freshOutput = fresh.Evaluate(next.DataObject);
            AssertClassifies(output, next);
            for (int i = 0; i < next.NumSamples; i++)
                Assert.Equal(freshOutput.GetRow(i)[0], output.GetRow(i)[0], 1e-12);
        }

        [Fact]
        public void GeneralNaiveBayesTrainedInBatchesScoresAsOneTrainedOnAllOfThem()
        {
            // Labels 0 and 1 unevenly, then label 1 alone, then label 2, not seen before.
            int[][] batches = {
                Enumerable.Range(0, 30).Where(i => i % 3 == 0 || i < 10 && i % 3 == 1).ToArray(),
                Enumerable.Range(10, 20).Where(i => i % 3 == 1).ToArray(),
                Enumerable.Range(0, 30).Where(i => i % 3 == 2).ToArray() };
            double[,] points = SeparablePoints();
            // The discrete value is usually i % 3, but multiples of 5 are shifted by one. For
            // example, row 5 gets 0 and row 10 gets 2, so the discrete feature alone does not
            // decide the class.
            int[] values = Enumerable.Range(0, 30).Select(i => (i % 3 + (i % 5 == 0 ? 1 : 0)) % 3).ToArray();
            GeneralNaiveBayesClassifier batched = new GeneralNaiveBayesClassifier(), once = new GeneralNaiveBayesClassifier();
            batched.GmmGaussianType = once.GmmGaussianType = GaussianType.SphericalCovariance;
            foreach (int[] rows in batches)
                batched.Train(DiscreteAndContinuous(points, values, rows));
            // The single-pass classifier sees the same rows as all three batches together.
            once.Train(DiscreteAndContinuous(points, values, batches.SelectMany(rows => rows).ToArray()));

            // Points between the class centres, where the posteriors are neither 0 nor 1.
            DataObject between = DiscreteAndContinuous(new double[,] { { 3, 0 }, { 0, 3 }, { 3, 3 } }, new[] { 0, 1, 2 }, 0, 1, 2).DataObject;
            ClassifierOutput batchedOutput = batched.Evaluate(between), onceOutput = once.Evaluate(between);
            for (int i = 0; i < 3; i++)
                for (int c = 0; c < 3; c++)
                    Assert.Equal(onceOutput.GetRow(i)[c], batchedOutput.GetRow(i)[c], 1e-9);
        }

        static GeneralDataSet DiscreteAndContinuous(double[,] points, int[] values, params int[] rows)
        {
            IntArray discrete = new IntArray(values.Length, 1);
            for (int i = 0; i < values.Length; i++)
                discrete[i, 0] = values[i];
            // One permutation array is shared by both groups, and it limits the set to the listed
            // rows.
            IntArray perm = Perm(rows);
            return new GeneralDataSet(new List<DataObject> {
                new DenseDiscreteDataObject(discrete, DiscreteFeatures(3), perm),
                new DenseContinuousDataObject(Dense(points), ContinuousFeatures(2), perm) }, ClassTargets(values.Length));
        }

        [Fact]
        public void GeneralNaiveBayesClassifiesMixedGroupsAlsoWhenTrainedOnASplitPart()
        {
            GeneralDataSet set = MixedSet();
            GeneralNaiveBayesClassifier classifier = new GeneralNaiveBayesClassifier();
            classifier.Train(set);
            AssertClassifies(classifier.Evaluate(set.DataObject), set);

            for (int i = 0; i < set.NumSamples; i++)
                Assert.Equal(set.GetTarget(i), classifier.Eval(set, i));

            DataSet training, test;
            // Training on a split part exercises the permutation carried by the part rather than
            // the source's row order.
            set.Split(0.8f, out training, out test);
            GeneralNaiveBayesClassifier partClassifier = new GeneralNaiveBayesClassifier();
            partClassifier.Train(training);
            // The training part is cast back to GeneralDataSet, as required by Eval's parameter.
            for (int i = 0; i < training.NumSamples; i++)
                Assert.Equal(training.GetTarget(i), partClassifier.Eval((GeneralDataSet)training, i));
        }

        [Fact]
        public void GeneralNaiveBayesHandsItsGaussianSettingsToItsContinuousGroups()
        {
            // Class 0 lies along y = x, class 1 along y = -x: only a full covariance tells them apart.
            double[,] points = new double[20, 2];
            for (int i = 0; i < 20; i++)
            {
                // i / 2 is integer division, so x runs from −4.5 to 4.5 in pairs of rows with the
                // same x.
                points[i, 0] = i / 2 - 4.5;
                // Even rows get y = x and odd rows y = −x, each shifted by −0.3, 0 or 0.3
                // according to (i / 2) % 3.
                points[i, 1] = (i % 2 == 0 ? 1 : -1) * points[i, 0] + 0.3 * (i / 2 % 3 - 1);
            }
            DenseContinuousDataObject group = new DenseContinuousDataObject(Dense(points), ContinuousFeatures(2), Perm(Enumerable.Range(0, 20).ToArray()));
            GeneralDataSet set = new GeneralDataSet(new List<DataObject> { group }, ClassTargets(20, 2));
            GeneralNaiveBayesClassifier general = new GeneralNaiveBayesClassifier();
            general.GmmGaussianType = GaussianType.FullCovariance;
            general.Train(set);
            ContinuousNaiveBayesClassifier alone = new ContinuousNaiveBayesClassifier();
            alone.GmmGaussianType = GaussianType.FullCovariance;
            alone.Train(new DenseContinuousDataSet(group, ClassTargets(20, 2)));

            ClassifierOutput generalOutput = general.Evaluate(set.DataObject);
            ClassifierOutput aloneOutput = alone.Evaluate(group);
            for (int i = 0; i < 20; i++)
                Assert.Equal(aloneOutput.GetRow(i)[0], generalOutput.GetRow(i)[0], 1e-9);
        }

        [Fact]
        public void GeneralNaiveBayesTrainsOnASplitPartWithASparseGroup()
        {
            GeneralDataSet set = new GeneralDataSet(new List<DataObject> { SparseContinuousSet().DataObject }, ClassTargets(30));
            DataSet training, test;
            // The set has a single sparse continuous group, so the part has to be read through
            // that group's permutation.
            set.Split(0.7f, out training, out test);
            GeneralNaiveBayesClassifier classifier = new GeneralNaiveBayesClassifier();
            classifier.Train(training);
            for (int i = 0; i < training.NumSamples; i++)
                Assert.Equal(training.GetTarget(i), classifier.Eval((GeneralDataSet)training, i));
        }

        [Fact]
        public void GeneralNaiveBayesTrainsEachGroupOnceOnItsFirstCall()
        {
            GeneralDataSet set = MixedSet();
            GeneralNaiveBayesClassifier general = new GeneralNaiveBayesClassifier();
            general.Train(set);
            DiscreteNaiveBayesClassifier alone = new DiscreteNaiveBayesClassifier();
            alone.Train(set.GetIndividualDataSet(0));

            // The first member of ClassList is expected to be the discrete classifier for group 0.
            DiscreteNaiveBayesClassifier group = (DiscreteNaiveBayesClassifier)general.ClassList[0];
            for (int label = 0; label < 3; label++)
                for (int value = 0; value < 3; value++)
                    Assert.Equal(alone.ProbDiscreteFeatureGivenClass(label, value, 0), group.ProbDiscreteFeatureGivenClass(label, value, 0));
        }
    }
}
