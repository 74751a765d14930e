/*
 * Describes the features of a classifier's data and wraps dense or sparse arrays of samples behind
 * a common DataObject base. Each Feature subclass records a data offset, a dimension count and a
 * pair of description/index maps, where a missing map is rebuilt from the other, and can deep-copy
 * itself and compare itself with another feature. Each DataObject subclass pairs one array with
 * its feature list and with a permutation array that maps a sample number to a stored row.
 * Reordering or subsetting samples therefore replaces only the permutation, and the data array
 * stays shared. GeneralDataObject combines several data objects over the same rows and numbers
 * their features consecutively across the groups.
 */
namespace Classifier
{
  using System;
  using System.Collections;
  using System.Collections.Generic;
  
#region Dense Feature Classes

  /// <summary>
  /// Base for the feature kinds below. Each subclass sets how many dimensions it spans through
  /// NumDim and overrides CopyDeep and VerifyFeature.
  /// </summary>
  [Serializable]
  public abstract class Feature
  {
    protected string _name;
    
    /// <summary>
    /// Two inverse maps between description strings and integer indexes. Either may be null; the
    /// property getters below rebuild a null one by inverting the other on first access.
    /// </summary>
    protected Dictionary<string, int> _descriptionToIndexMap;
    protected Dictionary<int, string> _indexToDescriptionMap;
    
    /// <summary>
    /// Stored as given and compared by every VerifyFeature override; nothing in this code derives
    /// it.
    /// </summary>
    protected int _dataOffset;

    public abstract int NumDim {get;}

    /// <summary>
    /// The maps are stored by reference, so a caller that keeps and edits them also changes this
    /// feature's maps.
    /// </summary>
    public Feature(string name, int dataOffset, 
        Dictionary<string, int> descriptionToIndexMap,
        Dictionary<int, string> indexToDescriptionMap)
    {
      _name = name;
      _dataOffset = dataOffset;
      _descriptionToIndexMap = descriptionToIndexMap;
      _indexToDescriptionMap = indexToDescriptionMap;
    }


    /// <summary>
    /// Throws ArgumentException unless a subclass overrides it; all three subclasses below override
    /// both this and VerifyFeature.
    /// </summary>
    public virtual Feature CopyDeep()
    {
      throw new ArgumentException("Feature.CopyDeep() not implemented");
    }

    public virtual bool VerifyFeature(Feature feature)
    {
      throw new ArgumentException("Feature.VerifyFeature() not implemented");
    }

    public string Name
    {
      get { return _name; }      
      // Every VerifyFeature override compares names, so renaming a feature makes it fail
      // verification against its earlier copies.
      set { _name = value; }
    }


    public int DataOffset
    {
      get { return _dataOffset; }
      set { _dataOffset = value; }
    }

    public Dictionary<string, int> DescriptionToIndexMap
    {
      get
      {
        // The map is built only when this one is null and the other is not; if both are null, null
        // is returned. Example: {0:"low", 1:"high"} becomes {"low":0, "high":1}. If two indexes
        // share one description, only one of them survives, because a later write overwrites the
        // key.
        if(_descriptionToIndexMap == null && _indexToDescriptionMap != null)
        {
          _descriptionToIndexMap = new Dictionary<string, int>();

          foreach(int indx in _indexToDescriptionMap.Keys)
          {
            string str = _indexToDescriptionMap[indx];
            _descriptionToIndexMap[str] = indx;
          }
        }
        
        return _descriptionToIndexMap;
      }
      
      set
      {
        // Replaces only this map; the other map is not updated, so the two can disagree
        // afterwards.
        _descriptionToIndexMap = value;
      }
    }

    public Dictionary<int, string> IndexToDescriptionMap
    {
      get
      {
        // Mirrors the getter above: the map is built from the description map only when this one
        // is null. Descriptions that map to the same index collapse to a single entry.
        if(_indexToDescriptionMap == null && _descriptionToIndexMap != null)
        {
          _indexToDescriptionMap = new Dictionary<int, string>();

          foreach(string str in _descriptionToIndexMap.Keys)
          {
            int indx = _descriptionToIndexMap[str];
            _indexToDescriptionMap[indx] = str;
          }
        }
        
        return _indexToDescriptionMap;
      }
      
      set
      {
        _indexToDescriptionMap = value;
      }
    }
  }

  /// <summary>
  /// A feature held as integer indexes in one column. NumDim is always 1, whatever the index count.
  /// </summary>
  [Serializable]
  public class DiscreteFeature : Feature
  {
    private int _numDataIndexes;
    private int _totalNumIndexes;

    private bool _allowNullValues;
    /// <summary>
    /// Besides the flags, the constructor fixes _totalNumIndexes from the data index count.
    /// </summary>
    private bool _allowOutOfRangeValues; // if true, then _numDataIndexes must be less than total num indexes
    
    public DiscreteFeature(string name, int dataOffset, 
        int numDataIndex, 
        bool allowNullValues, 
        bool allowOutOfRangeValues, 
        Dictionary<string, int> descriptionToIndexMap,
        Dictionary<int, string> indexToDescriptionMap)
      : base(name, dataOffset, descriptionToIndexMap, indexToDescriptionMap)
    {
      _numDataIndexes = numDataIndex;
      _allowNullValues = allowNullValues;
      _allowOutOfRangeValues = allowOutOfRangeValues;

      // One extra index is reserved when out-of-range values are allowed. For example,
      // numDataIndex 5 gives TotalNumIndexes 6 with the flag set and 5 without it.
      if(allowOutOfRangeValues)
        _totalNumIndexes = _numDataIndexes + 1;
      else
        _totalNumIndexes = _numDataIndexes;
    }
    
    /// <summary>
    /// Copies both maps entry by entry into new dictionaries, so editing the copy's maps leaves
    /// this feature's maps untouched. A null or empty source map becomes an empty dictionary. The
    /// constructor recomputes TotalNumIndexes from the copied flag.
    /// </summary>
    public override Feature CopyDeep()
    {
      Dictionary<string, int> descriptionToIndexMap = new Dictionary<string, int>();
      Dictionary<int, string> indexToDescriptionMap = new Dictionary<int, string>();
      
      
      if(_descriptionToIndexMap != null && _descriptionToIndexMap.Count > 0)
      {
        foreach(string str in _descriptionToIndexMap.Keys)
        {
          descriptionToIndexMap[str] = _descriptionToIndexMap[str];
        }
      }

      if(_indexToDescriptionMap != null && _indexToDescriptionMap.Count > 0)
      {
        foreach(int indx in _indexToDescriptionMap.Keys)
        {
          indexToDescriptionMap[indx] = _indexToDescriptionMap[indx];
        }
      }
      
      DiscreteFeature df = new DiscreteFeature(_name, _dataOffset, _numDataIndexes, _allowNullValues, _allowOutOfRangeValues, descriptionToIndexMap, indexToDescriptionMap);

      return df;
    }

    /// <summary>
    /// A null argument, or one that is not a DiscreteFeature, gives false because the as cast
    /// yields null; subclasses pass the type test. Otherwise every check runs, and a mismatch in
    /// offset, total index count or name gives false. NumDataIndexes, the null flag and the maps
    /// are not compared directly.
    /// </summary>
    public override bool VerifyFeature(Feature feature)
    {
      bool retVal = true;

      // verify base class information
      DiscreteFeature df;
      if((df = feature as DiscreteFeature) != null)
      {
        if(df.DataOffset != _dataOffset)
        {
          retVal = false;
        }

        // this is redundant, but just to cover all bases, we'll go ahead and check values
        // derived from _numDataIndexes and _allowNullValues and _allowOutOfRangeValues
        if(df.TotalNumIndexes != _totalNumIndexes)
        {
          retVal = false;
        }

        if(df.Name != _name)
        {
          retVal = false;
        }

      }
      else
      {
        retVal = false;
      }
      
      return retVal;
    }

    public int NumDataIndexes
    {
      get { return _numDataIndexes; }
    }

    public int TotalNumIndexes
    {
      get { return _totalNumIndexes; }
    }

    public bool AllowNullValues
    {
      get { return _allowNullValues; }
      set { _allowNullValues = value; }
    }

    /// <summary>
    /// Changing this flag after construction leaves TotalNumIndexes as the constructor computed it.
    /// </summary>
    public bool AllowOutOfRangeValues
    {
      get { return _allowOutOfRangeValues; }
      set { _allowOutOfRangeValues = value; }
    }
    
    /// <summary>
    /// Each discrete feature takes one column, which matches DenseDiscreteDataObject's rule of one
    /// data column per feature.
    /// </summary>
    public override int NumDim
    {
      get 
      { 
        return 1; 
      }
    }
  }
  
  /// <summary>
  /// Uses the same index bookkeeping as DiscreteFeature but spans one dimension per index. NumDim
  /// equals TotalNumIndexes, so 5 data indexes with out-of-range values allowed give 6 dimensions.
  /// </summary>
  [Serializable]
  public class SparseBinaryFeature : Feature
  {
    private int _numDataIndexes;
    private int _totalNumIndexes;
    
    private bool _allowNullValues;
    private bool _allowOutOfRangeValues; // if true, then _numDataIndexes must be less than total num indexes
    
    public SparseBinaryFeature(string name, int dataOffset, 
        int numDataIndex, 
        bool allowNullValues, 
        bool allowOutOfRangeValues,
        Dictionary<string, int> descriptionToIndexMap,
        Dictionary<int, string> indexToDescriptionMap)
      : base(name, dataOffset, descriptionToIndexMap, indexToDescriptionMap)
    {
      _numDataIndexes = numDataIndex;
      _allowNullValues = allowNullValues;
      _allowOutOfRangeValues = allowOutOfRangeValues;

      // Same rule as DiscreteFeature: one extra index is added when out-of-range values are
      // allowed.
      if(allowOutOfRangeValues)
        _totalNumIndexes = _numDataIndexes + 1;
      else
        _totalNumIndexes = _numDataIndexes;
    }
    
    public int NumDataIndexes
    {
      get { return _numDataIndexes; }
    }

    public int TotalNumIndexes
    {
      get { return _totalNumIndexes; }
    }

    /// <summary>
    /// Same map-copying scheme as DiscreteFeature.CopyDeep. Empty or null maps come back as empty
    /// dictionaries, and the total index count is recomputed by the constructor.
    /// </summary>
    public override Feature CopyDeep()
    {      
      Dictionary<string, int> descriptionToIndexMap = new Dictionary<string, int>();
      Dictionary<int, string> indexToDescriptionMap = new Dictionary<int, string>();
      
      
      if(_descriptionToIndexMap != null && _descriptionToIndexMap.Count > 0)
      {
        foreach(string str in _descriptionToIndexMap.Keys)
        {
          descriptionToIndexMap[str] = _descriptionToIndexMap[str];
        }
      }

      if(_indexToDescriptionMap != null && _indexToDescriptionMap.Count > 0)
      {
        foreach(int indx in _indexToDescriptionMap.Keys)
        {
          indexToDescriptionMap[indx] = _indexToDescriptionMap[indx];
        }
      }
      
      SparseBinaryFeature sbf = new SparseBinaryFeature(_name, _dataOffset, _numDataIndexes, _allowNullValues, _allowOutOfRangeValues, descriptionToIndexMap, indexToDescriptionMap);

      return sbf;
    }

    /// <summary>
    /// Unlike DiscreteFeature, this also compares NumDataIndexes. Take 5 data indexes with the
    /// out-of-range flag and 6 without it: both totals are 6, but the split differs, so the result
    /// is false.
    /// </summary>
    public override bool VerifyFeature(Feature feature)
    {
      bool retVal = true;

      // verify base class information
      SparseBinaryFeature df;
      if((df = feature as SparseBinaryFeature) != null)
      {
        if(df.DataOffset != _dataOffset)
        {
          retVal = false;
        }

        if(df.NumDataIndexes != _numDataIndexes)
        {
          retVal = false;
        }
        
        if(df.TotalNumIndexes != _totalNumIndexes)
        {
          retVal = false;
        }
        
        if(df.Name != _name)
        {
          retVal = false;
        }        
      }
      else
      {
        retVal = false;
      }
      
      return retVal;
    }

    public override int NumDim
    {
      get 
      { 
        return _totalNumIndexes; 
      }
    }
  }
  
  /// <summary>
  /// A block of real-valued dimensions whose count is passed in directly rather than derived from
  /// indexes.
  /// </summary>
  [Serializable]
  public class ContinuousFeature : Feature
  {
    private int _numDim;

    public ContinuousFeature(string name, int dataOffset, int numDim, Dictionary<string, int> descriptionToIndexMap, Dictionary<int, string> indexToDescriptionMap)
      : base(name, dataOffset, descriptionToIndexMap, indexToDescriptionMap)
    {
      _numDim = numDim;
    }
    
    public override int NumDim
    {
      get 
      { 
        return _numDim; 
      }
    }

    /// <summary>
    /// Same map-copying scheme as the other features; the dimension count is carried over
    /// unchanged.
    /// </summary>
    public override Feature CopyDeep()
    {
      Dictionary<string, int> descriptionToIndexMap = new Dictionary<string, int>();
      Dictionary<int, string> indexToDescriptionMap = new Dictionary<int, string>();
      
      
      if(_descriptionToIndexMap != null && _descriptionToIndexMap.Count > 0)
      {
        foreach(string str in _descriptionToIndexMap.Keys)
        {
          descriptionToIndexMap[str] = _descriptionToIndexMap[str];
        }
      }

      if(_indexToDescriptionMap != null && _indexToDescriptionMap.Count > 0)
      {
        foreach(int indx in _indexToDescriptionMap.Keys)
        {
          indexToDescriptionMap[indx] = _indexToDescriptionMap[indx];
        }
      }
      
      ContinuousFeature cf = new ContinuousFeature(_name, _dataOffset, _numDim, descriptionToIndexMap, indexToDescriptionMap);

      return cf;
    }

    public override bool VerifyFeature(Feature feature)
    {
      bool retVal = true;

      // verify base class information
      ContinuousFeature df;
      if((df = feature as ContinuousFeature) != null)
      {
        if(df.DataOffset != _dataOffset)
        {
          retVal = false;
        }
        
        // For a ContinuousFeature, the NumDim property returns its _numDim, so this compares the
        // stored counts.
        if(df.NumDim != _numDim)
        {
          retVal = false;
        }
        
        if(df.Name != _name)
        {
          retVal = false;
        }

      }
      else
      {
        retVal = false;
      }
      
      return retVal;
    }
  }

  
#endregion

#region Data Object Classes



  /// <summary>
  /// Common base for sample containers. Subclasses supply NumSamples, NumFeatures and GetFeature,
  /// and their constructors set _numDim and the permutation array.
  /// </summary>
  [Serializable]
  public abstract class DataObject
  {    
    protected int _numDim;
    /// <summary>
    /// Sample i reads stored row _permutationArray[i]. Each subclass reports this array's length,
    /// not the data's row count, as NumSamples.
    /// </summary>
    protected ShoNS.Array.IntArray _permutationArray;
    
    public abstract int NumSamples {get;}
    public abstract int NumFeatures {get;}

    public abstract Feature GetFeature(int i);

    public virtual int NumDim
    {
      get 
      {
        return _numDim;  
      }
    }
    
    /// <summary>
    /// The array is stored by reference. Later writes into it reorder or subset this object's
    /// samples without touching the data.
    /// </summary>
    public ShoNS.Array.IntArray PermutationArray
    {
      get {return _permutationArray;}
      set {_permutationArray = value;}
    }

    /// <summary>
    /// Returns null here; every DataObject subclass in this code overrides it.
    /// </summary>
    public virtual DataObject GetRowDataObject(List<int> desiredRows)
    {
      return null;
    }
  } // end DataObject


  /// <summary>
  /// An integer matrix with one column per DiscreteFeature, read row by row through the
  /// permutation.
  /// </summary>
  [Serializable]
  public class DenseDiscreteDataObject : DataObject
  {
    protected ShoNS.Array.IntArray _data;
    protected List<DiscreteFeature> _discreteFeatureList;


    public DenseDiscreteDataObject(ShoNS.Array.IntArray data,
        List<DiscreteFeature> discreteFeatureList)
    {
      // Both array-taking constructors of this class throw before setting any field. They throw on
      // null data or a null list, zero rows, an empty list, or a column count that differs from
      // the feature count.
      if(data == null)                        throw new ArgumentNullException("data is null");
      if(discreteFeatureList == null)      throw new ArgumentNullException("discreteFeatureList is null");

      if(data.size0 == 0)                     throw new ArgumentOutOfRangeException("data.size0 == 0");
      if(discreteFeatureList.Count == 0)   throw new ArgumentOutOfRangeException("discreteFeatureList.Count == 0");
      if(data.size1 != discreteFeatureList.Count)
        throw new ArgumentException("discreteFeatureList.Count does not match number of columns in data");

      _data = data;
      _discreteFeatureList = discreteFeatureList;
      _numDim = 0;

      // Sums the feature dimensions. Since DiscreteFeature.NumDim is fixed at 1, the total equals
      // the column count.
      foreach(DiscreteFeature df in _discreteFeatureList)
      {
        _numDim += df.NumDim;
      }

      // Identity permutation: with 4 rows it is [0,1,2,3], so sample i reads row i.
      _permutationArray = new ShoNS.Array.IntArray(data.size0);
      for(int i=0; i<_permutationArray.Length; i++)
        _permutationArray[i] = i;
    }

    // constructor for subsets
    public DenseDiscreteDataObject(ShoNS.Array.IntArray data,
        List<DiscreteFeature> discreteFeatureList,
        ShoNS.Array.IntArray permutationArray)
    {
      if(data == null)                        throw new ArgumentNullException("data is null");
      if(discreteFeatureList == null)      throw new ArgumentNullException("discreteFeatureList is null");

      if(data.size0 == 0)                     throw new ArgumentOutOfRangeException("data.size0 == 0");
      if(discreteFeatureList.Count == 0)   throw new ArgumentOutOfRangeException("discreteFeatureList.Count == 0");
      if(data.size1 != discreteFeatureList.Count)
        throw new ArgumentException("discreteFeatureList.Count does not match number of columns in data");

      _data = data;
      _discreteFeatureList = discreteFeatureList;
      _numDim = 0;

      foreach(DiscreteFeature df in _discreteFeatureList)
      {
        _numDim += df.NumDim;
      }

      // The permutation is kept as given and is not checked against the row count; its length sets
      // NumSamples.
      _permutationArray = permutationArray;
    }


    /// <summary>
    /// Shares the data array and the feature list with dataObj and replaces only the permutation. A
    /// write to the data through either object is seen by both.
    /// </summary>
    public DenseDiscreteDataObject(DenseDiscreteDataObject dataObj, ShoNS.Array.IntArray permutationArray)
    {
      this._data = dataObj._data;
      this._discreteFeatureList = dataObj._discreteFeatureList;
      this._numDim = dataObj._numDim;
      
      this._permutationArray = permutationArray;
    }


    public override int NumSamples
    {
      get {return _permutationArray.Length;}
    }

    public override int NumFeatures
    {
      get {return _discreteFeatureList.Count;}
    }

    public override Feature GetFeature(int i)
    {
      return _discreteFeatureList[i];
    }

    // this is a shallow copy
    public ShoNS.Array.IntArray GetDataSampleShallow(int sampleNum)
    {
      // Only the upper bound is checked. The sample number and the permutation length are printed
      // to the console before the throw.
      if(sampleNum >= _permutationArray.Length)
      {
        Console.WriteLine("sampleNum = {0}, permutationArray length = {1}", sampleNum, _permutationArray.Length);
        throw new ArgumentException("sampleNum too large");
      }

      // The sample number goes through the permutation first: with permutation [3,0], sample 0
      // reads stored row 3.
      ShoNS.Array.IntArray vec = _data.RowSliceShallow(_permutationArray[sampleNum], 1, _permutationArray[sampleNum]);
      
      return vec;
    }
    
    public ShoNS.Array.IntArray GetDataSampleDeep(int sampleNum)
    {
      // Uses the same permuted row lookup as the shallow version, but without its own bounds
      // check.
      return _data.RowSlice(_permutationArray[sampleNum], 1, _permutationArray[sampleNum]);
    }


    /// <summary>
    /// desiredRows index the stored rows directly, not through the permutation. The result gets a
    /// fresh identity permutation over the picked rows and shares this object's feature list.
    /// </summary>
    public override DataObject GetRowDataObject(List<int> desiredRows)
    {
      // construct the data array
      ShoNS.Array.IntArray tempData = _data.GetRows(desiredRows);

      // construct the data object
      DenseDiscreteDataObject ddo = new DenseDiscreteDataObject(tempData, _discreteFeatureList);

      return ddo;
    }

    
    public List<DiscreteFeature> GetFeatures()
    {
      return _discreteFeatureList;
    }
  } // end DenseDiscreteDataObject

  /// <summary>
  /// Sparse integer counterpart of DenseDiscreteDataObject. Its constructors do not check their
  /// arguments.
  /// </summary>
  [Serializable]
  public class SparseDiscreteDataObject : DataObject
  {
    protected ShoNS.Array.SparseIntArray _data;
    protected List<DiscreteFeature> _discreteFeatureList;

    public SparseDiscreteDataObject(ShoNS.Array.SparseIntArray data,
        List<DiscreteFeature> discreteFeatureList)
    {
      _data = data;
      _discreteFeatureList = discreteFeatureList;
      _numDim = 0;

      foreach(DiscreteFeature df in _discreteFeatureList)
      {
        _numDim += df.NumDim;
      }

      _permutationArray = new ShoNS.Array.IntArray(data.size0);
      for(int i=0; i<_permutationArray.Length; i++)
        _permutationArray[i] = i;

    }

    public SparseDiscreteDataObject(ShoNS.Array.SparseIntArray data,
        List<DiscreteFeature> discreteFeatureList,
        ShoNS.Array.IntArray permutationArray)
    {
      _data = data;
      _discreteFeatureList = discreteFeatureList;
      _numDim = 0;

      foreach(DiscreteFeature df in _discreteFeatureList)
      {
        _numDim += df.NumDim;
      }

      _permutationArray = permutationArray;
    }

    public SparseDiscreteDataObject(SparseDiscreteDataObject dataObj, ShoNS.Array.IntArray permutationArray)
    {
      this._data = dataObj._data;
      this._discreteFeatureList = dataObj._discreteFeatureList;
      this._numDim = dataObj._numDim;
      
      this._permutationArray = permutationArray;
    }

    public override int NumSamples
    {
      get {return _permutationArray.Length;}
    }

    public override int NumFeatures
    {
      get {return _discreteFeatureList.Count;}
    }

    public List<DiscreteFeature> DiscreteFeatures
    {
      get {return _discreteFeatureList;}
    }

    public override Feature GetFeature(int i)
    {
      return _discreteFeatureList[i];
    }
    
    /// <summary>
    /// Yields the stored entries of the permuted row as the sparse array enumerates them.
    /// </summary>
    public IEnumerable<ShoNS.Array.ArrayEntry<int> > GetDataSampleShallow(int sampleNum)
    {
        if(sampleNum >= _permutationArray.Length)
        {
          Console.WriteLine("sampleNum = {0}, permutationArray length = {1}", sampleNum, _permutationArray.Length);
          throw new ArgumentException("sampleNum too large");
        }

        IEnumerable<ShoNS.Array.ArrayEntry<int> > rowElements = _data.RowElements(_permutationArray[sampleNum]);
        return rowElements;
    }

    public ShoNS.Array.IntArray GetDataSampleDeep(int sampleNum)
    {
        return (ShoNS.Array.SparseIntArray)_data.RowSlice(_permutationArray[sampleNum], 1, _permutationArray[sampleNum]);
    }
    
    /// <summary>
    /// The row index goes through the permutation, and the column index is used as is. With
    /// permutation [2,5], GetDataValue(1, 3) reads stored cell [5,3].
    /// </summary>
    public int GetDataValue(int indx0, int indx1)
    {
      return _data[_permutationArray[indx0], indx1];
    }

    /// <summary>
    /// Writes into the data array, which is shared with any object built from this one by the copy
    /// constructor, so they all see the new value.
    /// </summary>
    public void SetDataValue(int indx0, int indx1, int val)
    {
      _data[_permutationArray[indx0], indx1] = val;
    }

    public override DataObject GetRowDataObject(List<int> desiredRows)
    {
      // construct the data array
      ShoNS.Array.SparseIntArray tempData = _data.GetRowsSparse(desiredRows);

      // construct the data object
      SparseDiscreteDataObject ddo = new SparseDiscreteDataObject(tempData, _discreteFeatureList);

      return ddo;
    }
    
    public List<DiscreteFeature> GetFeatures()
    {
      return _discreteFeatureList;
    }
    
    /// <summary>
    /// Passes the library's RowLength for the stored row that this sample maps to.
    /// </summary>
    public int RowLength(int sampleNum)
    {
      int retVal = _data.RowLength(_permutationArray[sampleNum]);
      return retVal;
    }
  } // end SparseDiscreteDataObject

  /// <summary>
  /// A real-valued matrix whose columns are split among ContinuousFeatures, read through the
  /// permutation.
  /// </summary>
  [Serializable]
  public class DenseContinuousDataObject : DataObject
  {
    protected ShoNS.Array.DoubleArray _data;
    protected List<ContinuousFeature> _continuousFeatureList;

    
    // create one feature that encompasses the entire dataset
    public DenseContinuousDataObject(ShoNS.Array.DoubleArray data)
    {
      // Wraps all columns in one ContinuousFeature with an empty name, offset 0, no maps and
      // NumDim equal to the column count. For example, a 100x20 array gives one feature of 20
      // dimensions.
      _data = data;
      ContinuousFeature cf = new ContinuousFeature("", 0, data.size1, null, null);
      _continuousFeatureList = new List<ContinuousFeature>();
      _continuousFeatureList.Add(cf);
      _numDim = data.size1;

      _permutationArray = new ShoNS.Array.IntArray(data.size0);
      for(int i=0; i<_permutationArray.Length; i++)
        _permutationArray[i] = i;
    }
    
    
    public DenseContinuousDataObject(ShoNS.Array.DoubleArray data,
        List<ContinuousFeature> continuousFeatureList)
    {
      _data = data;
      _continuousFeatureList = continuousFeatureList;
      _numDim = 0;

      foreach(ContinuousFeature df in _continuousFeatureList)
      {
        _numDim += df.NumDim;
      }
      
      _permutationArray = new ShoNS.Array.IntArray(data.size0);
      for(int i=0; i<_permutationArray.Length; i++)
        _permutationArray[i] = i;
    }

    // constructor for subsets
    public DenseContinuousDataObject(ShoNS.Array.DoubleArray data,
        List<ContinuousFeature> continuousFeatureList,
        ShoNS.Array.IntArray permutationArray)
    {
      _data = data;
      _continuousFeatureList = continuousFeatureList;
      _numDim = 0;

      foreach(ContinuousFeature df in _continuousFeatureList)
      {
        _numDim += df.NumDim;
      }

      _permutationArray = permutationArray;
    }


    /// <summary>
    /// Shares the data and the features and replaces only the permutation, as the
    /// DenseDiscreteDataObject copy constructor does.
    /// </summary>
    public DenseContinuousDataObject(DenseContinuousDataObject dataObj, ShoNS.Array.IntArray permutationArray)
    {
      this._data = dataObj._data;
      this._continuousFeatureList = dataObj._continuousFeatureList;
      this._numDim = dataObj._numDim;
      
      this._permutationArray = permutationArray;
    }

    public override int NumSamples
    {
      get {return _permutationArray.Length;}
    }

    public override int NumFeatures
    {
      get {return _continuousFeatureList.Count;}
    }

    // this assumes that a continuous data object contains only one feature
    public ShoNS.Array.DoubleArray GetCol(int col)
    {
      // Builds a new NumSamples x 1 column in permutation order. With permutation [2,0], element 0
      // is data[2,col] and element 1 is data[0,col]. col is a raw array column, not a feature
      // number.
      ShoNS.Array.DoubleArray vec = new ShoNS.Array.DoubleArray(_permutationArray.Length, 1);
      for(int i=0; i<vec.Length; i++)
      {
        vec[i] = _data[_permutationArray[i], col];
      }

      return vec;
    }

    public override Feature GetFeature(int i)
    {
      return _continuousFeatureList[i];
    }
    
    // this assumes that a continuous data object contains only one feature
    // this is a shallow copy
    public ShoNS.Array.DoubleArray GetDataSampleShallow(int sampleNum)
    {
      if(sampleNum >= _permutationArray.Length)
      {
        Console.WriteLine("sampleNum = {0}, permutationArray length = {1}", sampleNum, _permutationArray.Length);
        throw new ArgumentException("sampleNum too large");
      }

      ShoNS.Array.DoubleArray vec = _data.RowSliceShallow(_permutationArray[sampleNum], 1, _permutationArray[sampleNum]);
      
      return vec;
    }
    
    public ShoNS.Array.DoubleArray GetDataSampleDeep(int sampleNum)
    {
      return _data.RowSlice(_permutationArray[sampleNum], 1, _permutationArray[sampleNum]);
    }


    /// <summary>
    /// Same rule as the other objects: stored rows are picked directly, the result gets an identity
    /// permutation, and the features are shared.
    /// </summary>
    public override DataObject GetRowDataObject(List<int> desiredRows)
    {
      // construct the data array
      ShoNS.Array.DoubleArray tempData = _data.GetRows(desiredRows);

      // construct the data object
      DenseContinuousDataObject ddo = new DenseContinuousDataObject(tempData, _continuousFeatureList);

      return ddo;
    }
    
    public List<ContinuousFeature> GetFeatures()
    {
      return _continuousFeatureList;
    }

  } // end DenseContinuousDataObject

  /// <summary>
  /// A sparse real-valued matrix described by ContinuousFeatures. Its constructors do not check
  /// their arguments.
  /// </summary>
  [Serializable]
  public class SparseContinuousDataObject : DataObject
  {
    protected ShoNS.Array.SparseDoubleArray _data;
    protected List<ContinuousFeature> _continuousFeatureList;
    
    
    public SparseContinuousDataObject(ShoNS.Array.SparseDoubleArray data,
        List<ContinuousFeature> continuousFeatureList)
    {
      _data = data;
      _continuousFeatureList = continuousFeatureList;
      _numDim = 0;

      foreach(ContinuousFeature df in _continuousFeatureList)
      {
        _numDim += df.NumDim;
      }
      
      _permutationArray = new ShoNS.Array.IntArray(data.size0);
      for(int i=0; i<_permutationArray.Length; i++)
        _permutationArray[i] = i;
    }

    // constructor for subsets
    public SparseContinuousDataObject(ShoNS.Array.SparseDoubleArray data,
        List<ContinuousFeature> continuousFeatureList,
        ShoNS.Array.IntArray permutationArray)
    {
      _data = data;
      _continuousFeatureList = continuousFeatureList;
      _numDim = 0;

      foreach(ContinuousFeature df in _continuousFeatureList)
      {
        _numDim += df.NumDim;
      }

      _permutationArray = permutationArray;
    }

    public SparseContinuousDataObject(SparseContinuousDataObject dataObj, ShoNS.Array.IntArray permutationArray)
    {
      this._data = dataObj._data;
      this._continuousFeatureList = dataObj._continuousFeatureList;
      this._numDim = dataObj._numDim;
      
      this._permutationArray = permutationArray;
    }

    public override int NumSamples
    {
      get {return _permutationArray.Length;}
    }

    public override int NumFeatures
    {
      get {return _continuousFeatureList.Count;}
    }

    public override Feature GetFeature(int i)
    {
      return _continuousFeatureList[i];
    }
    
    public IEnumerable<ShoNS.Array.ArrayEntry<double> > GetDataSampleShallow(int sampleNum)
    {
        if(sampleNum >= _permutationArray.Length)
        {
          Console.WriteLine("sampleNum = {0}, permutationArray length = {1}", sampleNum, _permutationArray.Length);
          throw new ArgumentException("sampleNum too large");
        }

        // Yields only the entries stored for the permuted row.
        IEnumerable<ShoNS.Array.ArrayEntry<double> > rowElements = _data.RowElements(_permutationArray[sampleNum]);
        return rowElements;
    }

    public ShoNS.Array.DoubleArray GetDataSampleDeep(int sampleNum)
    {
        // Same permuted lookup as the shallow version, without the bounds check.
        int ind = _permutationArray[sampleNum];
        return _data.RowSlice(ind,1,ind);
    }
    
    public double GetDataValue(int indx0, int indx1)
    {
      return _data[_permutationArray[indx0],indx1];
    }

    public void SetDataValue(int indx0, int indx1, double val)
    {
      // Writes through the permutation into the shared sparse array, as in
      // SparseDiscreteDataObject.
      _data[_permutationArray[indx0], indx1] = val;
    }

    public override DataObject GetRowDataObject(List<int> desiredRows)
    {
      // construct the data array
      ShoNS.Array.SparseDoubleArray tempData = _data.GetRowsSparse(desiredRows);

      // construct the data object
      SparseContinuousDataObject ddo = new SparseContinuousDataObject(tempData, _continuousFeatureList);

      return ddo;
    }

    public List<ContinuousFeature> GetFeatures()
    {
      return _continuousFeatureList;
    }
    

    public int RowLength(int sampleNum)
    {
      int retVal = _data.RowLength(_permutationArray[sampleNum]);
      return retVal;
    }

  } // end SparseContinuousDataObject
  
  /// <summary>
  /// A sparse boolean matrix described by SparseBinaryFeatures. NumDim adds up each feature's
  /// TotalNumIndexes, so features of 4 and 6 indexes give 10.
  /// </summary>
  [Serializable]
  public class SparseBinaryDataObject : DataObject
  {
    protected ShoNS.Array.SparseBoolArray _data;
    protected List<SparseBinaryFeature> _sparseBinaryFeatureList;

    public SparseBinaryDataObject(ShoNS.Array.SparseBoolArray data,
        List<SparseBinaryFeature> sparseBinaryFeatureList)
    {
      _data = data;
      _sparseBinaryFeatureList = sparseBinaryFeatureList;
      _numDim = 0;

      foreach(SparseBinaryFeature sbf in _sparseBinaryFeatureList)
      {
        _numDim += sbf.NumDim;
      }

      _permutationArray = new ShoNS.Array.IntArray(data.size0);
      for(int i=0; i<_permutationArray.Length; i++)
        _permutationArray[i] = i;
    }

    public SparseBinaryDataObject(ShoNS.Array.SparseBoolArray data,
        List<SparseBinaryFeature> sparseBinaryFeatureList,
        ShoNS.Array.IntArray permutationArray)
    {
      _data = data;
      _sparseBinaryFeatureList = sparseBinaryFeatureList;
      _numDim = 0;

      foreach(SparseBinaryFeature sbf in _sparseBinaryFeatureList)
      {
        _numDim += sbf.NumDim;
      }

      _permutationArray = permutationArray;
    }

    public SparseBinaryDataObject(SparseBinaryDataObject dataObj, ShoNS.Array.IntArray permutationArray)
    {
      this._data = dataObj._data;
      this._sparseBinaryFeatureList = dataObj._sparseBinaryFeatureList;
      this._numDim = dataObj._numDim;
      
      this._permutationArray = permutationArray;
    }

    public override int NumSamples
    {
      get {return _permutationArray.Length;}
    }

    public override int NumFeatures
    {
      get {return _sparseBinaryFeatureList.Count;}
    }

    public override Feature GetFeature(int i)
    {
      return _sparseBinaryFeatureList[i];
    }
    
    public IEnumerable<ShoNS.Array.ArrayEntry<bool> > GetDataSampleShallow(int sampleNum)
    {
        if(sampleNum >= _permutationArray.Length)
        {
          Console.WriteLine("sampleNum = {0}, permutationArray length = {1}", sampleNum, _permutationArray.Length);
          throw new ArgumentException("sampleNum too large");
        }

        // Yields the stored entries of the row that this sample maps to through the permutation.
        return _data.RowElements(_permutationArray[sampleNum]);
    }

    public override DataObject GetRowDataObject(List<int> desiredRows)
    {
      // construct the data array
      ShoNS.Array.SparseBoolArray tempData = _data.GetRowsSparse(desiredRows);

      // construct the data object
      SparseBinaryDataObject sbdo = new SparseBinaryDataObject(tempData, _sparseBinaryFeatureList);

      return sbdo;
    }
  } // end SparseBinaryDataObject

  /// <summary>
  /// A data object made of several groups (data objects of any kind) over the same rows. The
  /// groups hold the permutation; features count across the groups in order.
  /// </summary>
  [Serializable]
  public class GeneralDataObject : DataObject
  {
    /// <summary>
    /// Groups in order. Feature numbers and dimensions are counted across them in this order.
    /// </summary>
    protected List<DataObject> _dataObjectList;

    /// <summary>
    /// Sums the groups' dimensions. No permutation is set here, so this object's own
    /// PermutationArray stays null unless it is assigned.
    /// </summary>
    public GeneralDataObject(List<DataObject> dataObjectList)
    {
      _dataObjectList = dataObjectList;
      _numDim = 0;

      foreach(DataObject dataObject in _dataObjectList)
      {
        _numDim += dataObject.NumDim;
      }
    }

    public List<DataObject> DataObjectList
    {
      get {return _dataObjectList;}
    }

    public override int NumSamples
    {
      // Taken from the first group alone, which relies on all groups covering the same rows.
      get {return _dataObjectList[0].NumSamples;}
    }

    public override int NumFeatures
    {
      get
      {
        // Recomputed on every call by summing the groups' feature counts.
        int numFeatures = 0;
        foreach(DataObject dataObject in _dataObjectList)
        {
          numFeatures += dataObject.NumFeatures;
        }
        return numFeatures;
      }
    }

    public override Feature GetFeature(int i)
    {
      // Walks the groups and subtracts each group's count until the index falls inside one. With
      // groups of 3 and 2 features, i=4 skips the first group, becomes 1, and returns the second
      // group's feature 1. An index past the total throws.
      foreach(DataObject dataObject in _dataObjectList)
      {
        if(i < dataObject.NumFeatures)
          return dataObject.GetFeature(i);
        i -= dataObject.NumFeatures;
      }
      throw new ArgumentException("feature number too large");
    }

    /// <summary>
    /// One entry per group: the group's sample, as that group's GetDataSampleShallow gives it.
    /// </summary>
    public List<IEnumerable> GetDataSampleShallowList(int sampleNum)
    {
      List<IEnumerable> dataSampleList = new List<IEnumerable>();
      foreach(DataObject dataObject in _dataObjectList)
      {
        // Type patterns call each group's own GetDataSampleShallow, so the entries differ in kind:
        // dense groups add an array and sparse groups add an enumeration of stored entries. A
        // nested GeneralDataObject, or any other subclass, reaches the default case and throws.
        switch(dataObject)
        {
          case DenseContinuousDataObject dcdo: dataSampleList.Add(dcdo.GetDataSampleShallow(sampleNum)); break;
          case SparseContinuousDataObject scdo: dataSampleList.Add(scdo.GetDataSampleShallow(sampleNum)); break;
          case DenseDiscreteDataObject dddo: dataSampleList.Add(dddo.GetDataSampleShallow(sampleNum)); break;
          case SparseDiscreteDataObject sddo: dataSampleList.Add(sddo.GetDataSampleShallow(sampleNum)); break;
          case SparseBinaryDataObject sbdo: dataSampleList.Add(sbdo.GetDataSampleShallow(sampleNum)); break;
          default: throw new ArgumentException("Invalid DataObject");
        }
      }
      return dataSampleList;
    }

    /// <summary>
    /// The groups of the result share the first group's permutation array, as GeneralDataSet
    /// requires.
    /// </summary>
    public override DataObject GetRowDataObject(List<int> desiredRows)
    {
      List<DataObject> rowDataObjectList = new List<DataObject>();
      foreach(DataObject dataObject in _dataObjectList)
      {
        // Each group's result arrives with its own identity permutation over desiredRows.Count
        // rows. Every group after the first has that permutation replaced by the first group's
        // array object, so a later write into it reorders all groups together.
        DataObject rowDataObject = dataObject.GetRowDataObject(desiredRows);
        if(rowDataObjectList.Count > 0)
          rowDataObject.PermutationArray = rowDataObjectList[0].PermutationArray;
        rowDataObjectList.Add(rowDataObject);
      }

      return new GeneralDataObject(rowDataObjectList);
    }
  } // end GeneralDataObject


#endregion

} // namespace Classifier
