/*
 * Builds small data sets for the classifier tests and checks results against them. The six-row
 * sets (DenseContinuous, DenseDiscrete, the Sparse arrays and General) store each row's index in
 * the data itself. After a permutation, RowsOf and RowOf can therefore read back which source row
 * a sample came from, and AssertRows compares that with the expected rows and with Label. The
 * separable sets (SeparablePoints, SeparableValues, the sets built on them and MixedSet) pair data
 * with ClassTargets, so AssertClassifies can check a trained classifier's output through each
 * row's highest-probability column.
 */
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
        /// <summary>
        /// Row count of every six-row set; Perm with no arguments and Targets() both cover exactly
        /// this many rows.
        /// </summary>
        public const int N = 6;

        public static string Label(int row)
        {
            // Cycles with period three: row 4 gives 4 % 3 = 1, so "B".
            return "ABC".Substring(row % 3, 1);
        }

        public static ObjArray Targets()
        {
            // Target r is Label(r), giving A, B, C, A, B, C for rows 0 to 5; AssertRows relies on
            // this to check targets after reordering.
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
            // No arguments means the identity order 0 to N - 1; otherwise the given rows are
            // stored in the order given.
            if (rows.Length == 0)
                rows = Enumerable.Range(0, N).ToArray();
            IntArray perm = new IntArray(rows.Length);
            for (int i = 0; i < rows.Length; i++)
                perm[i] = rows[i];
            return perm;
        }

        public static DoubleArray Row(params double[] values)
        {
            DoubleArray row = new DoubleArray(values.Length);
            for (int i = 0; i < values.Length; i++)
                row[i] = values[i];
            return row;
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
            // A single feature named x, given 0 and numDim in the start-and-width pattern that
            // SparseBinarySet uses with 3 * f and 3.
            return new List<ContinuousFeature> { new ContinuousFeature("x", 0, numDim, null, null) };
        }

        public static List<DiscreteFeature> DiscreteFeatures(params int[] numValues)
        {
            // One feature per argument: feature f is named "d" + f and gets f and numValues[f].
            // DiscreteFeatures(N, 2) thus fits DenseDiscrete, whose column 0 has six values and
            // column 1 has two.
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
                // Column 0 holds the row index, which RowOf reads back; row 3 is stored as (3,
                // -3).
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
                // Column 0 is the row index for RowOf, taking six values to match d0's count N;
                // column 1 is r % 2, matching d1's two values.
                data[r, 0] = r;
                data[r, 1] = r % 2;
            }
            return new DenseDiscreteDataObject(data, DiscreteFeatures(N, 2), perm);
        }

        public static SparseDoubleArray SparseDoubles()
        {
            // Diagonal pattern: row r's only entry is at column r, so RowOf recovers r as the
            // column of the single entry.
            SparseDoubleArray data = new SparseDoubleArray(N, N);
            for (int r = 0; r < N; r++)
                data[r, r] = 1.0;
            return data;
        }

        public static SparseIntArray SparseInts()
        {
            // Same one-entry-per-row diagonal as SparseDoubles, with int entries.
            SparseIntArray data = new SparseIntArray(N, N);
            for (int r = 0; r < N; r++)
                data[r, r] = 1;
            return data;
        }

        public static SparseBoolArray SparseBools()
        {
            // Same diagonal again, as booleans.
            SparseBoolArray data = new SparseBoolArray(N, N);
            for (int r = 0; r < N; r++)
                data[r, r] = true;
            return data;
        }

        public static List<DiscreteFeature> SparseDiscreteFeatures()
        {
            // N features of two values each, one for each column of the diagonal SparseInts array.
            return DiscreteFeatures(Enumerable.Repeat(2, N).ToArray());
        }

        /// <summary>
        /// A general data set of all five kinds of group, sharing perm.
        /// </summary>
        public static GeneralDataSet General(IntArray perm)
        {
            // Every group gets the same perm and the targets follow Label, so AssertRows can
            // require all groups of sample i to come from one row.
            return new GeneralDataSet(new List<DataObject> {
                DenseContinuous(perm),
                DenseDiscrete(perm),
                new SparseContinuousDataObject(SparseDoubles(), ContinuousFeatures(N), perm),
                new SparseDiscreteDataObject(SparseInts(), SparseDiscreteFeatures(), perm),
                new SparseBinaryDataObject(SparseBools(), BinaryFeatures(N), perm) }, Targets());
        }

        /// <summary>
        /// Thirty points in the plane, sample i of class i % 3 (boxed ints 0, 1, 2), around the
        /// centres (0, 0), (6, 0) and (0, 6).
        /// </summary>
        public static double[,] SeparablePoints(int numClasses = 3)
        {
            // Every offset has length under 1, so with centres 6 apart no point falls nearer
            // another class's centre.
            double[,] offsets = { { 0, 0 }, { 0.6, -0.2 }, { -0.4, 0.5 }, { 0.3, 0.4 }, { -0.5, -0.6 },
                                  { 0.8, 0.1 }, { -0.2, -0.9 }, { 0.1, 0.7 }, { -0.7, 0.2 }, { 0.4, -0.4 } };
            double[,] centres = { { 0, 0 }, { 6, 0 }, { 0, 6 } };
            // Ten points per class; numClasses must be at most 3, the number of rows in centres.
            double[,] points = new double[10 * numClasses, 2];
            for (int i = 0; i < points.GetLength(0); i++)
                for (int j = 0; j < 2; j++)
                    points[i, j] = centres[i % numClasses, j] + offsets[i / numClasses, j];
            return points;
        }

        public static ObjArray ClassTargets(int numSamples, int numClasses = 3)
        {
            ObjArray targets = new ObjArray(numSamples);
            // Boxed ints matching the class SeparablePoints gives sample i; AssertClassifies
            // compares them as objects with GetSortedTargets entries.
            for (int i = 0; i < numSamples; i++)
                targets[i] = i % numClasses;
            return targets;
        }

        public static DenseContinuousDataSet DenseContinuousSet(int numClasses = 3)
        {
            double[,] points = SeparablePoints(numClasses);
            return new DenseContinuousDataSet(new DenseContinuousDataObject(Dense(points)), ClassTargets(points.GetLength(0), numClasses));
        }

        public static SparseContinuousDataSet SparseContinuousSet()
        {
            double[,] points = SeparablePoints();
            // The same thirty points as the dense set, copied into a sparse 30 by 2 array with the
            // same targets.
            SparseDoubleArray data = new SparseDoubleArray(points.GetLength(0), 2);
            for (int i = 0; i < data.size0; i++)
                for (int j = 0; j < 2; j++)
                    data[i, j] = points[i, j];
            return new SparseContinuousDataSet(data, ClassTargets(data.size0), ContinuousFeatures(2));
        }

        /// <summary>
        /// Twenty samples of three features with three values, sample i of class i % 2: class 0
        /// takes the values 0 and 1, class 1 the values 2 and 1.
        /// </summary>
        public static int[,] SeparableValues()
        {
            int[,] values = new int[20, 3];
            for (int i = 0; i < 20; i++)
                for (int f = 0; f < 3; f++)
                    values[i, f] = (i / 2 + f) % 4 == 0 ? 1 : 2 * (i % 2);
            return values;
        }

        public static DenseDiscreteDataSet DenseDiscreteSet()
        {
            int[,] values = SeparableValues();
            IntArray data = new IntArray(values.GetLength(0), 3);
            for (int i = 0; i < data.size0; i++)
                for (int f = 0; f < 3; f++)
                    data[i, f] = values[i, f];
            // Three features of three values each and two classes, matching SeparableValues.
            return new DenseDiscreteDataSet(new DenseDiscreteDataObject(data, DiscreteFeatures(3, 3, 3)), ClassTargets(data.size0, 2));
        }

        public static SparseDiscreteDataSet SparseDiscreteSet()
        {
            int[,] values = SeparableValues();
            SparseIntArray data = new SparseIntArray(values.GetLength(0), 3);
            for (int i = 0; i < data.size0; i++)
                for (int f = 0; f < 3; f++)
                    data[i, f] = values[i, f];
            return new SparseDiscreteDataSet(data, ClassTargets(data.size0, 2), DiscreteFeatures(3, 3, 3));
        }

        /// <summary>
        /// The binary form of SeparableValues: value v of feature f sets column 3 * f + v.
        /// </summary>
        public static SparseBinaryDataSet SparseBinarySet()
        {
            int[,] values = SeparableValues();
            // Nine columns: three features times three values, each feature in its own block of
            // three.
            SparseBoolArray data = new SparseBoolArray(values.GetLength(0), 9);
            for (int i = 0; i < data.size0; i++)
                for (int f = 0; f < 3; f++)
                    data[i, 3 * f + values[i, f]] = true;
            List<SparseBinaryFeature> features = Enumerable.Range(0, 3)
                .Select(f => new SparseBinaryFeature("d" + f, 3 * f, 3, false, false, null, null)).ToList();
            return new SparseBinaryDataSet(data, ClassTargets(data.size0, 2), features);
        }

        /// <summary>
        /// A general set of a dense discrete group (the class, once in five the next class), a
        /// sparse binary group (column = class) and a dense continuous group (SeparablePoints).
        /// </summary>
        public static GeneralDataSet MixedSet()
        {
            double[,] points = SeparablePoints();
            int n = points.GetLength(0);
            // Rows are given explicitly because Perm with no arguments yields only N = 6 rows, not
            // thirty.
            IntArray perm = Perm(Enumerable.Range(0, n).ToArray());
            IntArray discrete = new IntArray(n, 1);
            SparseBoolArray binary = new SparseBoolArray(n, 3);
            for (int i = 0; i < n; i++)
            {
                // The value is the class except at multiples of 5, where it moves to the next
                // class. For example, i = 5 (class 2) gets (2 + 1) % 3 = 0, so this group alone
                // does not decide the class.
                discrete[i, 0] = (i % 3 + (i % 5 == 0 ? 1 : 0)) % 3;
                // The binary column equals the class of every sample.
                binary[i, i % 3] = true;
            }
            return new GeneralDataSet(new List<DataObject> {
                new DenseDiscreteDataObject(discrete, DiscreteFeatures(3), perm),
                new SparseBinaryDataObject(binary, BinaryFeatures(3), perm),
                new DenseContinuousDataObject(Dense(points), ContinuousFeatures(2), perm) }, ClassTargets(n));
        }

        public static int ArgMax(DoubleArray row)
        {
            // Strict comparison keeps the first maximum on ties; an empty or one-element row gives
            // 0.
            int arg = 0;
            for (int j = 1; j < row.Length; j++)
                if (row[j] > row[arg])
                    arg = j;
            return arg;
        }

        /// <summary>
        /// Every row of the output gives the highest probability to the sample's own class.
        /// </summary>
        public static void AssertClassifies(ClassifierOutput output, DataSet set)
        {
            // Column j of the output is taken to stand for GetSortedTargets()[j]. A sample passes
            // when its highest-probability column names its own target.
            for (int i = 0; i < set.NumSamples; i++)
                Assert.Equal(set.GetTarget(i), output.GetSortedTargets()[ArgMax(output.GetRow(i))]);
        }

        static int RowOf(IEnumerable sample)
        {
            switch (sample)
            {
                // DenseContinuous and DenseDiscrete put the row index in column 0; the double is
                // truncated to int.
                case DoubleArray d: return (int)d[0];
                case IntArray a: return a[0];
                // Samples from the diagonal sparse arrays have exactly one entry, at column r;
                // Single throws if a sample has none or several.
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
                // Dense sets are read through the shallow accessor and sparse sets through
                // GetDataSample; each yields a single group's sample, so one row is returned.
                case DenseContinuousDataSet d: d.GetDataSampleShallow(i, out DoubleArray x, out target); sample = x; break;
                case DenseDiscreteDataSet d: d.GetDataSampleShallow(i, out IntArray y, out target); sample = y; break;
                case SparseContinuousDataSet s: s.GetDataSample(i, out IEnumerable<ArrayEntry<double>> sc, out target); sample = sc; break;
                case SparseDiscreteDataSet s: s.GetDataSample(i, out IEnumerable<ArrayEntry<int>> sd, out target); sample = sd; break;
                case SparseBinaryDataSet s: s.GetDataSample(i, out IEnumerable<ArrayEntry<bool>> sb, out target); sample = sb; break;
                case GeneralDataSet g:
                    // A general set yields one sample per group, in the order the groups were
                    // given, and each is decoded separately.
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
            // The count is checked first so the loop covers every sample.
            Assert.Equal(rows.Length, set.NumSamples);
            for (int i = 0; i < rows.Length; i++)
            {
                object target;
                // Every group must agree on the row, so a group reordered differently from the
                // others fails here.
                Assert.All(RowsOf(set, i, out target), row => Assert.Equal(rows[i], row));
                // The target read with the sample must be the label of its source row (rows[i] = 4
                // needs "B") and must match GetTarget(i), so both ways of reading targets agree.
                Assert.Equal(Label(rows[i]), target);
                Assert.Equal(target, set.GetTarget(i));
            }
        }
    }
}
