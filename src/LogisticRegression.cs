/*
 * Trains and applies a one-vs-rest logistic regression: a sample is positive when its target
 * equals the stored label, and the model outputs the sigmoid of a weighted sum plus a threshold.
 * The dot product and the per-sample weight update are virtual hooks whose base versions return 0
 * and do nothing, so a derived class supplies the feature representation. Train runs stochastic
 * gradient epochs and keeps the weights that made the fewest classification errors.
 * TrainWithMetricModelSelection instead snapshots weights during training and picks one by
 * comparing the snapshots' behaviour on labeled and unlabeled data.
 */
using System;
using System.Runtime.Serialization;
using System.IO;
using ShoNS.Array;
using System.Collections.Generic;

namespace Classifier
{
    [Serializable]
    public class LogisticRegression : ISerializable
    {
        protected double _version;
        protected object _label;
        protected double _stepSizeForClass;
        protected double _stepSizeForRest;
        protected double _probabilityThresholdForTest;
        protected int _maximumNumberTrainingEpochs;
        protected double _l2RegularizationConstant;
        /// <summary>
        /// Written by hand in GetObjectData as the bytes from DoubleArray.SaveToStream, and read
        /// back from them by the serialization constructor.
        /// </summary>
        [NonSerialized]
        protected DoubleArray _weights;
        protected double _thresh;
        /// <summary>
        /// Best weights seen so far during Train. They are not saved by GetObjectData, so after
        /// deserialization this is null until an epoch of Train completes.
        /// </summary>
        [NonSerialized]
        protected DoubleArray _minWeights;
        private double _minThresh;

        /// <summary>
        /// Defaults are a step size of 0.001 for both sides, a decision threshold of 0.5 and 1000
        /// epochs. The default label -1 is a boxed int, so only targets equal to a boxed int -1
        /// count as positive.
        /// </summary>
        protected LogisticRegression()
        {
            _thresh = 0.0;
            _minThresh = 0.0;
            this._label = -1;
            this._stepSizeForRest = 1e-3;
            this._stepSizeForClass = 1e-3;
            this._probabilityThresholdForTest = 0.50;
            this._maximumNumberTrainingEpochs = 1000;
            this._l2RegularizationConstant = 0.0;
        }

        protected LogisticRegression(object label)
        {
            _thresh = 0.0;
            _minThresh = 0.0;
            this._label = label;
            this._stepSizeForRest = 1e-3;
            this._stepSizeForClass = 1e-3;
            this._probabilityThresholdForTest = 0.50;
            this._maximumNumberTrainingEpochs = 1000;
            this._l2RegularizationConstant = 0.0;
        }

        /// <summary>
        /// This constructor is here to support the ISerializable interface
        /// </summary>
        protected LogisticRegression(SerializationInfo info, StreamingContext context)
        {
            // Reads back the keys written by GetObjectData; a missing key throws
            // SerializationException. _minWeights and _minThresh are not restored.
            _version = info.GetDouble("version");
            _label = info.GetValue("label", System.Type.GetType("System.Object"));
            _stepSizeForClass = info.GetDouble("classStepSize");
            _stepSizeForRest = info.GetDouble("restStepSize");
            _probabilityThresholdForTest = info.GetDouble("probThresh");
            _maximumNumberTrainingEpochs = info.GetInt32("maxEpochs");
            _l2RegularizationConstant = info.GetDouble("l2RegConst");
            byte[] b = (byte[])info.GetValue("weights", System.Type.GetType("System.Byte[]"));
            MemoryStream ms = new MemoryStream(b);
            _weights = new DoubleArray(ms);
            _thresh = info.GetDouble("thresh");
        }

        /// <summary>
        /// Save this object to disk.  Overrides base class and calls
        /// the base class first.
        /// </summary>
        /// <param name="info">serialization info</param>
        /// <param name="context">serialization streaming context</param>
        [System.Security.Permissions.SecurityPermissionAttribute(
                            System.Security.Permissions.SecurityAction.Demand, 
                            SerializationFormatter = true)]
        public virtual void GetObjectData(SerializationInfo info, 
            System.Runtime.Serialization.StreamingContext context)
        {
            // _weights must be set, by training or SetWeightsAndThresh, before this runs, because
            // it is dereferenced to write its bytes.
            info.AddValue("version", _version);
            info.AddValue("label", _label);
            info.AddValue("classStepSize", _stepSizeForClass);
            info.AddValue("restStepSize", _stepSizeForRest);
            info.AddValue("probThresh", _probabilityThresholdForTest);
            info.AddValue("maxEpochs", _maximumNumberTrainingEpochs);
            info.AddValue("l2RegConst", _l2RegularizationConstant);
            MemoryStream ms = new MemoryStream();
            _weights.SaveToStream(ms);
            byte[] b = ms.GetBuffer();
            info.AddValue("weights", b);
            info.AddValue("thresh", _thresh);
        }

        /// <summary>
        /// Evaluates the provided DataObject with the logistic regression model
        /// </summary>
        /// <param name="dataObj">The DataObject to evaluate</param>
        /// <param name="samp">The columns of dataObj to evaluate</param>
        /// <returns>The scalar value from the evaluation. A result < 0.5 will be considered the rest class; otherwise it will be considered the class of interest.</returns>
        public double Eval(DataObject dataObj, int samp)
        {
            // Example: a logit of 0 gives 0.5 and a logit of 2 gives about 0.881; a very negative
            // logit makes Exp overflow to infinity and the result 0.
            double logit = this.DotProduct(dataObj, samp, this._weights) + this._thresh;
            double prob = 1.0 / (1.0 + Math.Exp(-logit));
            return (prob);
        }

        /// <summary>
        /// Same sigmoid with weights and threshold supplied by the caller, so stored snapshots can
        /// be scored without touching the current model.
        /// </summary>
        public double Eval(DataObject dataObj, int samp, DoubleArray weights, double threshold)
        {
            double logit = this.DotProduct(dataObj, samp, weights) + threshold;
            double prob = 1.0 / (1.0 + Math.Exp(-logit));
            return (prob);
        }

        /// <summary>
        /// output must already hold at least NumSamples entries; it is filled in place.
        /// </summary>
        public void EvalAll(DataObject dataObj, ref DoubleArray output)
        {
            for (int i = 0; i < dataObj.NumSamples; i++)
                output[i] = this.Eval(dataObj, i);
        }

        public int Train(DataSet trainingDataSet, DataSet validationDataSet)
        {
            double y;
            int maxClassificationErrors = int.MaxValue;
            int clErrors, samp, i;
            double delta;
            IntArray saveIndexes, unsortedIndexes;

            // Weights are allocated only on the first call, so later calls continue from the
            // current weights instead of restarting from zero.
            if (ReferenceEquals(this._weights, null))
            {
                this._weights = new DoubleArray(trainingDataSet.NumDim);
                this._minWeights = new DoubleArray(trainingDataSet.NumDim);
            }

            // Shuffling during training acts on a deep copy of the permutation array, and the
            // original array object is put back at the end, so the caller's sample order is
            // unchanged when Train returns.
            saveIndexes = (IntArray)trainingDataSet.PermutationArray.CopyDeep();
            unsortedIndexes = trainingDataSet.PermutationArray;
            trainingDataSet.PermutationArray = saveIndexes;

            for (i = 0; i < this._maximumNumberTrainingEpochs; i++)
            {
                trainingDataSet.RandomizePermutationArray();
                for (samp = 0; samp < trainingDataSet.NumSamples; samp++)
                {
                    object obj = trainingDataSet.GetTarget(samp);
                    if (this._label.Equals(obj))
                        y = 1.0;
                    else
                        y = 0.0;
                    // Stochastic gradient step for the log-likelihood. For example, with y = 1, fx
                    // = 0.8 and a step of 0.001, delta = 0.0002. Positives and negatives use
                    // separate step sizes, so one side can be weighted more.
                    double fx = this.Eval(trainingDataSet.DataObject, samp);
                    if (y > 0.5)
                        delta = this._stepSizeForClass * (y - fx);
                    else
                        delta = this._stepSizeForRest * (y - fx);
                    this.UpdateWeights(trainingDataSet, samp, delta);
                    // The threshold acts as a bias whose input is always 1, so it moves by delta
                    // itself.
                    this._thresh = this._thresh + delta;
                }

                // Errors are counted on the validation set when one is given, otherwise on the
                // training set itself.
                if (validationDataSet != null)
                {
                    clErrors = this.Test(validationDataSet, this._probabilityThresholdForTest);
                } 
                else
                    clErrors = this.Test(trainingDataSet, this._probabilityThresholdForTest);

                // The first epoch always sets the baseline. Later epochs replace it only with
                // strictly fewer errors, so the earliest epoch wins among equal counts.
                if (i != 0)
                {
                    if (clErrors < maxClassificationErrors)
                    {
                        maxClassificationErrors = clErrors;
                        this._minWeights = (DoubleArray) this._weights.CopyDeep();
                        _minThresh = this._thresh;
                    }
                }
                else
                {
                    maxClassificationErrors = clErrors;
                    this._minWeights = (DoubleArray) this._weights.CopyDeep();
                    _minThresh = this._thresh;
                }
            } // end of loop over numTraining

            // The model kept is the best epoch's snapshot, not the last epoch's weights; the deep
            // copy keeps _weights and _minWeights as separate arrays.
            this._weights = (DoubleArray)this._minWeights.CopyDeep();
            this._thresh = _minThresh;
            trainingDataSet.PermutationArray = unsortedIndexes;

            // Returns the error count of the kept epoch.
            return (maxClassificationErrors);
        }

        /// <summary>
        /// Unlike Train, this ignores the stored step sizes and epoch limit and uses eta1 for
        /// positives, eta0 for negatives and maxNumEpochs. It does not allocate _weights, so they
        /// must already exist before it is called.
        /// </summary>
        public void TrainWithMetricModelSelection(
            DataSet labeledTrainingDataSet,
            DataSet unlabeledTrainingDataSet,
            double eta0, double eta1, int maxNumEpochs)
        {
            double y, delta; // 1 or 0, true and computed class
            List<DoubleArray> weightVectors = new List<DoubleArray>();
            // One threshold slot per epoch is enough, because at most one snapshot is taken per
            // epoch.
            DoubleArray threshes = new DoubleArray(maxNumEpochs);

            IntArray saveIndexes = (IntArray)
                labeledTrainingDataSet.PermutationArray.CopyDeep();
            // This is the upper bound on the number of models for selection.
            int selectionNumModels = 10;
            // The frequency to schedule an update.
            int updateFrequency = 1;
            // If the epoch size is greater than the selection set, setup a
            // snapshot frequency for each selectionNumModels.
            if (maxNumEpochs > selectionNumModels)
                updateFrequency = maxNumEpochs / selectionNumModels;
            // Loop over each training epoch.
            int weightCounter = 0; int epoch = 0;
            // Example of the snapshot schedule: 25 epochs give a frequency of 25 / 10 = 2, so
            // snapshots are taken at epochs 0, 2, ..., 24, thirteen in all. With 10 or fewer
            // epochs, every epoch is kept.
            for (; epoch < maxNumEpochs; epoch++)
            {
                // Random permutation for each label class.
                labeledTrainingDataSet.RandomizePermutationArray();

                for (int samp = 0; samp < labeledTrainingDataSet.NumSamples; samp++)
                {
                    if (this._label.Equals(
                        labeledTrainingDataSet.GetTarget(samp)))
                        y = 1.0;
                    else
                        y = 0.0;
                    double fx = this.Eval(labeledTrainingDataSet.DataObject,
                        samp);
                    if (y > 0.5)
                        delta = eta1 * (y - fx);
                    else
                        delta = eta0 * (y - fx);
                    this.UpdateWeights(
                        labeledTrainingDataSet, samp, delta);
                    this._thresh = this._thresh + delta;
                } // end of labeled set

                // Snap shot the current weight vector.
                if (epoch % updateFrequency == 0)
                {
                    // Epoch 0 is always snapshotted, since 0 modulo any frequency is 0. Deep
                    // copies keep the snapshots apart from the weights still being trained.
                    weightVectors.Add((DoubleArray)this._weights.CopyDeep());
                    threshes[weightCounter++] = this._thresh;
                }
            } // end of epoch.

            // Calculate the consistency for each model, "1 and "epoch",
            DoubleArray numer = new DoubleArray(weightCounter, weightCounter);
            DoubleArray denom = new DoubleArray(weightCounter, weightCounter);
            DoubleArray classDist = new DoubleArray(weightCounter);
            // Snapshot 0 has no earlier model to compare with, so its score is its labeled-set
            // error alone.
            classDist[0] = ConditionalClassificationDistance(
                labeledTrainingDataSet, weightVectors[0], threshes[0]);
            for (int index = 1; index < weightCounter; index++)
            {
                // Normalizing factor, labeled and unlabled.
                double numerPart = HypothesisClassificationDistance(
                                    unlabeledTrainingDataSet,
                                    weightVectors[0], threshes[0],
                                    weightVectors[index], threshes[index]);
                double denomPart = HypothesisClassificationDistance(
                                   labeledTrainingDataSet,
                                   weightVectors[0], threshes[0],
                                   weightVectors[index], threshes[index]);
                // The ratio compares how far two snapshots disagree on unlabeled data with how far
                // they disagree on labeled data. The 1e-7 term keeps it finite when they agree
                // exactly on the labeled set. For example, distances of 0.2 and 0.1 give a ratio
                // of about 2.
                double maxValue = numerPart / (denomPart + 0.0000001);

                // Loop over all arguments, to find the minimum over.
                for (int val = 1; val < index; val++)
                {
                    numerPart = HypothesisClassificationDistance(
                                    unlabeledTrainingDataSet,
                                    weightVectors[val], threshes[val],
                                    weightVectors[index], threshes[index]);
                    denomPart = HypothesisClassificationDistance(
                                   labeledTrainingDataSet,
                                   weightVectors[val], threshes[val],
                                   weightVectors[index], threshes[index]);
                    double tmpValue = numerPart / (denomPart + 0.0000001);

                    // The largest ratio against any earlier snapshot is kept.
                    if (tmpValue > maxValue)
                    {
                        maxValue = tmpValue;
                    }
                }

                // A snapshot's score is its labeled error scaled by that largest ratio. A model
                // that fits the labels but drifts on unlabeled data, relative to earlier
                // snapshots, therefore scores higher.
                classDist[index] = 
                    this.ConditionalClassificationDistance(
                        labeledTrainingDataSet,
                        weightVectors[index], threshes[index]) * maxValue;
            }

            // Select the weights using the minimum of the expected distance
            // to prediction.
            IntArray sortedIndexes;
            classDist.SortIndex(out sortedIndexes);
            // The chosen snapshot array is used directly; it is already a deep copy, and only the
            // local list held it.
            this._weights = weightVectors[sortedIndexes[0]];
            this._thresh = threshes[sortedIndexes[0]];

            // Reset the label datset's ordering.
            labeledTrainingDataSet.PermutationArray = 
                (IntArray)saveIndexes.CopyDeep();
        }

        /// <summary>
        /// A positive counts as an error below probThresh and a negative at or above it, so a
        /// probability exactly at the threshold counts as a positive prediction.
        /// </summary>
        private int Test(DataSet dataSet, double probThresh)
        {
            int clErrors = 0;
            for (int samp = 0; samp < dataSet.NumSamples; samp++)
            {
                double fx = this.Eval(dataSet.DataObject, samp);
                object obj = dataSet.GetTarget(samp);
                if (this._label.Equals(obj))
                {
                    if (fx < probThresh) clErrors++;
                }
                else
                {
                    if (fx >= probThresh) clErrors++;
                }
            }

            return (clErrors);
        }

        public object Target
        {
            get
            {
                return this._label;
            }
        }

        public int MaximumNumberTrainingEpochs
        {
            get
            {
                return this._maximumNumberTrainingEpochs;
            }
            set
            {
                this._maximumNumberTrainingEpochs = value;
            }
        }

        public double StepSizeForClass
        {
            get
            {
                return this._stepSizeForClass;
            }
            set
            {
                this._stepSizeForClass = value;
            }
        }

        public double StepSizeForRest
        {
            get
            {
                return this._stepSizeForRest;
            }
            set
            {
                this._stepSizeForRest = value;
            }
        }

        public double ProbabilityThreshold
        {
            get
            {
                return this._probabilityThresholdForTest;
            }
            set
            {
                this._probabilityThresholdForTest = value;
            }
        }

        public double L2RegularizationThreshold
        {
            get
            {
                return this._l2RegularizationConstant;
            }
            set
            {
                this._l2RegularizationConstant = value;
            }
        }

        /// <summary>
        /// Without an override, every dot product is 0, so every prediction is sigmoid(threshold).
        /// </summary>
        protected virtual double DotProduct(DataObject dataObjMat, 
            int samp, DoubleArray weights) { return 0.0; }

        protected virtual void UpdateWeights(DataSet dataObjSet, 
            int samp, double value) { }

        /// <summary>
        /// Root mean square difference between two models' probabilities over all samples. Example:
        /// the pairs (0.9, 0.6) and (0.5, 0.5) give sqrt((0.09 + 0) / 2) ≈ 0.212. An empty set
        /// gives 0 / 0, which is NaN.
        /// </summary>
        private double HypothesisClassificationDistance(
            DataSet dataSet, DoubleArray fWeights, double fThresh,
            DoubleArray gWeights, double gThresh)
        {
            double totalSum = 0.0;
            for (int samp = 0; samp < dataSet.NumSamples; samp++)
            {
                double fVal = this.Eval(dataSet.DataObject, samp, 
                    fWeights, fThresh);
                double gVal = this.Eval(dataSet.DataObject, samp, 
                    gWeights, gThresh);
                double tmp = fVal - gVal;
                totalSum += tmp * tmp;

            }
            double probDist = Math.Sqrt(totalSum / dataSet.NumSamples);
            return probDist;
        }

        /// <summary>
        /// Root mean square gap between the 0/1 label indicator and the model's probability.
        /// Example: a positive scored 0.7 and a negative scored 0.4 give sqrt((0.09 + 0.16) / 2) ≈
        /// 0.354.
        /// </summary>
        private double ConditionalClassificationDistance(
            DataSet dataSet, DoubleArray weights, double thresh)
        {
            double tmp;
            double totalSum = 0.0;
            for (int samp = 0; samp < dataSet.NumSamples; samp++)
            {
                if (this._label.Equals(dataSet.GetTarget(samp)))
                {
                    tmp = 1.0;
                }
                else
                {
                    tmp = 0.0;
                }

                double vote = this.Eval(dataSet.DataObject, samp, weights, thresh);
                double tmp2 = tmp - vote;
                totalSum += tmp2 * tmp2;
            }
            double probDist = Math.Sqrt(totalSum / dataSet.NumSamples);
            return probDist;
        }

        internal void CopyDeepWeightsAndThresh(out DoubleArray weights, out double threshold)
        {
            // Hands out a deep copy, so later changes by the caller do not alter the model.
            weights = (DoubleArray)this._weights.CopyDeep();
            threshold = _thresh;
        }

        /// <summary>
        /// Stores the caller's array itself, without copying, so later changes to that array change
        /// the model.
        /// </summary>
        internal void SetWeightsAndThresh(DoubleArray weights, double threshold)
        {
            _weights = weights;
            _thresh = threshold;
        }

        /// <summary>
        /// Copies numWeights entries starting at weightOffset; offset plus count must stay within
        /// the weight vector.
        /// </summary>
        internal DoubleArray GetFeatureWeights(int weightOffset, int numWeights)
        {
            DoubleArray weightVector = new DoubleArray(numWeights);
            for (int i = 0; i < numWeights; i++)
                weightVector[i] = _weights[weightOffset + i];
            return weightVector;
        }
    }
}
