// Stand-in for the outside library ShoNS.Array (its sparse arrays and target arrays), written from
// the calls that the Classifier library makes.
using System;
using System.Collections.Generic;

namespace ShoNS.Array
{
    /// <summary>
    /// A stored entry of a sparse row.
    /// </summary>
    [Serializable]
    public struct ArrayEntry<T>
    {
        public ArrayEntry(int col, T val)
        {
            Col = col;
            Val = val;
        }

        public int Col { get; }

        public T Val { get; }
    }

    /// <summary>
    /// A sparse 2-D array: each row keeps its entries by ascending column. An absent entry reads
    /// as default(T), and setting default(T) removes the entry.
    /// </summary>
    [Serializable]
    public class SparseArray<T>
    {
        SortedDictionary<int, T>[] _rows;

        public SparseArray(int rows, int cols)
        {
            size0 = rows;
            size1 = cols;
            _rows = new SortedDictionary<int, T>[rows];
            for (int i = 0; i < rows; i++)
                _rows[i] = new SortedDictionary<int, T>();
        }

        public int size0 { get; private set; }

        public int size1 { get; private set; }

        public T this[int i, int j]
        {
            get
            {
                T value;
                return _rows[i].TryGetValue(j, out value) ? value : default(T);
            }
            set
            {
                if (EqualityComparer<T>.Default.Equals(value, default(T)))
                    _rows[i].Remove(j);
                else
                    _rows[i][j] = value;
            }
        }

        public IEnumerable<ArrayEntry<T>> RowElements(int row)
        {
            foreach (KeyValuePair<int, T> entry in _rows[row])
                yield return new ArrayEntry<T>(entry.Key, entry.Value);
        }

        /// <summary>
        /// The number of stored entries in the row.
        /// </summary>
        public int RowLength(int row)
        {
            return _rows[row].Count;
        }

        /// <summary>
        /// Copies the given rows, in that order, into the rows of target.
        /// </summary>
        internal void CopyRowsTo(SparseArray<T> target, List<int> rows)
        {
            for (int i = 0; i < rows.Count; i++)
                target._rows[i] = new SortedDictionary<int, T>(_rows[rows[i]]);
        }
    }

    [Serializable]
    public class SparseDoubleArray : SparseArray<double>
    {
        public SparseDoubleArray(int rows, int cols) : base(rows, cols) { }

        public SparseDoubleArray GetRowsSparse(List<int> rows)
        {
            SparseDoubleArray result = new SparseDoubleArray(rows.Count, size1);
            CopyRowsTo(result, rows);
            return result;
        }

        /// <summary>
        /// Rows from..to as a dense array.
        /// </summary>
        public DoubleArray RowSlice(int from, int step, int to)
        {
            DoubleArray result = new DoubleArray((to - from) / step + 1, size1);
            for (int i = 0; i < result.size0; i++)
                foreach (ArrayEntry<double> entry in RowElements(from + i * step))
                    result[i, entry.Col] = entry.Val;
            return result;
        }
    }

    [Serializable]
    public class SparseBoolArray : SparseArray<bool>
    {
        public SparseBoolArray(int rows, int cols) : base(rows, cols) { }

        public SparseBoolArray GetRowsSparse(List<int> rows)
        {
            SparseBoolArray result = new SparseBoolArray(rows.Count, size1);
            CopyRowsTo(result, rows);
            return result;
        }
    }

    /// <summary>
    /// A sparse int array that is also an IntArray: reading it as one goes through the sparse
    /// entries.
    /// </summary>
    [Serializable]
    public class SparseIntArray : IntArray
    {
        SparseArray<int> _entries;

        public SparseIntArray(int rows, int cols) : base(null, 0, rows, cols, 0, 0)
        {
            _entries = new SparseArray<int>(rows, cols);
        }

        public override int this[int i, int j]
        {
            get { return _entries[i, j]; }
            set { _entries[i, j] = value; }
        }

        public IEnumerable<ArrayEntry<int>> RowElements(int row)
        {
            return _entries.RowElements(row);
        }

        public int RowLength(int row)
        {
            return _entries.RowLength(row);
        }

        public SparseIntArray GetRowsSparse(List<int> rows)
        {
            SparseIntArray result = new SparseIntArray(rows.Count, size1);
            _entries.CopyRowsTo(result._entries, rows);
            return result;
        }

        public new SparseIntArray RowSlice(int from, int step, int to)
        {
            List<int> rows = new List<int>();
            for (int row = from; row <= to; row += step)
                rows.Add(row);
            return GetRowsSparse(rows);
        }
    }

    public interface IArray<T>
    {
        int Length { get; }

        T this[int i] { get; set; }
    }

    [Serializable]
    public class ObjArray : IArray<object>
    {
        object[] _items;

        public ObjArray(int n)
        {
            _items = new object[n];
        }

        public int Length
        {
            get { return _items.Length; }
        }

        public object this[int i]
        {
            get { return _items[i]; }
            set { _items[i] = value; }
        }
    }
}
