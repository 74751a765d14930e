/*
 * Checks that every data set kind reads its samples and targets through a row permutation, and
 * that splits, views, sub data sets and the sparse discrete to binary conversion all keep each
 * sample paired with its own target. Most tests build sets over the fixed order in Shuffled and
 * compare what they read against it with the shared TestData helpers. AssertPartition is the
 * common check for every split: across all parts, every source row must turn up exactly once,
 * together with its own label.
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
    public class DataSetTests
    {
        /// <summary>
        /// A fixed reordering of six row indices, so a set that ignored its permutation would read
        /// rows in a visibly different order.
        /// </summary>
        static readonly int[] Shuffled = { 3, 0, 5, 1, 4, 2 };

        /// <summary>
        /// Builds one set of each of the six kinds over the same permutation. The dense sets take
        /// it through their data object, the sparse ones as a trailing constructor argument, and
        /// the general set through General.
        /// </summary>
        static DataSet[] EveryKind(IntArray perm)
        {
            return new DataSet[] {
                new DenseContinuousDataSet(DenseContinuous(perm), Targets()),
                new DenseDiscreteDataSet(DenseDiscrete(perm), Targets()),
                new SparseContinuousDataSet(SparseDoubles(), Targets(), ContinuousFeatures(N), perm),
                new SparseDiscreteDataSet(SparseInts(), Targets(), SparseDiscreteFeatures(), perm),
                new SparseBinaryDataSet(SparseBools(), Targets(), BinaryFeatures(N), perm),
                General(perm) };
        }

        [Fact]
        public void EveryKindReadsSamplesAndTargetsThroughItsPermutation()
        {
            foreach (DataSet set in EveryKind(Perm(Shuffled)))
                AssertRows(set, Shuffled);
        }

        [Fact]
        public void GeneralDataSetRefusesGroupsWithDifferentPermutationArrays()
        {
            // Perm() is called once for each group, so the two groups are handed separate
            // permutation arrays, and the constructor is expected to reject the pair.
            List<DataObject> groups = new List<DataObject> { DenseContinuous(Perm()), DenseDiscrete(Perm()) };
            Assert.Throws<ArgumentException>(() => new GeneralDataSet(groups, Targets()));
        }

        static void AssertPartition(params DataSet[] parts)
        {
            // Collects the source row behind every sample of every part, in visiting order.
            List<int> seen = new List<int>();
            foreach (DataSet part in parts)
            {
                for (int i = 0; i < part.NumSamples; i++)
                {
                    object target;
                    // RowsOf reports one row for each place the sample is read from. All of them
                    // must name the same row, or the sample's parts would come from different
                    // source rows.
                    List<int> rows = RowsOf(part, i, out target);
                    Assert.All(rows, row => Assert.Equal(rows[0], row));
                    Assert.Equal(Label(rows[0]), target);
                    seen.Add(rows[0]);
                }
            }
            // Once sorted, the collected rows must be the consecutive indices from 0. A duplicated
            // or dropped row anywhere in the split changes this sequence.
            Assert.Equal(Enumerable.Range(0, N), seen.OrderBy(r => r));
        }

        [Fact]
        public void SplitsPutEachSampleInExactlyOnePartWithItsTarget()
        {
            DataSet[] sets = { General(Perm(Shuffled)), new SparseBinaryDataSet(SparseBools(), Targets(), BinaryFeatures(N), Perm(Shuffled)) };
            foreach (DataSet set in sets)
            {
                DataSet training, validation, test;
                // Whatever the fractions, AssertPartition demands that the parts together cover
                // every row once with the right label.
                set.Split(0.5f, out training, out test);
                AssertPartition(training, test);
                set.CreateTrainingValidationAndTest(0.4f, 0.3f, out training, out validation, out test);
                AssertPartition(training, validation, test);
            }
        }

        [Fact]
        public void SetsWithoutTheirOwnSplitRefuseIt()
        {
            // Built without a permutation argument, so both split methods are expected to throw
            // ArgumentException.
            DataSet set = new SparseContinuousDataSet(SparseDoubles(), Targets(), ContinuousFeatures(N));
            DataSet training, validation, test;
            Assert.Throws<ArgumentException>(() => set.Split(0.5f, out training, out test));
            Assert.Throws<ArgumentException>(() => set.CreateTrainingValidationAndTest(0.4f, 0.3f, out training, out validation, out test));
        }

        [Fact]
        public void ViewsFollowTheirRowPermutationAndLeaveTheSourceAlone()
        {
            SparseContinuousDataSet sparseContinuous = new SparseContinuousDataSet(SparseDoubles(), Targets(), ContinuousFeatures(N));
            SparseDiscreteDataSet sparseDiscrete = new SparseDiscreteDataSet(SparseInts(), Targets(), SparseDiscreteFeatures());
            GeneralDataSet general = General(Perm());
            // Each view reads source rows 2 and then 0. The later loop checks that the sources
            // still read rows 0 to 5 in order, so building a view must leave the source's own
            // order unchanged.
            DataSet[] views = {
                new SparseContinuousDataSet(sparseContinuous, Perm(2, 0)),
                new SparseDiscreteDataSet(sparseDiscrete, Perm(2, 0)),
                new GeneralDataSet(general, Perm(2, 0)) };

            foreach (DataSet view in views)
                AssertRows(view, 2, 0);
            foreach (DataSet source in new DataSet[] { sparseContinuous, sparseDiscrete, general })
                AssertRows(source, 0, 1, 2, 3, 4, 5);
        }

        [Fact]
        public void SparseDiscreteConvertsToOneBinaryColumnPerValue()
        {
            SparseDiscreteDataSet discrete = SparseDiscreteSet();
            // Shuffling first means that sample i of both sets can only match if the conversion
            // keeps the permutation.
            discrete.RandomizePermutationArray();
            SparseBinaryDataSet binary = discrete.ConvertToSparseBinaryDataSet();

            // Three features with three values each give 9 binary columns.
            Assert.Equal(9, binary.NumDim);
            SparseDiscreteDataObject values = (SparseDiscreteDataObject)discrete.DataObject;
            for (int i = 0; i < discrete.NumSamples; i++)
            {
                IEnumerable<ArrayEntry<bool>> sample;
                object target;
                binary.GetDataSample(i, out sample, out target);
                Assert.Equal(discrete.GetTarget(i), target);
                // Feature f owns the columns 3f to 3f+2, and value v sets column 3f+v. For
                // example, values (2, 0, 1) become columns 2, 3 and 7.
                Assert.Equal(Enumerable.Range(0, 3).Select(f => 3 * f + values.GetDataValue(i, f)), sample.Select(e => e.Col));
            }

            DiscreteNaiveBayesClassifier onDiscrete = new DiscreteNaiveBayesClassifier();
            DiscreteNaiveBayesClassifier onBinary = new DiscreteNaiveBayesClassifier();
            // Naive Bayes trained on either form must predict the same label for every sample.
            onDiscrete.Train(discrete);
            onBinary.Train(binary);
            for (int i = 0; i < discrete.NumSamples; i++)
                Assert.Equal(onDiscrete.EvaluateSample(discrete, i), onBinary.EvaluateSample(binary, i));
        }

        [Fact]
        public void SubDataSetKeepsTheSamplesOfTheDesiredTargetsInOrder()
        {
            // The rows labelled "A" or "C", kept in the order of Shuffled. The sub data set must
            // keep that order and must not re-sort it.
            int[] expected = Shuffled.Where(r => Label(r) != "B").ToArray();
            foreach (DataSet set in EveryKind(Perm(Shuffled)))
                AssertRows(set.GetSubDataSet(new List<object> { "A", "C" }), expected);
        }
    }
}
