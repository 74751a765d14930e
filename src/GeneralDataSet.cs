/*
 * Combines several feature groups into one data set that shares a single target array and a single
 * row permutation. Each group is a dense or sparse data object that is continuous, discrete or
 * binary. The constructors wrap every group in a matching typed DataSet and join the groups in a
 * GeneralDataObject, which answers the feature, dimension and per-sample queries. The permutation
 * maps sample positions to rows of the shared targets, and setting it pushes the new array into
 * every group and typed set. GetSubDataSet filters rows by target, while Split and
 * CreateTrainingValidationAndTest deal rows at random into new GeneralDataSets over the same
 * targets.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using ShoNS.Array;
using System.Collections;




namespace Classifier
{
    /// <summary>
    /// A general data set is composed of a list of individual data objects and an accompanying target.
    /// </summary>
    [Serializable()]
    public class GeneralDataSet : DataSet 
    {
        /// <summary>
        /// Joins the groups in construction order; NumFeatures, NumDim and GetDataSample all read
        /// from it.
        /// </summary>
        private GeneralDataObject _dataObject;
        /// <summary>
        /// Holds one typed DataSet per group, in the same order as the combined object's list, so
        /// GetIndividualDataSet(i) belongs to group i.
        /// </summary>
        private List<DataSet> _individualDataSetList;

        /// <summary>
        /// Needs at least one data object, because the base call reads dataObjectList[0] and an
        /// empty list throws from the indexer before any check runs. Every object must be one of
        /// the five supported kinds and must pass the permutation check against the first object.
        /// </summary>
        public GeneralDataSet(List<DataObject> dataObjectList, IArray<object> target)
            : base(target, dataObjectList[0].PermutationArray)
        {
            _dataObject = new GeneralDataObject(dataObjectList);
            _individualDataSetList = new List<DataSet>();

            // Make sure all the data objects have the same permutation array
            DataSet dataSet;
            // The first object is the reference, so the permutation comparison is skipped for
            // index 0 and uses the != operator on the arrays after that.
            int index=0;
            foreach (DataObject dataObject in dataObjectList)
            {
                if (index>0)
                    if (dataObject.PermutationArray != dataObjectList[0].PermutationArray)
                        throw new ArgumentException("Permutation Arrays Do Not Match in the DataObjectList");
                // Picks the typed DataSet for the group's concrete kind and gives each one the
                // same target array; any other kind stops construction with ArgumentException.
                if (dataObject is DenseContinuousDataObject)
                {
                    dataSet = new DenseContinuousDataSet(dataObject as DenseContinuousDataObject, target);
                }
                else if (dataObject is SparseContinuousDataObject)
                {
                    dataSet = new SparseContinuousDataSet(dataObject as SparseContinuousDataObject, target);
                }
                else if (dataObject is DenseDiscreteDataObject)
                {
                    dataSet = new DenseDiscreteDataSet(dataObject as DenseDiscreteDataObject, target);
                }
                else if (dataObject is SparseDiscreteDataObject)
                {
                    dataSet = new SparseDiscreteDataSet(dataObject as SparseDiscreteDataObject, target);
                }
                else if (dataObject is SparseBinaryDataObject)
                {
                    dataSet = new SparseBinaryDataSet(dataObject as SparseBinaryDataObject, target);
                }
                else
                {
                    throw new ArgumentException("Invalid DataObject");
                }

                _individualDataSetList.Add(dataSet);
                index++;
            }
        }

        /// <summary>
        /// Builds a view over the same data and targets with a new row order; the data is shared,
        /// not copied.
        /// </summary>
        public GeneralDataSet(GeneralDataSet genDataSet, IntArray rowPermutation)
            : base(genDataSet._target, rowPermutation)
        {
            // Each group becomes a view of the source's group under rowPermutation, so the source
            // keeps its own order.
            List<DataObject> dataObjectList = new List<DataObject>();
            // A new list is built here rather than shared with the source, so adding to or
            // removing from this view's list leaves the source's list as it was.
            _individualDataSetList = new List<DataSet>();

            DataSet dataSet;
            // The source's DataObject must be a GeneralDataObject, and its groups are walked in
            // order so that group i here is derived from group i there.
            foreach (DataObject dataObject in (genDataSet.DataObject as GeneralDataObject).DataObjectList)
            {

                if (dataObject is DenseContinuousDataObject)
                {
                    // Every branch wraps the source group in a new object of the same kind under
                    // rowPermutation and pairs it with the source's target array, which stays
                    // indexed by original row.
                    dataSet = new DenseContinuousDataSet(new DenseContinuousDataObject(dataObject as DenseContinuousDataObject, rowPermutation), genDataSet._target);
                }
                else if (dataObject is SparseContinuousDataObject)
                {
                    dataSet = new SparseContinuousDataSet(new SparseContinuousDataObject(dataObject as SparseContinuousDataObject, rowPermutation), genDataSet._target);
                }
                else if (dataObject is DenseDiscreteDataObject)
                {
                    dataSet = new DenseDiscreteDataSet(new DenseDiscreteDataObject(dataObject as DenseDiscreteDataObject, rowPermutation), genDataSet._target);
                }
                else if (dataObject is SparseDiscreteDataObject)
                {
                    dataSet = new SparseDiscreteDataSet(new SparseDiscreteDataObject(dataObject as SparseDiscreteDataObject, rowPermutation), genDataSet._target);
                }
                else if (dataObject is SparseBinaryDataObject)
                {
                    dataSet = new SparseBinaryDataSet(new SparseBinaryDataObject(dataObject as SparseBinaryDataObject, rowPermutation), genDataSet._target);
                }
                else
                {
                    throw new ArgumentException("Invalid DataObject");
                }
                // The combined object is built from each typed set's own DataObject once every
                // group has been wrapped.
                dataObjectList.Add(dataSet.DataObject);
                _individualDataSetList.Add(dataSet);
            }
            _dataObject = new GeneralDataObject(dataObjectList);
        }


        /// <summary>
        /// The setter uses an as cast, so assigning anything other than a GeneralDataObject stores
        /// null; the typed sets in _individualDataSetList are not changed by it.
        /// </summary>
        public override DataObject DataObject 
        { 
            get 
            { 
                return _dataObject; 
            }
            set 
            {
                _dataObject = value as GeneralDataObject; 
            }
        }

        /// <summary>
        /// Returns the shared target array itself, indexed by original row rather than by sample
        /// position; GetDataSample reads a target by position.
        /// </summary>
        public IArray<Object> Targets { get { return this._target; } }

        public DataSet GetIndividualDataSet(int i)
        {
            return _individualDataSetList[i];
        }

        /// <summary>
        /// Returns the live list, so a caller that adds or removes entries changes this data set.
        /// </summary>
        public List<DataSet> GetIndividualDataSets()
        {
            return _individualDataSetList;
        }

        #region IDataSet Members

        /// <summary>
        /// Counts entries of the permutation array rather than targets, because the target array
        /// can be shared with sets that hold other rows.
        /// </summary>
        public override int NumSamples
        {
            get { return this._permutationArray.Length; }
        }

        public override int NumFeatures
        {
            get 
            {
                return _dataObject.NumFeatures; 
            }
        }

        public override int NumDim
        {
            get 
            { 
                return _dataObject.NumDim; 
            }
        }

        /// <summary>
        /// The data come from the combined object by sample position, while the target goes through
        /// the permutation: with permutation [4, 0, 2], sample 1 reads target[0].
        /// </summary>
        public void GetDataSample(int sampleNum, out List<IEnumerable> dataSampleList, out Object target)
        {
            dataSampleList = _dataObject.GetDataSampleShallowList(sampleNum);
            target = this._target[this._permutationArray[sampleNum]];
        }

        /// <summary>
        /// Only a setter is overridden here. The new array goes to the field, to every group object
        /// and to every typed set, so all of them address the same rows; updating only some of them
        /// would let data and targets drift apart.
        /// </summary>
        public override IntArray PermutationArray
        {
            set
            {
                GeneralDataObject dataObject = this._dataObject;
                this._permutationArray = value;

                foreach (DataObject dataObj in dataObject.DataObjectList)
                {
                    dataObj.PermutationArray = value;
                }

                foreach (DataSet dataSet in this._individualDataSetList)
                {
                    dataSet.PermutationArray = value;
                }
            }
        }

        /// <summary>
        /// Walks the samples in view order and keeps those whose target is in desiredTargets,
        /// matched by List.Contains. It records the underlying row rather than the position, and
        /// builds a compact target list in the same order, so new sample k pairs row indices[k]
        /// with targets[k]. For example, targets by position [a, b, a] with permutation [5, 1, 3]
        /// and desiredTargets [a] give indices [5, 3] and targets [a, a].
        /// </summary>
        public override DataSet GetSubDataSet(List<object> desiredTargets)
        {
            List<int> indices = new List<int>();
            List<object> targets = new List<object>();

            for (int i = 0; i < this.NumSamples; i++)
            {
                object target = this.GetTarget(i);
                if (desiredTargets.Contains(target))
                {
                    indices.Add(this._permutationArray[i]);
                    targets.Add(target);
                }
            }

            IArray<object> newTargets = new ObjArray(targets.Count);

            for (int i = 0; i < targets.Count; i++)
                newTargets[i] = targets[i];

            // GetRowDataObject gathers those rows into a new combined object, and its groups seed
            // a fresh GeneralDataSet with its own compact target array instead of the shared one.
            GeneralDataObject row = (GeneralDataObject)this._dataObject.GetRowDataObject(indices);
            List<DataObject> rowList = row.DataObjectList;

            GeneralDataSet genDataSet = new GeneralDataSet(rowList, newTargets);
            return genDataSet;
        }



        /// <summary>
        /// Each sample goes to training on its own draw with probability trainingPercentage, so the
        /// set sizes vary around the ratio instead of hitting it exactly: with 100 samples and 0.7,
        /// training holds about 70. trainingCase only feeds the debug assertion. Because NextDouble
        /// returns values in [0, 1), a value of 0 sends every sample to validation and a value of 1
        /// sends every sample to training.
        /// </summary>
        public override void Split(float trainingPercentage, out DataSet trainingDataSet, out DataSet validationDataSet)
        {
            int trainingCase = (int)(trainingPercentage * this.NumSamples);
            int i;
            Debug.Assert(trainingCase <= this.NumSamples);
            List<int> trainingIndices = new List<int>();
            List<int> validationIndices = new List<int>();

            // No seed is passed, so the caller has no control over which rows land where.
            Random rand = new Random();
            for (i = 0; i < this.NumSamples; i++)
            {
                double r = rand.NextDouble();
                // Stores the underlying row through the permutation, so the new views address the
                // same rows that this view does.
                if (r < trainingPercentage)
                    trainingIndices.Add(this._permutationArray[i]);
                else
                    validationIndices.Add(this._permutationArray[i]);
            }

            // Copies the index lists into IntArrays, the form the data objects' row-permutation
            // constructors take.
            IntArray trainingRowPermutation = new IntArray(trainingIndices.Count);
            for (i = 0; i < trainingIndices.Count; i++)
            {
                trainingRowPermutation[i] = trainingIndices[i];
            }

            IntArray validationRowPermutation = new IntArray(validationIndices.Count);
            for (i = 0; i < validationIndices.Count; i++)
            {
                validationRowPermutation[i] = validationIndices[i];
            }

            // Just check what type the individual data objects are
            SparseContinuousDataObject sparseContinuousDataObject = null;
            DenseContinuousDataObject denseContinuousDataObject = null;
            DenseDiscreteDataObject denseDiscreteDataObject = null;
            SparseDiscreteDataObject sparseDiscreteDataObject = null;
            SparseBinaryDataObject sparseBinaryDataObject = null;

            // One view per group is collected for each side, in group order, so the results line
            // up group by group with this set.
            List<DataObject> trainingDataObjectList = new List<DataObject>();
            List<DataObject> validationDataObjectList = new List<DataObject>();

            DataObject trainingDataObj = null;
            DataObject validationDataObj = null;
            
            foreach(DataObject dataObj in this._dataObject.DataObjectList)
            {

                // Each branch builds a training view and a validation view of the group under the
                // two permutations. The typed sets assigned to the out parameters inside the loop
                // are replaced after it, and only the objects added to the two lists reach the
                // results.
                if ((denseContinuousDataObject = dataObj as DenseContinuousDataObject) != null)
                {
                    trainingDataObj = new DenseContinuousDataObject(denseContinuousDataObject, trainingRowPermutation);
                    trainingDataSet = new DenseContinuousDataSet(trainingDataObj as DenseContinuousDataObject, this._target);

                    validationDataObj = new DenseContinuousDataObject(denseContinuousDataObject, validationRowPermutation);
                    validationDataSet = new DenseContinuousDataSet(validationDataObj as DenseContinuousDataObject, this._target);

                    trainingDataObjectList.Add(trainingDataObj);
                    validationDataObjectList.Add(validationDataObj);
                }
                else if ((sparseContinuousDataObject = dataObj as SparseContinuousDataObject) != null)
                {
                    trainingDataObj = new SparseContinuousDataObject(sparseContinuousDataObject, trainingRowPermutation);
                    trainingDataSet = new SparseContinuousDataSet(trainingDataObj as SparseContinuousDataObject, this._target);

                    validationDataObj = new SparseContinuousDataObject(sparseContinuousDataObject, validationRowPermutation);
                    validationDataSet = new SparseContinuousDataSet(validationDataObj as SparseContinuousDataObject, this._target);

                    trainingDataObjectList.Add(trainingDataObj);
                    validationDataObjectList.Add(validationDataObj);
                }
                else if ((denseDiscreteDataObject = dataObj as DenseDiscreteDataObject) != null)
                {
                    trainingDataObj = new DenseDiscreteDataObject(denseDiscreteDataObject, trainingRowPermutation);
                    trainingDataSet = new DenseDiscreteDataSet(trainingDataObj as DenseDiscreteDataObject, this._target);

                    validationDataObj = new DenseDiscreteDataObject(denseDiscreteDataObject, validationRowPermutation);
                    validationDataSet = new DenseDiscreteDataSet(validationDataObj as DenseDiscreteDataObject, this._target);

                    trainingDataObjectList.Add(trainingDataObj);
                    validationDataObjectList.Add(validationDataObj);
                }
                else if ((sparseDiscreteDataObject = dataObj as SparseDiscreteDataObject) != null)
                {
                    trainingDataObj = new SparseDiscreteDataObject(sparseDiscreteDataObject, trainingRowPermutation);
                    trainingDataSet = new SparseDiscreteDataSet(trainingDataObj as SparseDiscreteDataObject, this._target);

                    validationDataObj = new SparseDiscreteDataObject(sparseDiscreteDataObject, validationRowPermutation);
                    validationDataSet = new SparseDiscreteDataSet(validationDataObj as SparseDiscreteDataObject, this._target);

                    trainingDataObjectList.Add(trainingDataObj);
                    validationDataObjectList.Add(validationDataObj);
                }
                else if ((sparseBinaryDataObject = dataObj as SparseBinaryDataObject) != null)
                {
                    trainingDataObj = new SparseBinaryDataObject(sparseBinaryDataObject, trainingRowPermutation);
                    trainingDataSet = new SparseBinaryDataSet(trainingDataObj as SparseBinaryDataObject, this._target);

                    validationDataObj = new SparseBinaryDataObject(sparseBinaryDataObject, validationRowPermutation);
                    validationDataSet = new SparseBinaryDataSet(validationDataObj as SparseBinaryDataObject, this._target);

                    trainingDataObjectList.Add(trainingDataObj);
                    validationDataObjectList.Add(validationDataObj);
                }
                else
                {
                    // An unsupported group kind ends the split with ArgumentException.
                    throw new ArgumentException("Invalid DataObject");
                }
            }
            // Both results keep this set's full target array, so targets are still looked up by
            // original row through each result's permutation.
            trainingDataSet = new GeneralDataSet(trainingDataObjectList, this._target);
            validationDataSet = new GeneralDataSet(validationDataObjectList, this._target);
        }

        /// <summary>
        /// Draws one number per sample and compares it with two cumulative cut points: below
        /// trainingPercentage goes to training, below trainingPercentage + validationPercentage
        /// goes to validation, and the rest goes to test. With 0.6 and 0.2, a draw of 0.65 lands in
        /// validation and a draw of 0.85 lands in test. If the two percentages sum to 1 or more,
        /// test stays empty. fullCase only feeds the debug assertion.
        /// </summary>
        public override void CreateTrainingValidationAndTest(float trainingPercentage, float validationPercentage, out DataSet trainingDataSet, out DataSet validationDataSet, out DataSet testDataSet)
        {
            int trainingCase = (int)(trainingPercentage * this.NumSamples);
            int validationCase = (int)(validationPercentage * this.NumSamples);
            int fullCase = trainingCase + validationCase;
            int i;
            Debug.Assert(fullCase <= this.NumSamples);

            List<int> trainingIndices = new List<int>();
            List<int> validationIndices = new List<int>();
            List<int> testIndices = new List<int>();

            Random rand = new Random();
            for (i = 0; i < this.NumSamples; i++)
            {
                double r = rand.NextDouble();
                if (r < trainingPercentage)
                    trainingIndices.Add(this._permutationArray[i]);
                else if (r < trainingPercentage + validationPercentage)
                    validationIndices.Add(this._permutationArray[i]);
                else
                    testIndices.Add(this._permutationArray[i]);
            }

            IntArray trainingRowPermutation = new IntArray(trainingIndices.Count);
            for (i = 0; i < trainingIndices.Count; i++)
            {
                trainingRowPermutation[i] = trainingIndices[i];
            }

            IntArray validationRowPermutation = new IntArray(validationIndices.Count);
            for (i = 0; i < validationIndices.Count; i++)
            {
                validationRowPermutation[i] = validationIndices[i];
            }

            // The test permutation gets whatever rows the draws left over, and it may be empty.
            IntArray testRowPermutation = new IntArray(testIndices.Count);
            for (i = 0; i < testIndices.Count; i++)
            {
                testRowPermutation[i] = testIndices[i];
            }

            // Just check what type the individual data objects are
            SparseContinuousDataObject sparseContinuousDataObject = null;
            DenseContinuousDataObject denseContinuousDataObject = null;
            DenseDiscreteDataObject denseDiscreteDataObject = null;
            SparseDiscreteDataObject sparseDiscreteDataObject = null;
            SparseBinaryDataObject sparseBinaryDataObject = null;

            List<DataObject> trainingDataObjectList = new List<DataObject>();
            List<DataObject> validationDataObjectList = new List<DataObject>();
            List<DataObject> testDataObjectList = new List<DataObject>();

            DataObject trainingDataObj = null;
            DataObject validationDataObj = null;
            DataObject testDataObj = null;
            foreach (DataObject dataObj in this._dataObject.DataObjectList)
            {

                // Each branch builds three views of the group, one per permutation; as in Split,
                // the typed sets assigned to the out parameters here are replaced after the loop.
                if ((denseContinuousDataObject = dataObj as DenseContinuousDataObject) != null)
                {
                    trainingDataObj = new DenseContinuousDataObject(denseContinuousDataObject, trainingRowPermutation);
                    trainingDataSet = new DenseContinuousDataSet(trainingDataObj as DenseContinuousDataObject, this._target);

                    validationDataObj = new DenseContinuousDataObject(denseContinuousDataObject, validationRowPermutation);
                    validationDataSet = new DenseContinuousDataSet(validationDataObj as DenseContinuousDataObject, this._target);

                    testDataObj = new DenseContinuousDataObject(denseContinuousDataObject, testRowPermutation);
                    testDataSet = new DenseContinuousDataSet(testDataObj as DenseContinuousDataObject, this._target);

                    trainingDataObjectList.Add(trainingDataObj);
                    validationDataObjectList.Add(validationDataObj);
                    testDataObjectList.Add(testDataObj);
                }
                else if ((sparseContinuousDataObject = dataObj as SparseContinuousDataObject) != null)
                {
                    trainingDataObj = new SparseContinuousDataObject(sparseContinuousDataObject, trainingRowPermutation);
                    trainingDataSet = new SparseContinuousDataSet(trainingDataObj as SparseContinuousDataObject, this._target);

                    validationDataObj = new SparseContinuousDataObject(sparseContinuousDataObject, validationRowPermutation);
                    validationDataSet = new SparseContinuousDataSet(validationDataObj as SparseContinuousDataObject, this._target);

                    testDataObj = new SparseContinuousDataObject(sparseContinuousDataObject, testRowPermutation);
                    testDataSet = new SparseContinuousDataSet(testDataObj as SparseContinuousDataObject, this._target);

                    trainingDataObjectList.Add(trainingDataObj);
                    validationDataObjectList.Add(validationDataObj);
                    testDataObjectList.Add(testDataObj);
                }
                else if ((denseDiscreteDataObject = dataObj as DenseDiscreteDataObject) != null)
                {
                    trainingDataObj = new DenseDiscreteDataObject(denseDiscreteDataObject, trainingRowPermutation);
                    trainingDataSet = new DenseDiscreteDataSet(trainingDataObj as DenseDiscreteDataObject, this._target);

                    validationDataObj = new DenseDiscreteDataObject(denseDiscreteDataObject, validationRowPermutation);
                    validationDataSet = new DenseDiscreteDataSet(validationDataObj as DenseDiscreteDataObject, this._target);

                    testDataObj = new DenseDiscreteDataObject(denseDiscreteDataObject, testRowPermutation);
                    testDataSet = new DenseDiscreteDataSet(testDataObj as DenseDiscreteDataObject, this._target);

                    trainingDataObjectList.Add(trainingDataObj);
                    validationDataObjectList.Add(validationDataObj);
                    testDataObjectList.Add(testDataObj);
                }
                else if ((sparseDiscreteDataObject = dataObj as SparseDiscreteDataObject) != null)
                {
                    trainingDataObj = new SparseDiscreteDataObject(sparseDiscreteDataObject, trainingRowPermutation);
                    trainingDataSet = new SparseDiscreteDataSet(trainingDataObj as SparseDiscreteDataObject, this._target);

                    validationDataObj = new SparseDiscreteDataObject(sparseDiscreteDataObject, validationRowPermutation);
                    validationDataSet = new SparseDiscreteDataSet(validationDataObj as SparseDiscreteDataObject, this._target);

                    testDataObj = new SparseDiscreteDataObject(sparseDiscreteDataObject, testRowPermutation);
                    testDataSet = new SparseDiscreteDataSet(testDataObj as SparseDiscreteDataObject, this._target);

                    trainingDataObjectList.Add(trainingDataObj);
                    validationDataObjectList.Add(validationDataObj);
                    testDataObjectList.Add(testDataObj);
                }
                else if ((sparseBinaryDataObject = dataObj as SparseBinaryDataObject) != null)
                {
                    trainingDataObj = new SparseBinaryDataObject(sparseBinaryDataObject, trainingRowPermutation);
                    trainingDataSet = new SparseBinaryDataSet(trainingDataObj as SparseBinaryDataObject, this._target);

                    validationDataObj = new SparseBinaryDataObject(sparseBinaryDataObject, validationRowPermutation);
                    validationDataSet = new SparseBinaryDataSet(validationDataObj as SparseBinaryDataObject, this._target);

                    testDataObj = new SparseBinaryDataObject(sparseBinaryDataObject, testRowPermutation);
                    testDataSet = new SparseBinaryDataSet(testDataObj as SparseBinaryDataObject, this._target);

                    trainingDataObjectList.Add(trainingDataObj);
                    validationDataObjectList.Add(validationDataObj);
                    testDataObjectList.Add(testDataObj);
                }
                else
                {
                    // An unsupported group kind ends the three-way split with ArgumentException.
                    throw new ArgumentException("Invalid DataObject");
                }
            }
            // All three results keep this set's full target array and differ only in the rows
            // their groups address.
            trainingDataSet = new GeneralDataSet(trainingDataObjectList, this._target);
            validationDataSet = new GeneralDataSet(validationDataObjectList, this._target);
            testDataSet = new GeneralDataSet(testDataObjectList, this._target);
        }

        #endregion
    }
}
