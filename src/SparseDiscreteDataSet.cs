/*
 * Holds sparse integer-coded categorical samples with their targets, builds subsets by target
 * value, and re-encodes the data as one-hot true/false columns. As in the sibling sets, a
 * permutation of row indexes shared with the SparseDiscreteDataObject picks the rows seen and
 * their order. The conversion reserves a block of columns per feature and writes one true per
 * sample and feature. The result goes to a SparseBinaryDataSet that shares this set's target
 * array.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using ShoNS.Array;

namespace Classifier
{
    [Serializable]
    public class SparseDiscreteDataSet : DataSet
    {
        #region Members

        protected SparseDiscreteDataObject _dataObject;

        #endregion

        #region Constructors

        /// <summary>
        /// Unlike the binary and continuous sets, no constructor here checks the data's row count
        /// against the target length.
        /// </summary>
        public SparseDiscreteDataSet(SparseIntArray data, IArray<object> target, List<DiscreteFeature> discreteFeatureList) : base(target)
        {
            this._dataObject = new SparseDiscreteDataObject(data, discreteFeatureList, this._permutationArray);
        }

        /// <summary>
        /// This constructor gets the appropriate data subset from the given dataSet (using the rowPermutation), but only points
        /// at the corresponding target subset (again using the rowPermutation).
        /// </summary>
        /// <param name="dataSet">the input data set</param>
        /// <param name="rowPermutation">the row permutation of the data set/target</param>
        public SparseDiscreteDataSet(SparseDiscreteDataSet dataSet, IntArray rowPermutation) : base(dataSet._target, rowPermutation)
        {
            // A view of the source's data rather than a copy, under the new row permutation; the
            // source keeps its own.
            this._dataObject = new SparseDiscreteDataObject(dataSet.DataObject as SparseDiscreteDataObject, rowPermutation);
        }

        /// <summary>
        /// The permutation comes from dataObj, keeping set and data object in step.
        /// </summary>
        public SparseDiscreteDataSet(SparseDiscreteDataObject dataObj, IArray<object> targets) : base(targets, dataObj.PermutationArray)
        {
            this._dataObject = dataObj;
        }

        public SparseDiscreteDataSet(SparseIntArray data, IArray<object> target, List<DiscreteFeature> discreteFeatureList, IntArray permutationArray)
            : base(target, permutationArray)
        {
            this._dataObject = new SparseDiscreteDataObject(data, discreteFeatureList, this._permutationArray);
        }
        #endregion


        #region Properties

        public override DataObject DataObject
        {
            get
            {
                return this._dataObject;
            }
            set
            {
                // The as cast stores null for a value of any other type.
                this._dataObject = value as SparseDiscreteDataObject;
            }
        }

        public override int NumSamples
        {
            get
            {
                return this._dataObject.NumSamples;
            }
        }
        public override int NumFeatures
        {
            get
            {
                return this._dataObject.NumFeatures;
            }
        }

        public override int NumDim
        {
            get
            {
                return this._dataObject.NumDim;
            }
        }

        #endregion

        #region Methods

        public void GetDataSample(int sampleNum, out IEnumerable<ArrayEntry<int>> dataSample, out object target)
        {
            dataSample = this._dataObject.GetDataSampleShallow(sampleNum);

            // The target is read at the row index held at this permutation position.
            target = this._target[this._permutationArray[sampleNum]];
        }

        public override IntArray PermutationArray
        {
            set
            {
                this._permutationArray = value;
                // Updating only one of the two would pair samples with targets from other rows.
                this._dataObject.PermutationArray = value;
            }
        }

        /// <summary>
        /// Just for building binary classifiers on top of discrete data
        /// </summary>
        public SparseBinaryDataSet ConvertToSparseBinaryDataSet()
        {
            var binaryFeatures = new List<SparseBinaryFeature>();

            // Start column of the next feature's block; after the loop, it equals the total column
            // count.
            int offset = 0;
            
            // 1 for each value for each discrete feature
            foreach (var discreteFeature in this._dataObject.GetFeatures())
            {
                // make a shallow copy of the maps
                Dictionary<string, int> descriptionToIndexMap = null;
                // A null map stays null; otherwise entries go into a new dictionary, so the binary
                // feature's map is separate from the discrete one's.
                if (discreteFeature.DescriptionToIndexMap != null)
                {
                    descriptionToIndexMap = new Dictionary<string, int>();
                    foreach (var key in discreteFeature.DescriptionToIndexMap.Keys)
                    {
                        descriptionToIndexMap[key] = discreteFeature.DescriptionToIndexMap[key];
                    }
                }
                Dictionary<int, string> indexToDescriptionMap = null;
                if (discreteFeature.IndexToDescriptionMap != null)
                {
                    indexToDescriptionMap = new Dictionary<int, string>();
                    foreach (var key in discreteFeature.IndexToDescriptionMap.Keys)
                    {
                        indexToDescriptionMap[key] = discreteFeature.IndexToDescriptionMap[key];
                    }
                }
                // The binary feature starts at the current offset and records NumDataIndexes;
                // TotalNumIndexes, added below, sets the block width.
                var binaryFeature = new SparseBinaryFeature(discreteFeature.Name, offset, discreteFeature.NumDataIndexes,
                    discreteFeature.AllowNullValues, discreteFeature.AllowOutOfRangeValues, descriptionToIndexMap, indexToDescriptionMap);
                binaryFeatures.Add(binaryFeature);
                offset += discreteFeature.TotalNumIndexes;
            }

            // One yes/no column per value of each feature, offset being their total: value v of
            // feature f sets column DataOffset(f) + v. Rows are the data's rows, reached through a
            // copy of this set's permutation, so the targets stay lined up.
            var binaryDataArray = new SparseBoolArray(this._target.Length, offset);
            // Example: features with TotalNumIndexes 3 and 4 get offsets 0 and 3 and 7 columns in
            // all, so values 2 and 1 set columns 2 and 4. binaryFeatures[f] assumes GetFeatures
            // yields features in index order f, and each value must lie inside its block.
            for (int sampleNum = 0; sampleNum < this.NumSamples; sampleNum++)
                for (int f = 0; f < this.NumFeatures; f++)
                    binaryDataArray[this._permutationArray[sampleNum], binaryFeatures[f].DataOffset + this._dataObject.GetDataValue(sampleNum, f)] = true;

            var dataObj = new SparseBinaryDataObject(binaryDataArray, binaryFeatures, this._permutationArray.CopyDeep());
            // The binary set takes its permutation from dataObj, so later permutation changes on
            // either set don't reach the other; the target array is shared.
            var binaryDataSet = new SparseBinaryDataSet(dataObj, this._target);      
            return binaryDataSet;
        }

        public override DataSet GetSubDataSet(List<object> desiredTargets)
        {
            var rowPermutation = new List<int>();

            var subTargets = new List<object>();

            for (int sampleNum = 0; sampleNum < this.NumSamples; sampleNum++)
            {
                var target = this.GetTarget(sampleNum);
                // Equals-based match; an empty list yields an empty subset.
                if (desiredTargets.Contains(target))
                {
                    rowPermutation.Add(this._permutationArray[sampleNum]);
                    subTargets.Add(target);
                }
            }

            // Entry j belongs to the j-th matching row, in this set's order.
            IArray<object> targetArray = new ObjArray(subTargets.Count);
            for (int j = 0; j < subTargets.Count; j++)
            {
                targetArray[j] = subTargets[j];
            }

            var disDataObj = this.DataObject as SparseDiscreteDataObject;
            var subDataObj = (SparseDiscreteDataObject)disDataObj.GetRowDataObject(rowPermutation);

            // The new set takes its permutation from subDataObj.
            var subDataSet = new SparseDiscreteDataSet(subDataObj, targetArray);

            return subDataSet;                    
        }


        #endregion
    }
}
