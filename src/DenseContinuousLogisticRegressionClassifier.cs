/*
 * Builds a logistic-regression classifier over dense continuous data from labeled samples.
 * Initialize must run before the shared training routine: it creates one regression per class
 * label seen in the set and copies the classifier's training settings into it. It then rebuilds
 * the feature list from deep copies of the set's continuous features. While only two labels are
 * known, the classifier records a single regression as active. When a third label arrives, the
 * second regression is first given the first's weights and threshold.
 */
using System;
using System.Linq;
using ShoNS.Array;
namespace Classifier
{
    [Serializable()]
    public class DenseContinuousLogisticRegressionClassifier : LogisticRegressionClassifier
    {
        public DenseContinuousLogisticRegressionClassifier()
            : base()
        {

        }

        public override void TrainWithMetricModelSelection(DataSet labeledTrainingDataSet, DataSet unlabeledTrainingDataSet)
        {
            // Initialize runs first so every label in the labeled set has a configured regression
            // before training starts.
            this.Initialize(labeledTrainingDataSet);
            TrainWithMetricModelSelectionCore(labeledTrainingDataSet, unlabeledTrainingDataSet);
        }

        /// <summary>
        /// Creates one regression per newly seen target and copies the classifier's step sizes,
        /// threshold, epoch limit and L2 constant into it.
        /// </summary>
        protected override void Initialize(DataSet trainingSet)
        {
            // A set that is not a DenseContinuousDataSet yields null here, and dts is dereferenced
            // when a new label is found.
            DenseContinuousDataSet dts = trainingSet as DenseContinuousDataSet;

            for (int s = 0; s < trainingSet.NumSamples; s++)
            {
                object target = trainingSet.GetTarget(s);

                // Labels that already have a regression are skipped, so calling this again with
                // overlapping data keeps the trained weights.
                if (!_logReg.ContainsKey(target))
                {
                    // This holds only when the third distinct label is reached, because it needs
                    // exactly two known labels and one active regression.
                    if (_logReg.Count == 2 && _numLogReg == 1)  
                    {  // This is a hack to go from single logistic regression for 2 classes to 2 logistic regressions
                        DoubleArray wts;
                        double thresh;
                        _logReg[_logReg.Keys.ElementAt(0)].CopyDeepWeightsAndThresh(out wts, out thresh);
                        _logReg[_logReg.Keys.ElementAt(1)].SetWeightsAndThresh(wts, thresh);
                    }
                    DenseContinuousLogisticRegression lr = new DenseContinuousLogisticRegression(target, dts.DataObject.NumDim);
                    lr.StepSizeForClass = _stepSizeForClass;
                    lr.StepSizeForRest = _stepSizeForRest;
                    lr.ProbabilityThreshold = _probabilityThresholdForTest;
                    lr.MaximumNumberTrainingEpochs = _maximumNumberTrainingEpochs;
                    lr.L2RegularizationThreshold = _l2RegularizationConstant;
                    _logReg[target] = lr;
                }
            }
            int numLogReg = _logReg.Count;
            // Two labels count as one regression and three or more count as one each. For example,
            // 2 labels give 1 and 4 labels give 4.
            _numLogReg = (numLogReg > 2) ? numLogReg : 1;
            DenseContinuousDataObject dObj = (DenseContinuousDataObject)trainingSet.DataObject;
            // _featureList is rebuilt from this set's feature copies on every call.
            _featureList.Clear();
            for (int f = 0; f < trainingSet.NumFeatures; f++)
            {
                ContinuousFeature cf = dObj.GetFeature(f) as ContinuousFeature;
                ContinuousFeature cfCopy = (ContinuousFeature)cf.CopyDeep();
                _featureList.Add(cfCopy);
            }
        }

    }
}
