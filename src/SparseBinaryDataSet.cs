/*
 * Wraps a sparse true/false sample matrix and its targets as a data set, and splits it into
 * smaller sets by target value or by random fraction. The set and its SparseBinaryDataObject index
 * rows through one permutation array of row indexes, which fixes which rows the set sees and in
 * what order. Subsets are built by handing chosen row indexes to the data object. Each result is
 * paired either with a compact new target array or with this set's full one.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using ShoNS.Array;

namespace Classifier
{
    [Serializable]
    public class SparseBinaryDataSet : DataSet
    {

        /// <summary>
        /// Typed as the binary data object so the sparse-sample accessor is reachable without a
        /// cast; the counts and samples all come from it.
        /// </summary>
        protected SparseBinaryDataObject _dataObject;

        #region Constructors
        /// <summary>
        /// The data object gets this._permutationArray as left by the base constructor, so the set
        /// and its data object index rows through the same array.
        /// </summary>
        public SparseBinaryDataSet(SparseBoolArray data, IArray<object> target, List<SparseBinaryFeature> sparseBinaryFeatureList) : base(target)
        {
            // Rows and targets are paired by index, so their counts must agree; the check runs
            // before the data object is built.
            if (!(data.size0 == target.Length)) throw new Exception("The number of rows in the data must match the length of the target array."); 

            this._dataObject = new SparseBinaryDataObject(data, sparseBinaryFeatureList, this._permutationArray);
        }

        /// <summary>
        /// Takes the permutation from dataObj so set and data object stay in step; unlike the other
        /// constructors, no row-count check is made.
        /// </summary>
        public SparseBinaryDataSet(SparseBinaryDataObject dataObj, IArray<object> target) : base(target, dataObj.PermutationArray)
        {
            this._dataObject = dataObj;
        }

        /// <summary>
        /// Same as the first constructor, except that permutationArray chooses which rows are
        /// visible and in what order.
        /// </summary>
        public SparseBinaryDataSet(SparseBoolArray data, IArray<object> target, List<SparseBinaryFeature> sparseBinaryFeatureList, IntArray permutationArray)
            : base(target, permutationArray)
        {
            if (!(data.size0 == target.Length)) throw new Exception("The number of rows in the data must match the length of the target array."); 

            this._dataObject = new SparseBinaryDataObject(data, sparseBinaryFeatureList, this._permutationArray);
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
                this._dataObject = value as SparseBinaryDataObject;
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

        /// <summary>
        /// sampleNum is a position in this set's order; the target is read at the row index stored
        /// there, so position 0 under a permutation starting [2, ...] reads target 2.
        /// </summary>
        public void GetDataSample(int sampleNum, out IEnumerable<ArrayEntry<bool>> dataSample, out object target)
        {
            dataSample = this._dataObject.GetDataSampleShallow(sampleNum);

            target = this._target[this._permutationArray[sampleNum]];
        }

        public override IntArray PermutationArray
        {
            set
            {
                // Both assignments are needed: the set reads targets and the data object reads
                // rows through this array, and updating one alone would pair samples with the
                // wrong targets.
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
                // Matching uses List.Contains, so Equals on the target objects; an empty list
                // gives an empty set. Example: permutation [2,0,3,1] with matches at positions 0
                // and 2 gives rowPermutation [2,3].
                if (desiredTargets.Contains(target))
                {
                    rowPermutation.Add(this._permutationArray[sampleNum]);
                    subTargets.Add(target);
                }
            }

            // Targets are copied into a compact array, so entry j belongs to the j-th selected row
            // in this set's order.
            IArray<object> targetArray = new ObjArray(subTargets.Count);
            for (int j = 0; j < subTargets.Count; j++)
            {
                targetArray[j] = subTargets[j];
            }

            var binDataObj = this.DataObject as SparseBinaryDataObject;
            var subDataObj = (SparseBinaryDataObject)binDataObj.GetRowDataObject(rowPermutation);

            var subDataSet = new SparseBinaryDataSet(subDataObj, targetArray);

            return subDataSet;

        }

        public override void Split(float trainingPercentage, out DataSet trainingDataSet, out DataSet testDataSet)
        {
            // Only the assertion below uses this count; the real split sizes come from the random
            // draws.
            int numTrainingSamples = (int)(trainingPercentage * this.NumSamples);
            Debug.Assert(numTrainingSamples <= this.NumSamples);

            var trainingIndexes = new List<int>();
            var testIndexes = new List<int>();

            // No seed is given, so repeated calls give different splits.
            var rand = new Random();
            for (int index = 0; index < this.NumSamples; index++)
            {
                var randomValue = rand.NextDouble();
                // trainingPercentage is a fraction and each sample goes to training with that
                // probability: with 0.8 and 10 samples, about 8 land in training, not always 8. At
                // 0 every sample goes to test, and at 1 every sample goes to training, since
                // NextDouble is below 1.
                if (randomValue < trainingPercentage)
                    trainingIndexes.Add(this._permutationArray[index]);
                else
                    testIndexes.Add(this._permutationArray[index]);
            }

            IntArray trainingPermutations = new IntArray(trainingIndexes.Count);
            for (int index = 0; index < trainingIndexes.Count; index++)
                trainingPermutations[index] = trainingIndexes[index];
            
            IntArray testPermutations = new IntArray(testIndexes.Count);
            for(int index =0; index < testIndexes.Count; index++)
                testPermutations[index] = testIndexes[index];

            
            var binDataObj = this.DataObject as SparseBinaryDataObject;

            var trainingDataObj = new SparseBinaryDataObject(binDataObj, trainingPermutations);
            // Both sets get the full target array, because their data objects are built over row
            // indexes taken from this set's permutation rather than compacted positions.
            trainingDataSet = new SparseBinaryDataSet(trainingDataObj, this._target);

            var testDataObj = new SparseBinaryDataObject(binDataObj, testPermutations);
            testDataSet = new SparseBinaryDataSet(testDataObj, this._target);

            
        }
        public override void CreateTrainingValidationAndTest(float trainingPercentage, float validationPercentage, out DataSet trainingDataSet, out DataSet validationDataSet, out DataSet testDataSet)
        {
            // As in Split, these counts feed only the assertion below.
            int numTrainingSamples = (int)(trainingPercentage * this.NumSamples);
            int numValidationSamples = (int)(validationPercentage * this.NumSamples);
            int numTrainingAndValidationSamples = numTrainingSamples + numValidationSamples;
            Debug.Assert(numTrainingAndValidationSamples <= this.NumSamples);

            var trainingIndexes = new List<int>();
            var validationIndexes = new List<int>();
            var testIndexes = new List<int>();

            var rand = new Random();
            for (int index = 0; index < this.NumSamples; index++)
            {
                var randomValue = rand.NextDouble();
                // Each draw falls in one band of [0,1): below t is training, from t up to t+v is
                // validation, the rest is test. With t=0.6 and v=0.2, a draw of 0.7 goes to
                // validation and 0.85 to test; if t+v reaches 1, the test set is empty.
                if (randomValue < trainingPercentage)
                    trainingIndexes.Add(this._permutationArray[index]);
                else if (randomValue < (trainingPercentage + validationPercentage))
                    validationIndexes.Add(this._permutationArray[index]);
                else
                    testIndexes.Add(this._permutationArray[index]);
            }

            IntArray trainingPermutations = new IntArray(trainingIndexes.Count);
            for (int index = 0; index < trainingIndexes.Count; index++)
                trainingPermutations[index] = trainingIndexes[index];
            
            IntArray validationPermutations = new IntArray(validationIndexes.Count);
            for (int index = 0; index < validationIndexes.Count; index++)
                validationPermutations[index] = validationIndexes[index];
            
            IntArray testPermutations = new IntArray(testIndexes.Count);
            for(int index =0; index < testIndexes.Count; index++)
                testPermutations[index] = testIndexes[index];

            var binDataObj = this.DataObject as SparseBinaryDataObject;

            var trainingDataObj = new SparseBinaryDataObject(binDataObj, trainingPermutations);
            // All three sets share the full target array and reach their targets through their own
            // row indexes.
            trainingDataSet = new SparseBinaryDataSet(trainingDataObj, this._target);

            var validationDataObj = new SparseBinaryDataObject(binDataObj, validationPermutations);
            validationDataSet = new SparseBinaryDataSet(validationDataObj, this._target);

            var testDataObj = new SparseBinaryDataObject(binDataObj, testPermutations);
            testDataSet = new SparseBinaryDataSet(testDataObj, this._target);
        }
    }
}
