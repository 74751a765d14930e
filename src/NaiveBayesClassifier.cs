/*
 * Provides the shared naive Bayes machinery: per-class prior bookkeeping, and conversion of
 * per-class log-likelihoods into normalized posterior probabilities. Derived classifiers supply
 * GetClassLabels and LogProbSampleGivenClass. Evaluate combines these with the log priors for
 * every sample and adds one row of probabilities per sample to the output. UpdateClassPrior keeps
 * running counts across training batches, so priors reflect every sample seen so far, not only the
 * latest batch. Train and PreProcess here only throw, so training is left to subclasses.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;

using ShoNS.Array;

namespace Classifier
{
    [Serializable]
    public class NaiveBayesClassifier : ShoClassifier
    {
        /// <summary>
        /// Keyed by class label object using the default equality, so a boxed int 1 and a boxed
        /// long 1 are different keys.
        /// </summary>
        internal Dictionary<object, PriorCounts> _priorCounts;
        internal int _numClasses;
        /// <summary>
        /// Total samples over all earlier UpdateClassPrior calls; it is part of the denominator
        /// when priors are recomputed.
        /// </summary>
        internal double numPrevTrainingSamples;
        internal double _probabilityThreshold;

        public NaiveBayesClassifier()
        {
            _priorCounts = new Dictionary<object, PriorCounts>();
        }

        public override void Train(DataSet trainingSet)
        {
            throw new ArgumentException("Method void Train(DataSet trainingSet) not implemented by this classifier");
        }

        public override void Train(DataSet trainingSet, DataSet validationSet)
        {
            throw new ArgumentException("Method void Train(DataSet trainingSet, DataSet validationSet) not implemented by this classifier");
        }

        public override DataSet PreProcess(DataSet rawDataSet)
        {
            throw new ArgumentException("Method DataSet PreProcess(DataSet rawDataSet) not implemented by this classifier");
        }

        public override ClassifierOutput Evaluate(DataObject dataObject)
        {
            ClassifierOutput classifierOutput = new ClassifierOutput();
            // The order of classLabels fixes the column order of every row added below.
            List<object> classLabels = GetClassLabels();
            classifierOutput.SetInputTargets(classLabels);
            List<object> sortProbTargets = classifierOutput.GetSortedTargets();

            for (int samp = 0; samp < dataObject.NumSamples; samp++)
            {
                // Floor for the total probability, so it is never divided by zero; the shift below
                // keeps it at 1 or more.
                double minValue = 1e-20;
                // Holds the log joint probabilities first, and is overwritten with the normalized
                // probabilities.
                DoubleArray probs = new DoubleArray(_numClasses);
                double totProb = 0.0;
                double maxLogJointProb = double.NegativeInfinity;
                int tmpClassNum = 0;
                foreach (object classNum in classLabels)
                {
                    NaiveBayesClassifier.PriorCounts priorCounts = _priorCounts[classNum];
                    double logProbSampleGivenClass = LogProbSampleGivenClass(dataObject, samp, classNum);
                    double logJointProb = priorCounts.LogClassPrior + logProbSampleGivenClass;
                    probs[tmpClassNum] = logJointProb;
                    maxLogJointProb = Math.Max(maxLogJointProb, logJointProb);
                    tmpClassNum++;
                }
                // Exp of a large negative log-probability underflows to 0, so each is taken
                // relative to the largest; the largest class then contributes 1.
                for (int i = 0; i < tmpClassNum; i++)
                {
                    // Example: log joints of -1000 and -1001 become 1 and about 0.368, which sum
                    // to 1.368 and normalize to about 0.731 and 0.269; taking Exp directly would
                    // give 0 for both.
                    probs[i] = Math.Exp(probs[i] - maxLogJointProb);
                    totProb += probs[i];
                }

                // Normalize
                if (totProb > minValue)
                {
                    // Normalization runs over _numClasses, so classLabels must have exactly that
                    // many entries.
                    for (int i = 0; i < _numClasses; i++)
                        probs[i] = probs[i] / totProb;
                }
                else
                {
                    for (int i = 0; i < _numClasses; i++)
                        probs[i] = probs[i] / (totProb + minValue);
                }
                // Each sample appends one row, so output row i belongs to sample i.
                classifierOutput.AddRow(probs);
            }
            return classifierOutput;
        }

        internal virtual List<object> GetClassLabels()
        {
            // Derived classifiers must override this; Evaluate calls it first.
            throw new ArgumentException("NaiveBayesClass - Should not have reached GetClassLabels()");
        }

        /// <summary>
        /// Set by training code; Evaluate sizes each probability row from it.
        /// </summary>
        public virtual int NumClasses
        {
            get
            {
                return this._numClasses;
            }
        }

        public override double ProbabilityThreshold
        {
            get
            {
                return _probabilityThreshold;
            }
            set
            {
                _probabilityThreshold = value;
            }
        }

        /// <summary>
        /// Recomputes class priors from the counts of all earlier batches plus this batch. Every target
        /// in dataSet must already be a key in _priorCounts, or the lookup throws
        /// KeyNotFoundException.
        /// </summary>
        protected void UpdateClassPrior(DataSet dataSet)
        {
            int numSamples = dataSet.NumSamples;
            // ClassPriorCount = previous counts + current counts
            // Start from the earlier batches' counts
            foreach (Object classNum in _priorCounts.Keys)
            {
                PriorCounts priorCounts = _priorCounts[classNum];
                priorCounts.ClassPriorCount = priorCounts.PrevClassPriorCount;
            }
            // Initialize class count with new data
            for (int sampleIndex = 0; sampleIndex < dataSet.NumSamples; sampleIndex++)
            {
                object target = dataSet.GetTarget(sampleIndex);
                PriorCounts priorCounts = _priorCounts[target];
                priorCounts.ClassPriorCount += 1.0;
                _priorCounts[target] = priorCounts;
            }

            // Example: an earlier batch of 6 with counts A 4 and B 2, plus a new batch of 4 with A
            // 1 and B 3, gives counts of 5 and 5 over 10 samples, so both priors become 0.5.
            foreach (Object classNum in _priorCounts.Keys)
            {
                PriorCounts priorCounts = _priorCounts[classNum];
                priorCounts.ClassPrior = priorCounts.ClassPriorCount;
                // A class with no samples in any batch gets a prior of 0 and a log prior of
                // -Infinity, which gives it probability 0 in Evaluate. An empty first batch makes
                // the denominator 0 and the priors NaN.
                priorCounts.ClassPrior /= (numPrevTrainingSamples + numSamples);
                priorCounts.LogClassPrior = Math.Log(priorCounts.ClassPrior);
                // Stored as the starting count for the next batch.
                priorCounts.PrevClassPriorCount = priorCounts.ClassPriorCount;
            }

            numPrevTrainingSamples += numSamples;
        }

        public virtual double LogProbSampleGivenClass(DataObject dataObject, int sampleNum, object classNum)
        {
            throw new Exception("Should not reach this code.");
        }

        public virtual IntArray[] Train(DataObject dataObj, IntArray target)
        {
            throw new Exception("Should not reach this code.");
        }

        [Serializable]
        protected struct FeatureCounts
        {
            private IntArray _featureValueCountGivenClass;
            private IntArray _featureValueCount;

            public IntArray FeatureValueCountGivenClass
            {
                get
                {
                    return this._featureValueCountGivenClass;
                }
                set
                {
                    this._featureValueCountGivenClass = value;
                }
            }
        }

        /// <summary>
        /// A class rather than a struct, so an entry fetched from _priorCounts is a shared
        /// reference; changing its properties updates the stored entry without a write-back.
        /// </summary>
        [Serializable]
        internal class PriorCounts
        {
            private double _classPriorCount;
            private double _prevClassPriorCount;
            private double _classPrior;
            private double _logClassPrior;

            public double ClassPriorCount
            {
                get
                {
                    return this._classPriorCount;
                }
                set
                {
                    this._classPriorCount = value;
                }
            }

            public double PrevClassPriorCount
            {
                get
                {
                    return this._prevClassPriorCount;
                }
                set
                {
                    this._prevClassPriorCount = value;
                }
            }

            public double ClassPrior
            {
                get
                {
                    return this._classPrior;
                }
                set
                {
                    this._classPrior = value;
                }
            }

            public double LogClassPrior
            {
                get
                {
                    return this._logClassPrior;
                }
                set
                {
                    this._logClassPrior = value;
                }
            }
        }

        private class RankingStat
        {
            // fields
            private DoubleArray _ownership;
            private IntArray _ownershipSampleNum;
            private DoubleArray _sortedOwnership;
            private IntArray _sortedOwnershipIndexes;
            private int _numSampInClass;
            private IntArray _anomalyIndexes;
            private int _classDensityIndx;
            private int _curClassAnomalyIndx;

            // properties

            public DoubleArray Ownership
            {
                get
                {
                    return this._ownership;
                }
                set
                {
                    this._ownership = value;
                }
            }

            public IntArray OwnershipSampleNum
            {
                get
                {
                    return this._ownershipSampleNum;
                }
                set
                {
                    this._ownershipSampleNum = value;
                }
            }

            public DoubleArray SortedOwnership
            {
                get
                {
                    return this._sortedOwnership;
                }
                set
                {
                    this._sortedOwnership = value;
                }
            }

            public IntArray SortedOwnershipIndexes
            {
                get
                {
                    return this._sortedOwnershipIndexes;
                }
                set
                {
                    this._sortedOwnershipIndexes = value;
                }
            }

            public int NumSampInClass
            {
                get
                {
                    return this._numSampInClass;
                }
                set
                {
                    this._numSampInClass = value;
                }
            }

            public int ClassDensityIndx
            {
                get
                {
                    return this._classDensityIndx;
                }
                set
                {
                    this._classDensityIndx = value;
                }
            }

            public int CurClassAnomalyIndx
            {
                get
                {
                    return this._curClassAnomalyIndx;
                }
                set
                {
                    this._curClassAnomalyIndx = value;
                }
            }
        }
    }
}
