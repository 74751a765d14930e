/*
 * Trains each logistic regression classifier kind (dense continuous, dense discrete, sparse binary
 * and general) on small separable sets and requires it to classify its own training set correctly.
 * The tests also cover validation sets, L2 decay, feature weights, rejection of unsuitable input,
 * the growth from a two class model to one model per class, L-BFGS, metric model selection and a
 * binary serialisation round trip. Most classifiers go through Fast first, so training stays short
 * and the weight bounds depend on a known step size.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.Serialization.Formatters.Binary;
using Classifier;
using ShoNS.Array;
using Xunit;
using static Classifier.Tests.TestData;

namespace Classifier.Tests
{
    public class LogisticRegressionTests
    {
        /// <summary>
        /// Caps training at 100 epochs and sets both step sizes to 0.1. It returns the same
        /// instance so that configuration can be chained into Train.
        /// </summary>
        static T Fast<T>(T classifier) where T : LogisticRegressionClassifier
        {
            classifier.MaximumNumberTrainingEpochs = 100;
            classifier.StepSizeForClass = 0.1;
            classifier.StepSizeForRest = 0.1;
            return classifier;
        }

        /// <summary>
        /// The labels "A", "B", "C" of thirty samples of three classes, sample i of class i % 3.
        /// </summary>
        static ObjArray Letters()
        {
            return Targets(Enumerable.Range(0, 30).Select(i => (object)Label(i)).ToArray());
        }

        /// <summary>
        /// Thirty samples of three discrete features, sample i having value 1 in feature i % 3
        /// (its class) and 0 elsewhere.
        /// </summary>
        static DenseDiscreteDataSet ThreeClassDiscreteSet()
        {
            // A one-hot table: row i has a 1 only in column i % 3.
            IntArray data = new IntArray(30, 3);
            for (int i = 0; i < 30; i++)
                data[i, i % 3] = 1;
            return new DenseDiscreteDataSet(new DenseDiscreteDataObject(data, DiscreteFeatures(2, 2, 2)), Letters());
        }

        [Fact]
        public void EachClassifierLearnsTwoSeparableClasses()
        {
            // The general set is cut down to targets 0 and 1, so that every case has two classes.
            var cases = new (LogisticRegressionClassifier, DataSet)[] {
                (new DenseContinuousLogisticRegressionClassifier(), DenseContinuousSet(2)),
                (new DenseDiscreteLogisticRegressionClassifier(), DenseDiscreteSet()),
                (new SparseBinaryLogisticRegressionClassifier(), SparseBinarySet()),
                (new GeneralLogisticRegressionClassifier(), MixedSet().GetSubDataSet(new List<object> { 0, 1 })) };
            foreach ((LogisticRegressionClassifier classifier, DataSet set) in cases)
            {
                Fast(classifier).Train(set);
                AssertClassifies(classifier.Evaluate(set.DataObject), set);
            }
        }

        [Fact]
        public void ValidationSetDecayAndFeatureWeights()
        {
            DenseContinuousDataSet set = DenseContinuousSet(2);
            DenseContinuousLogisticRegressionClassifier classifier = Fast(new DenseContinuousLogisticRegressionClassifier());
            // The second argument is a separate copy of the set, used as the validation set.
            classifier.Train(set, DenseContinuousSet(2));
            AssertClassifies(classifier.Evaluate(set.DataObject), set);
            // the model of label 0: class 0 lies at small x
            DoubleArray weights = classifier.GetFeatureWeights(0, 0);
            // GetFeatureWeights(0, 0) has to return two entries, and the first of them must be
            // negative.
            Assert.Equal(2, weights.Length);
            Assert.True(weights[0] < 0);
            // Only checks that printing runs without throwing.
            classifier.PrintFeatureWeights(0);

            GeneralDataSet general = MixedSet();
            GeneralLogisticRegressionClassifier decayed = Fast(new GeneralLogisticRegressionClassifier());
            // A small decay on the general classifier must still leave it classifying its training
            // set.
            decayed.L2RegularizationThreshold = 0.001;
            decayed.Train(general);
            AssertClassifies(decayed.Evaluate(general.DataObject), general);
        }

        [Fact]
        public void AnL2ConstantSetBeforeTrainingDecaysTheNewModels()
        {
            // with the constant 1 every step starts from zero weights, so no weight exceeds the
            // step size times the largest feature value
            var cases = new (LogisticRegressionClassifier, DataSet, double)[] {
                (new DenseContinuousLogisticRegressionClassifier(), DenseContinuousSet(2), 6.8),
                (new DenseDiscreteLogisticRegressionClassifier(), DenseDiscreteSet(), 2.0),
                (new SparseBinaryLogisticRegressionClassifier(), SparseBinarySet(), 1.0) };
            foreach ((LogisticRegressionClassifier classifier, DataSet set, double largestValue) in cases)
            {
                // This is set after Fast, so the step size is 0.1 and the bound 0.1 × largestValue
                // gives, for example, 0.68 for the continuous set.
                Fast(classifier).L2RegularizationThreshold = 1.0;
                classifier.Train(set);
                for (int f = 0; f < set.NumFeatures; f++)
                    Assert.All(classifier.GetFeatureWeights(0, f), w => Assert.InRange(Math.Abs(w), 0.0, 0.1 * largestValue));
            }
        }

        [Fact]
        public void EvaluateRefusesADataObjectWithOtherFeatures()
        {
            DenseContinuousLogisticRegressionClassifier classifier = Fast(new DenseContinuousLogisticRegressionClassifier());
            classifier.Train(DenseContinuousSet(2));
            // A 4 by 3 data object built without the training set's feature list must be refused
            // with ArgumentException.
            Assert.Throws<ArgumentException>(() => classifier.Evaluate(new DenseContinuousDataObject(new DoubleArray(4, 3))));
        }

        [Fact]
        public void AThirdClassInALaterTrainTurnsTheTwoClassModelIntoOnePerClass()
        {
            var cases = new (LogisticRegressionClassifier, DataSet)[] {
                (new DenseContinuousLogisticRegressionClassifier(), new DenseContinuousDataSet((DenseContinuousDataObject)DenseContinuousSet(3).DataObject, Letters())),
                (new DenseDiscreteLogisticRegressionClassifier(), ThreeClassDiscreteSet()),
                (new GeneralLogisticRegressionClassifier(), new GeneralDataSet(((GeneralDataObject)MixedSet().DataObject).DataObjectList, Letters())) };
            foreach ((LogisticRegressionClassifier classifier, DataSet set) in cases)
            {
                // The first training sees only "A" and "B". The second sees all three labels,
                // after which each output row must hold three scores.
                Fast(classifier).Train(set.GetSubDataSet(new List<object> { "A", "B" }));
                classifier.Train(set);
                ClassifierOutput output = classifier.Evaluate(set.DataObject);
                Assert.Equal(3, output.GetRow(0).Length);
                AssertClassifies(output, set);
            }
        }

        [Fact]
        public void LbfgsTrainsAtTheL2ConstantOrChoosesTheStrengthOnAValidationSet()
        {
            SparseBinaryDataSet set = SparseBinarySet();
            SparseBinaryLogisticRegressionClassifier classifier = new SparseBinaryLogisticRegressionClassifier();
            // L-BFGS with an L2 constant of 1.0 trains on the given set alone.
            classifier.OptimizationMethod = ShoOptimizationMethod.L_BFGS;
            classifier.L2RegularizationThreshold = 1.0;
            classifier.Train(set);
            AssertClassifies(classifier.Evaluate(set.DataObject), set);

            // With a validation set, the strength is expected to be chosen on that set, and the
            // result must still fit the training data.
            classifier.Train(set, SparseBinarySet());
            AssertClassifies(classifier.Evaluate(set.DataObject), set);

            DataSet threeTargets = new SparseBinaryDataSet((SparseBinaryDataObject)set.DataObject, ClassTargets(20, 3));
            // The same L-BFGS classifier is expected to refuse a set whose targets come from
            // ClassTargets(20, 3).
            Assert.Throws<ArgumentException>(() => classifier.Train(threeTargets));
        }

        [Fact]
        public void MetricModelSelectionTrainsOnLabeledAndUnlabeledData()
        {
            DenseContinuousDataSet labeled = DenseContinuousSet(2);
            DenseContinuousLogisticRegressionClassifier classifier = Fast(new DenseContinuousLogisticRegressionClassifier());
            // The second set is passed as the unlabeled data.
            classifier.TrainWithMetricModelSelection(labeled, DenseContinuousSet(2));
            AssertClassifies(classifier.Evaluate(labeled.DataObject), labeled);
        }

        [Fact]
        public void ASavedClassifierLoadsAndEvaluatesTheSame()
        {
            var cases = new (LogisticRegressionClassifier, DataSet)[] {
                (new SparseBinaryLogisticRegressionClassifier(), SparseBinarySet()),
                (new GeneralLogisticRegressionClassifier(), MixedSet()) };
            foreach ((LogisticRegressionClassifier classifier, DataSet set) in cases)
            {
                Fast(classifier).Train(set);
                MemoryStream stream = new MemoryStream();
#pragma warning disable SYSLIB0011
                new BinaryFormatter().Serialize(stream, classifier);
                // Rewinds the stream so that deserialisation reads from the start of what was just
                // written.
                stream.Position = 0;
                LogisticRegressionClassifier loaded = (LogisticRegressionClassifier)new BinaryFormatter().Deserialize(stream);
#pragma warning restore SYSLIB0011

                // Both classifiers must give exactly equal rows, with no tolerance.
                ClassifierOutput saved = classifier.Evaluate(set.DataObject);
                ClassifierOutput reloaded = loaded.Evaluate(set.DataObject);
                for (int i = 0; i < set.NumSamples; i++)
                    Assert.Equal(saved.GetRow(i), reloaded.GetRow(i));
            }
        }

        [Fact]
        public void TheUntrainedSecondModelOfTwoSparseBinaryClassesHoldsZeroWeights()
        {
            SparseBinaryLogisticRegressionClassifier classifier = Fast(new SparseBinaryLogisticRegressionClassifier());
            classifier.Train(SparseBinarySet());
            // Model 1, feature 1 must hold three weights that are all exactly zero.
            Assert.Equal(new double[3], classifier.GetFeatureWeights(1, 1));
        }
    }
}
