/*
 * Wraps a sparse matrix of real-valued samples (rows are samples, columns are features) with their
 * targets. It builds subsets that keep only the samples whose target is in a given list. The set
 * and its SparseContinuousDataObject share a permutation of row indexes that picks the visible
 * rows and their order.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using ShoNS.Array;

namespace Classifier
{
    [Serializable]
    public class SparseContinuousDataSet : DataSet
    {
        #region Members

        /// <summary>
        /// Typed field behind the DataObject property; NumSamples, NumFeatures, NumDim and samples
        /// all read from it.
        /// </summary>
        protected SparseContinuousDataObject _dataObject;

        #endregion

        #region Constructors

        public SparseContinuousDataSet(SparseDoubleArray data, IArray<object> target, List<ContinuousFeature> featureList) : base(target)
        {
            // data is num-obs x num-features
            Debug.Assert(data.size0 == target.Length);

            this._dataObject = new SparseContinuousDataObject(data, featureList, this._permutationArray);
        }

        /// <summary>
        /// This constructor gets the appropriate data subset from the given dataSet (using the rowPermutation), but only points
        /// at the corresponding target subset (again using the rowPermutation).
        /// </summary>
        /// <param name="dataSet">the input data set</param>
        /// <param name="rowPermutation">the row permutation of the data set/target</param>
        public SparseContinuousDataSet(SparseContinuousDataSet dataSet, IntArray rowPermutation) : base(dataSet._target, rowPermutation)
        {
            // A view of the source's data under the new row permutation; the source keeps its own.
            this._dataObject = new SparseContinuousDataObject(dataSet.DataObject as SparseContinuousDataObject, rowPermutation);
        }

        /// <summary>
        /// The permutation comes from dataObj, so the set and its data object agree on row order.
        /// </summary>
        public SparseContinuousDataSet(SparseContinuousDataObject dataObj, IArray<object> targets) : base(targets, dataObj.PermutationArray)
        {
            this._dataObject = dataObj;
        }

        /// <summary>
        /// Like the first constructor, except that permutationArray fixes the visible rows and
        /// their order.
        /// </summary>
        public SparseContinuousDataSet(SparseDoubleArray data, IArray<object> target, List<ContinuousFeature> featureList, IntArray permutationArray)
            : base(target, permutationArray)
        {
            // data is num-obs x num-features
            Debug.Assert(data.size0 == target.Length);

            this._dataObject = new SparseContinuousDataObject(data, featureList, this._permutationArray);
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
                this._dataObject = value as SparseContinuousDataObject;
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

        public void GetDataSample(int sampleNum, out IEnumerable<ArrayEntry<double>> dataSample, out object target)
        {
            dataSample = this._dataObject.GetDataSampleShallow(sampleNum);

            // The target is read at the row index this position of the permutation holds, not at
            // sampleNum itself.
            target = this._target[this._permutationArray[sampleNum]];
        }

        public override IntArray PermutationArray
        {
            set
            {
                // The set and its data object must get the same array, or samples and targets
                // would come from different rows.
                this._permutationArray = value;
                this._dataObject.PermutationArray = value;
            }
        }

        public override DataSet GetSubDataSet(List<object> desiredTargets)
        {
            var rowPermutation = new List<int>();

            var subTargets = new List<object>();

            for (int sampleNum = 0; sampleNum < this.NumSamples; sampleNum++)
            {
                var target = this.GetTarget(sampleNum);
                // Equals-based match against the list; an empty list gives an empty subset.
                if (desiredTargets.Contains(target))
                {
                    rowPermutation.Add(this._permutationArray[sampleNum]);
                    subTargets.Add(target);
                }
            }

            // Compact target array: entry j belongs to the j-th matching row, collected in this
            // set's order.
            IArray<object> targetArray = new ObjArray(subTargets.Count);
            for (int j = 0; j < subTargets.Count; j++)
            {
                targetArray[j] = subTargets[j];
            }

            var contDataObj = this.DataObject as SparseContinuousDataObject;
            var subDataObj = (SparseContinuousDataObject)contDataObj.GetRowDataObject(rowPermutation);

            // The new set's permutation comes from the sub data object.
            var subDataSet = new SparseContinuousDataSet(subDataObj, targetArray);

            return subDataSet;                    
        }


        #endregion
    }
}
