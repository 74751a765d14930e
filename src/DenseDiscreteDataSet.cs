/*
 * Holds samples with discrete feature values and one target per sample, and passes sample, feature
 * and dimension counts through to a DenseDiscreteDataObject. The constructor hands the data
 * object's own permutation array to the base, so targets and rows are read in the same order.
 * Setting PermutationArray writes the new array into both objects to keep them in step.
 * GetSubDataSet walks the samples in permuted order, keeps those whose target is wanted and builds
 * a new data set from those rows.
 */
using System;
using System.Collections.Generic;
using ShoNS.Array;

namespace Classifier
{
    /// <summary>
    /// Holds dense samples whose features take discrete integer values, with one label per sample.
    /// Row order is set by the permutation array, shared with the data object.
    /// </summary>
    [Serializable]
    public class DenseDiscreteDataSet : DataSet
    {
        #region Members

        protected DenseDiscreteDataObject _dataObject;

        #endregion

        #region Constructors

        public DenseDiscreteDataSet(DenseDiscreteDataObject dataObj, IArray<object> targets) : base(targets, dataObj.PermutationArray)
        {
            this._dataObject = dataObj;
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
                // A data object of any other type is stored as null by the as cast.
                this._dataObject = value as DenseDiscreteDataObject;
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

        public void GetDataSampleShallow(int sampleNum, out IntArray sample, out object target)
        {
            sample = this._dataObject.GetDataSampleShallow(sampleNum);
            // The target is read at the permuted index, the same way GetTarget reads it.
            target = this._target[this._permutationArray[sampleNum]];
        }

        /// <summary>
        /// Only the setter is overridden; the getter is inherited from DataSet.
        /// </summary>
        public override IntArray PermutationArray
        {
            set
            {
                this._permutationArray = value;
                this._dataObject.PermutationArray = value;
            }
        }

        public override DataSet GetSubDataSet(List<object> desiredTargets)
        {
            var rowPermutation = new List<int>();

            var subTargets = new List<object>();

            // Example: with permutation [2, 0, 1], stored targets a, b, a and desired {a}, sample
            // 0 maps to row 2 (a) and is kept, sample 1 maps to row 0 (a) and is kept, and sample
            // 2 maps to row 1 (b) and is skipped. This gives rowPermutation [2, 0] and subTargets
            // [a, a], so row j of the sub object matches targetArray[j].
            for (int sampleNum = 0; sampleNum < this.NumSamples; sampleNum++)
            {
                var target = this.GetTarget(sampleNum);
                // List.Contains compares with object.Equals, so a boxed int target matches a boxed
                // int of equal value.
                if (desiredTargets.Contains(target))
                {
                    rowPermutation.Add(this._permutationArray[sampleNum]);
                    subTargets.Add(target);
                }
            }

            IArray<object> targetArray = new ObjArray(subTargets.Count);
            for (int j = 0; j < subTargets.Count; j++)
            {
                targetArray[j] = subTargets[j];
            }

            var disDataObj = this.DataObject as DenseDiscreteDataObject;
            var subDataObj = (DenseDiscreteDataObject)disDataObj.GetRowDataObject(rowPermutation);

            var subDataSet = new DenseDiscreteDataSet(subDataObj, targetArray);

            return subDataSet;
        }

        #endregion
    }
}
