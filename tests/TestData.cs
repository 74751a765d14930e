using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Classifier;
using ShoNS.Array;
using Xunit;

namespace Classifier.Tests
{
    /// <summary>
    /// Six rows of each kind of data, row r labelled "A", "B" or "C" (r % 3). Every sample says
    /// which row it came from: a dense sample holds r in its first column, a sparse sample has
    /// its one entry in column r.
    /// </summary>
    static class TestData
    {
        public const int N = 6;

        public static string Label(int row)
        {
            return "ABC".Substring(row % 3, 1);
        }

        public static ObjArray Targets()
        {
            ObjArray targets = new ObjArray(N);
            for (int r = 0; r < N; r++)
                targets[r] = Label(r);
            return targets;
        }

        public static ObjArray Targets(params object[] values)
        {
            ObjArray targets = new ObjArray(values.Length);
            for (int i = 0; i < values.Length; i++)
                targets[i] = values[i];
            return targets;
        }

        public static IntArray Perm(params int[] rows)
        {
            if (rows.Length == 0)
                rows = Enumerable.Range(0, N).ToArray();
            IntArray perm = new IntArray(rows.Length);
            for (int i = 0; i < rows.Length; i++)
                perm[i] = rows[i];
            return perm;
        }

        public static DoubleArray Dense(double[,] values)
        {
            DoubleArray data = new DoubleArray(values.GetLength(0), values.GetLength(1));
            for (int i = 0; i < data.size0; i++)
                for (int j = 0; j < data.size1; j++)
                    data[i, j] = values[i, j];
            return data;
        }

        public static List<ContinuousFeature> ContinuousFeatures(int numDim)
        {
            return new List<ContinuousFeature> { new ContinuousFeature("x", 0, numDim, null, null) };
        }

        public static List<DiscreteFeature> DiscreteFeatures(params int[] numValues)
        {
            return numValues.Select((n, f) => new DiscreteFeature("d" + f, f, n, false, false, null, null)).ToList();
        }

        public static List<SparseBinaryFeature> BinaryFeatures(int numColumns)
        {
            return new List<SparseBinaryFeature> { new SparseBinaryFeature("b", 0, numColumns, false, false, null, null) };
        }

        public static DenseContinuousDataObject DenseContinuous(IntArray perm)
        {
            DoubleArray data = new DoubleArray(N, 2);
            for (int r = 0; r < N; r++)
            {
                data[r, 0] = r;
                data[r, 1] = -r;
            }
            return new DenseContinuousDataObject(data, ContinuousFeatures(2), perm);
        }

        public static DenseDiscreteDataObject DenseDiscrete(IntArray perm)
        {
            IntArray data = new IntArray(N, 2);
            for (int r = 0; r < N; r++)
            {
                data[r, 0] = r;
                data[r, 1] = r % 2;
            }
            return new DenseDiscreteDataObject(data, DiscreteFeatures(N, 2), perm);
        }

        public static SparseDoubleArray SparseDoubles()
        {
            SparseDoubleArray data = new SparseDoubleArray(N, N);
            for (int r = 0; r < N; r++)
                data[r, r] = 1.0;
            return data;
        }

        public static SparseIntArray SparseInts()
        {
            SparseIntArray data = new SparseIntArray(N, N);
            for (int r = 0; r < N; r++)
                data[r, r] = 1;
            return data;
        }

        public static SparseBoolArray SparseBools()
        {
            SparseBoolArray data = new SparseBoolArray(N, N);
            for (int r = 0; r < N; r++)
                data[r, r] = true;
            return data;
        }

        public static List<DiscreteFeature> SparseDiscreteFeatures()
        {
            return DiscreteFeatures(Enumerable.Repeat(2, N).ToArray());
        }

        /// <summary>
        /// A general data set of all five kinds of group, sharing perm.
        /// </summary>
        public static GeneralDataSet General(IntArray perm)
        {
            return new GeneralDataSet(new List<DataObject> {
                DenseContinuous(perm),
                DenseDiscrete(perm),
                new SparseContinuousDataObject(SparseDoubles(), ContinuousFeatures(N), perm),
                new SparseDiscreteDataObject(SparseInts(), SparseDiscreteFeatures(), perm),
                new SparseBinaryDataObject(SparseBools(), BinaryFeatures(N), perm) }, Targets());
        }

        static int RowOf(IEnumerable sample)
        {
            switch (sample)
            {
                case DoubleArray d: return (int)d[0];
                case IntArray a: return a[0];
                case IEnumerable<ArrayEntry<double>> e: return e.Single().Col;
                case IEnumerable<ArrayEntry<int>> e: return e.Single().Col;
                case IEnumerable<ArrayEntry<bool>> e: return e.Single().Col;
            }
            throw new System.ArgumentException("unknown sample");
        }

        /// <summary>
        /// The rows that sample i of the set came from, one per group, read through the set's own
        /// sample accessor, and its target.
        /// </summary>
        public static List<int> RowsOf(DataSet set, int i, out object target)
        {
            IEnumerable sample;
            switch (set)
            {
                case DenseContinuousDataSet d: d.GetDataSampleShallow(i, out DoubleArray x, out target); sample = x; break;
                case DenseDiscreteDataSet d: d.GetDataSampleShallow(i, out IntArray y, out target); sample = y; break;
                case SparseContinuousDataSet s: s.GetDataSample(i, out IEnumerable<ArrayEntry<double>> sc, out target); sample = sc; break;
                case SparseDiscreteDataSet s: s.GetDataSample(i, out IEnumerable<ArrayEntry<int>> sd, out target); sample = sd; break;
                case SparseBinaryDataSet s: s.GetDataSample(i, out IEnumerable<ArrayEntry<bool>> sb, out target); sample = sb; break;
                case GeneralDataSet g:
                    g.GetDataSample(i, out List<IEnumerable> list, out target);
                    return list.Select(RowOf).ToList();
                default: throw new System.ArgumentException("unknown data set");
            }
            return new List<int> { RowOf(sample) };
        }

        /// <summary>
        /// Sample i of the set comes from rows[i] in every group, and its target is that row's.
        /// </summary>
        public static void AssertRows(DataSet set, params int[] rows)
        {
            Assert.Equal(rows.Length, set.NumSamples);
            for (int i = 0; i < rows.Length; i++)
            {
                object target;
                Assert.All(RowsOf(set, i, out target), row => Assert.Equal(rows[i], row));
                Assert.Equal(Label(rows[i]), target);
                Assert.Equal(target, set.GetTarget(i));
            }
        }
    }
}
