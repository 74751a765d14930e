// Stand-in for the outside library ShoNS.Array (its dense arrays), written from the calls that
// the Classifier library makes; products, determinants and inverses are handed on to
// MathNet.Numerics.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using MathNet.Numerics.LinearAlgebra;
using ShoNS.MathFunc;

namespace ShoNS.Array
{
    /// <summary>
    /// A 2-D array, row-major. A view (row slice, transpose, diagonal) shares the storage of the
    /// array it was made from through an offset and a stride per dimension.
    /// </summary>
    [Serializable]
    public abstract class DenseArray<T, TSelf> : IEnumerable<T>
        where T : unmanaged
        where TSelf : DenseArray<T, TSelf>
    {
        protected T[] _data;
        protected int _offset;
        protected int _rowStride;
        protected int _colStride;

        protected DenseArray(T[] data, int offset, int rows, int cols, int rowStride, int colStride)
        {
            _data = data;
            _offset = offset;
            size0 = rows;
            size1 = cols;
            _rowStride = rowStride;
            _colStride = colStride;
        }

        /// <summary>
        /// Reads what SaveToStream wrote: the two sizes, then the elements; bytes after them are
        /// ignored.
        /// </summary>
        protected DenseArray(Stream stream)
        {
            BinaryReader reader = new BinaryReader(stream);
            size0 = reader.ReadInt32();
            size1 = reader.ReadInt32();
            byte[] bytes = reader.ReadBytes(size0 * size1 * Marshal.SizeOf<T>());
            _data = MemoryMarshal.Cast<byte, T>(bytes).ToArray();
            _rowStride = size1;
            _colStride = 1;
        }

        protected abstract TSelf Create(T[] data, int offset, int rows, int cols, int rowStride, int colStride);

        public int size0 { get; private set; }

        public int size1 { get; private set; }

        public int Length
        {
            get { return size0 * size1; }
        }

        public int[] Size
        {
            get { return new int[] { size0, size1 }; }
        }

        public virtual T this[int i, int j]
        {
            get { return _data[_offset + i * _rowStride + j * _colStride]; }
            set { _data[_offset + i * _rowStride + j * _colStride] = value; }
        }

        /// <summary>
        /// Linear index in row-major order.
        /// </summary>
        public T this[int i]
        {
            get { return this[i / size1, i % size1]; }
            set { this[i / size1, i % size1] = value; }
        }

        public TSelf CopyDeep()
        {
            return Create(this.ToArray(), 0, size0, size1, size1, 1);
        }

        public TSelf RowSliceShallow(int from, int step, int to)
        {
            return Create(_data, _offset + from * _rowStride, (to - from) / step + 1, size1, _rowStride * step, _colStride);
        }

        public TSelf RowSlice(int from, int step, int to)
        {
            return RowSliceShallow(from, step, to).CopyDeep();
        }

        public TSelf GetRows(List<int> rows)
        {
            TSelf result = Create(new T[rows.Count * size1], 0, rows.Count, size1, size1, 1);
            for (int i = 0; i < rows.Count; i++)
                for (int j = 0; j < size1; j++)
                    result[i, j] = this[rows[i], j];
            return result;
        }

        public TSelf TransposeShallow()
        {
            return Create(_data, _offset, size1, size0, _colStride, _rowStride);
        }

        public TSelf Transpose()
        {
            return TransposeShallow().CopyDeep();
        }

        public void FillVal(T value)
        {
            for (int i = 0; i < Length; i++)
                this[i] = value;
        }

        public void SaveToStream(Stream stream)
        {
            BinaryWriter writer = new BinaryWriter(stream);
            writer.Write(size0);
            writer.Write(size1);
            writer.Write(MemoryMarshal.AsBytes(this.ToArray().AsSpan()));
            writer.Flush();
        }

        public IEnumerator<T> GetEnumerator()
        {
            for (int i = 0; i < Length; i++)
                yield return this[i];
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }
    }

    [Serializable]
    public class IntArray : DenseArray<int, IntArray>
    {
        /// <summary>
        /// A 1 x n row vector.
        /// </summary>
        public IntArray(int n) : this(1, n) { }

        public IntArray(int rows, int cols) : base(new int[rows * cols], 0, rows, cols, cols, 1) { }

        public IntArray(Stream stream) : base(stream) { }

        protected IntArray(int[] data, int offset, int rows, int cols, int rowStride, int colStride)
            : base(data, offset, rows, cols, rowStride, colStride) { }

        protected override IntArray Create(int[] data, int offset, int rows, int cols, int rowStride, int colStride)
        {
            return new IntArray(data, offset, rows, cols, rowStride, colStride);
        }
    }

    [Serializable]
    public class DoubleArray : DenseArray<double, DoubleArray>
    {
        /// <summary>
        /// A 1 x n row vector.
        /// </summary>
        public DoubleArray(int n) : this(1, n) { }

        public DoubleArray(int rows, int cols) : base(new double[rows * cols], 0, rows, cols, cols, 1) { }

        public DoubleArray(Stream stream) : base(stream) { }

        DoubleArray(double[] data, int offset, int rows, int cols, int rowStride, int colStride)
            : base(data, offset, rows, cols, rowStride, colStride) { }

        protected override DoubleArray Create(double[] data, int offset, int rows, int cols, int rowStride, int colStride)
        {
            return new DoubleArray(data, offset, rows, cols, rowStride, colStride);
        }

        /// <summary>
        /// A 1 x n view of the main diagonal: writing to it writes into this array.
        /// </summary>
        public DoubleArray Diagonal
        {
            get { return Create(_data, _offset, 1, Math.Min(size0, size1), 0, _rowStride + _colStride); }
        }

        /// <summary>
        /// Returns the elements sorted ascending; idx[k] is the original linear index of the k-th
        /// smallest, ties kept in their original order.
        /// </summary>
        public DoubleArray SortIndex(out IntArray idx)
        {
            int[] order = Enumerable.Range(0, Length).OrderBy(i => this[i]).ToArray();
            DoubleArray sorted = new DoubleArray(size0, size1);
            idx = new IntArray(size0, size1);
            for (int k = 0; k < order.Length; k++)
            {
                idx[k] = order[k];
                sorted[k] = this[order[k]];
            }
            return sorted;
        }

        public double Dot(DoubleArray other)
        {
            double sum = 0;
            for (int i = 0; i < Length; i++)
                sum += this[i] * other[i];
            return sum;
        }

        DoubleArray Map(Func<int, double> value)
        {
            DoubleArray result = new DoubleArray(size0, size1);
            for (int i = 0; i < Length; i++)
                result[i] = value(i);
            return result;
        }

        public DoubleArray Add(DoubleArray other) { return Map(i => this[i] + other[i]); }

        public DoubleArray Sub(DoubleArray other) { return Map(i => this[i] - other[i]); }

        public DoubleArray Sub(double value) { return Map(i => this[i] - value); }

        public DoubleArray Mult(double value) { return Map(i => this[i] * value); }

        public DoubleArray Div(double value) { return Map(i => this[i] / value); }

        public DoubleArray ElementMult(DoubleArray other) { return Map(i => this[i] * other[i]); }

        public DoubleArray ElementDiv(DoubleArray other) { return Map(i => this[i] / other[i]); }

        /// <summary>
        /// Matrix product.
        /// </summary>
        public DoubleArray Mult(DoubleArray other)
        {
            return FromMatrix(ToMatrix() * other.ToMatrix());
        }

        public double Det()
        {
            return ToMatrix().Determinant();
        }

        public DoubleArray Inv()
        {
            return FromMatrix(ToMatrix().Inverse());
        }

        public void FillRand(GaussRand gaussRand)
        {
            for (int i = 0; i < Length; i++)
                this[i] = gaussRand.Next();
        }

        internal Matrix<double> ToMatrix()
        {
            return Matrix<double>.Build.Dense(size0, size1, (i, j) => this[i, j]);
        }

        internal static DoubleArray FromMatrix(Matrix<double> matrix)
        {
            DoubleArray result = new DoubleArray(matrix.RowCount, matrix.ColumnCount);
            for (int i = 0; i < matrix.RowCount; i++)
                for (int j = 0; j < matrix.ColumnCount; j++)
                    result[i, j] = matrix[i, j];
            return result;
        }
    }
}
