using System;
using System.Collections.Generic;
using ShoNS.Array;

namespace Classifier
{
    /// <summary>
    /// Base of the data sets: one target per data row, read through a permutation array that the
    /// data set shares with its data object.
    /// </summary>
    [Serializable]
    public abstract class DataSet
    {
        #region Members

        protected IArray<object> _target;
        protected IntArray _permutationArray;

        #endregion

        #region Constructors

        /// <summary>
        /// Starts with the identity permutation over the targets.
        /// </summary>
        public DataSet(IArray<object> target)
        {
            this._target = target;
            this._permutationArray = new IntArray(target.Length);
            for (int i = 0; i < this._permutationArray.Length; i++)
                this._permutationArray[i] = i;
        }

        /// <summary>
        /// Keeps the given array itself, so the data object that holds it sees the same order.
        /// </summary>
        public DataSet(IArray<object> target, IntArray permutationArray)
        {
            this._target = target;
            this._permutationArray = permutationArray;
        }

        #endregion

        #region Properties

        public abstract DataObject DataObject { get; set; }

        public abstract int NumSamples { get; }

        public abstract int NumFeatures { get; }

        public abstract int NumDim { get; }

        public virtual IntArray PermutationArray
        {
            get
            {
                return this._permutationArray;
            }
            set
            {
                this._permutationArray = value;
            }
        }

        #endregion

        #region Methods

        public object GetTarget(int sampleNum)
        {
            return this._target[this._permutationArray[sampleNum]];
        }

        /// <summary>
        /// Shuffles the permutation array in place and returns it.
        /// </summary>
        public IntArray RandomizePermutationArray()
        {
            var rand = new Random();
            for (int index = this._permutationArray.Length - 1; index > 0; index--)
            {
                int other = rand.Next(index + 1);
                int temp = this._permutationArray[index];
                this._permutationArray[index] = this._permutationArray[other];
                this._permutationArray[other] = temp;
            }
            return this._permutationArray;
        }

        public abstract DataSet GetSubDataSet(List<object> desiredTargets);

        public virtual void Split(float trainingPercentage, out DataSet trainingDataSet, out DataSet testDataSet)
        {
            throw new ArgumentException("Method void Split(float trainingPercentage, out DataSet trainingDataSet, out DataSet testDataSet) not implemented by this data set");
        }

        public virtual void CreateTrainingValidationAndTest(float trainingPercentage, float validationPercentage, out DataSet trainingDataSet, out DataSet validationDataSet, out DataSet testDataSet)
        {
            throw new ArgumentException("Method void CreateTrainingValidationAndTest(float trainingPercentage, float validationPercentage, out DataSet trainingDataSet, out DataSet validationDataSet, out DataSet testDataSet) not implemented by this data set");
        }

        #endregion
    }
}
