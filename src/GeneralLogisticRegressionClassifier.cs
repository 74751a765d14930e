/*
 * Prepares a one-vs-rest logistic regression over a combined multi-group data set before training.
 * Initialize lays the groups end to end in one weight space, adds a model for each target value
 * not seen before, sets how many models are in use, and records or checks the feature layout. The
 * model dictionary, the model count and the feature list are inherited state that persists between
 * calls. A later training set can therefore add classes, but its features must match the first
 * set's features.
 */
using System;
using System.Linq;

using ShoNS.Array;

namespace Classifier
{
    [Serializable()]
    public class GeneralLogisticRegressionClassifier : LogisticRegressionClassifier
    {
        /// <summary>
        /// Default constructor creates a new GeneralLogisticRegressionClassifier
        /// </summary>
        public GeneralLogisticRegressionClassifier() : base()
        {}

        /// <summary>
        /// The training set must be a GeneralDataSet; otherwise the as cast gives null and the next
        /// line throws.
        /// </summary>
        protected override void Initialize(DataSet trainingSet)
        {
            GeneralDataSet generalTrainingSet = trainingSet as GeneralDataSet;
            GeneralDataObject genDataObj = generalTrainingSet.DataObject as GeneralDataObject;
            // Compute the data offset of each individual data object
            IntArray dataOffsetArray = new IntArray(genDataObj.DataObjectList.Count);

            // Each group starts where the earlier ones end: NumDim values [3, 5, 2] give offsets
            // [0, 3, 8] and a total numDim of 10.
            int numDim = 0;
            int idx = 0;
            while (idx < genDataObj.DataObjectList.Count)
            {
                int subNumDim = genDataObj.DataObjectList[idx].NumDim;
                dataOffsetArray[idx] = numDim;
                numDim += subNumDim;
                idx++;
            }


            idx = 0;
            while (idx < trainingSet.NumSamples)
            {
                object target = generalTrainingSet.GetTarget(idx);
                if (!_logReg.ContainsKey(target))
                {
                    // turn a binary classifier into a one vs. rest multiclass classifier
                    if (_logReg.Count == 2 && _numLogReg == 1)
                    {
                        // copy the single weight vector to the second class
                        _logReg[_logReg.Keys.ElementAt(0)].CopyDeepWeightsAndThresh(out DoubleArray w, out double th);
                        _logReg[_logReg.Keys.ElementAt(1)].SetWeightsAndThresh(w, th);
                    }

                    GeneralLogisticRegression singleLogisticRegression = new GeneralLogisticRegression(target, dataOffsetArray, numDim);
                    singleLogisticRegression.StepSizeForClass = _stepSizeForClass;
                    singleLogisticRegression.StepSizeForRest = _stepSizeForRest;
                    singleLogisticRegression.ProbabilityThreshold = _probabilityThresholdForTest;
                    singleLogisticRegression.MaximumNumberTrainingEpochs = _maximumNumberTrainingEpochs;
                    singleLogisticRegression.L2RegularizationThreshold = _l2RegularizationConstant;

                    _logReg[target] = singleLogisticRegression;
                }
                idx++;
            }

            int nLog = _logReg.Count;
            // Two classes are served by one model: a count of 1 or 2 gives 1, and a count of 3
            // gives 3.
            _numLogReg = nLog>2 ? nLog : 1;

            // The first call keeps deep copies of the features, so later training sets are checked
            // against a layout that their own objects cannot change.
            if (_featureList.Count == 0)
            {

                // Loop through the features
                GeneralDataObject dataObject = (GeneralDataObject)trainingSet.DataObject;
                for (idx = 0; idx < trainingSet.NumFeatures; idx++)
                {
                    Feature feature = dataObject.GetFeature(idx);
                    Feature copyFeature = feature.CopyDeep();
                    this._featureList.Add(copyFeature);
                }
            }
            else
            {
                // Loop through the features
                GeneralDataObject dataObject = (GeneralDataObject)trainingSet.DataObject;
                for (idx = 0; idx < trainingSet.NumFeatures; idx++)
                {
                    Feature feature = dataObject.GetFeature(idx);

                    // A later set must match feature by feature in data offset, name and
                    // dimension, or training stops with ArgumentException.
                    if (this._featureList[idx].DataOffset != feature.DataOffset)
                        throw new ArgumentException("Features don't match");

                    if (this._featureList[idx].Name != feature.Name)
                        throw new ArgumentException("Features don't match");

                    if (this._featureList[idx].NumDim != feature.NumDim)
                        throw new ArgumentException("Features don't match");
                }
            }
        }

    }
}
