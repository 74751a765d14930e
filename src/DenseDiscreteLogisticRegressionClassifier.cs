/*
 * Builds one dense discrete logistic-regression model for each distinct target in the training set
 * and stores it in _logReg under that target. Each model is configured from the classifier's step
 * sizes, test threshold, epoch limit and L2 constant. The method then refills _featureList with a
 * deep copy of every feature.
 */
using System;
using System.Linq;
using ShoNS.Array;
using L1LR;

namespace Classifier
{
    [Serializable]
    public class DenseDiscreteLogisticRegressionClassifier : LogisticRegressionClassifier
    {
        public DenseDiscreteLogisticRegressionClassifier()
        {
        }

        protected override void Initialize(DataSet trainingSet)
        {
            DenseDiscreteDataSet dsTrainingSet = trainingSet as DenseDiscreteDataSet;

            for (int i = 0; i < trainingSet.NumSamples; i++)
            {
                object target = trainingSet.GetTarget(i);
                // Only the first sample of each target creates a model; later samples with the
                // same target are skipped.
                if (!_logReg.ContainsKey(target))
                {
                    // When there is only 2 logRegs the prob of being -1 will 
                    // always be 1 - probOfPositive.
                    double thresh;
                    DoubleArray w;
                    // _numLogReg still holds its value from before this call here. So the first
                    // model's weights and threshold are copied into the second only when an
                    // earlier setup counted one binary model and a third target is now appearing.
                    if (_logReg.Count == 2 && _numLogReg == 1)
                    {
                        _logReg[_logReg.Keys.ElementAt(0)].CopyDeepWeightsAndThresh(out w, out thresh);
                        _logReg[_logReg.Keys.ElementAt(1)].SetWeightsAndThresh(w, thresh);
                    }

                    // instantate a new LogestReg
                    DenseDiscreteLogisticRegression thisLR = new DenseDiscreteLogisticRegression(target, dsTrainingSet.NumFeatures);
                    thisLR.StepSizeForClass = _stepSizeForClass;
                    thisLR.StepSizeForRest = _stepSizeForRest;
                    thisLR.ProbabilityThreshold = _probabilityThresholdForTest;
                    thisLR.MaximumNumberTrainingEpochs = _maximumNumberTrainingEpochs;
                    thisLR.L2RegularizationThreshold = _l2RegularizationConstant;
                    _logReg[target] = thisLR;
                }
            }
            int numLogReg = _logReg.Count;
            // Example: targets {0,1} give 1, so a two-class problem counts as one model; targets
            // {a,b,c} give 3.
            _numLogReg = numLogReg > 2 ? numLogReg : 1;
            DenseDiscreteDataObject dataObject = (DenseDiscreteDataObject)dsTrainingSet.DataObject;
            // Clearing first leaves exactly one entry per feature index, in index order.
            _featureList.Clear();
            for (int j = 0; j < trainingSet.NumFeatures; j++)
            {
                DiscreteFeature feature = dataObject.GetFeature(j) as DiscreteFeature;
                DiscreteFeature newFeature = (DiscreteFeature)feature.CopyDeep();
                _featureList.Add(newFeature);
            }
        }
    }
}
