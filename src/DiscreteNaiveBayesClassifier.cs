/*
 * Trains and evaluates a naive Bayes classifier over discrete features held in dense, sparse
 * discrete or sparse binary sets. Training first runs Initialize, which copies the features and
 * lays out one flat count array per class. Each feature's value indices occupy a contiguous block
 * in that array. Counts are then incremented per sample and class. Probabilities use add-one
 * smoothing over these counts and the class prior counts, and they are summed in log space. From
 * those sums, sample log-likelihoods come from a log-sum-exp over classes, and the EvaluateSample
 * methods pick the highest-scoring class index.
 */
using System;
using System.Collections.Generic;
using ShoNS.Array;
using System.Diagnostics;
namespace Classifier
{
    [Serializable()]
    public class DiscreteNaiveBayesClassifier : NaiveBayesClassifier
    {
        /// <summary>
        /// Maps each class label to a flat count array. The array has one slot per value of every
        /// feature, and the features sit in order back to back.
        /// </summary>
        protected Dictionary<object, FeatureCounts> _counts;
        /// <summary>
        /// Deep copies of the training features. ProbDiscreteFeatureGivenClass reads value counts
        /// from it, so Initialize must have run on a discrete set first.
        /// </summary>
        protected List<DiscreteFeature> _discreteFeatureList;
        protected List<SparseBinaryFeature> _sparseBinaryFeatureList;

        public DiscreteNaiveBayesClassifier()
        {
            _counts = new Dictionary<object, FeatureCounts>();
        }

        /// <summary>
        /// Dispatches on the runtime set type to the typed overload. Any other set type throws
        /// ArgumentException.
        /// </summary>
        public override void Train(DataSet trainingSet)
        {
            if (trainingSet is DenseDiscreteDataSet)
            {
                DenseDiscreteDataSet tSet = trainingSet as DenseDiscreteDataSet;
                this.Train(tSet);
            }
            else if (trainingSet is SparseDiscreteDataSet)
            {
                SparseDiscreteDataSet tSet = trainingSet as SparseDiscreteDataSet;
                this.Train(tSet);
            }
            else if (trainingSet is SparseBinaryDataSet)
            {
                SparseBinaryDataSet tSet = trainingSet as SparseBinaryDataSet;
                this.Train(tSet);
            }
            else
            {
                throw new ArgumentException("DiscreteNaiveBayesClassifier - invalid DataObject");
            }
        }

        public override void Train(DataSet trainingSet, DataSet validationSet)
        {
            throw new ArgumentException("Method void Train(DataSet trainingSet, DataSet validationSet) not implemented by this classifier");
        }

        public override DataSet PreProcess(DataSet rawDataSet)
        {
            throw new ArgumentException("Method DataSet PreProcess(DataSet rawDataSet) not implemented by this classifier");
        }

        /// <summary>
        /// Called at the start of each typed Train. The feature lists are replaced on each call,
        /// but the count arrays are created only for labels not yet seen. Counts for known labels
        /// therefore persist across Train calls.
        /// </summary>
        internal void Initialize(DataSet trainingSet)
        {
            DataObject dObj = trainingSet.DataObject;

            _discreteFeatureList = new List<DiscreteFeature>();
            _sparseBinaryFeatureList = new List<SparseBinaryFeature>();
            // The total number of value slots over all features, which sets the count array
            // length. For example, features with 3 and 2 values give 5 slots.
            int totalNumFeatureVals = 0;
            if (trainingSet is SparseBinaryDataSet)
            {
                for (int f = 0; f < dObj.NumFeatures; f++)
                {
                    SparseBinaryFeature df = (SparseBinaryFeature)dObj.GetFeature(f);
                    SparseBinaryFeature dfCopy = (SparseBinaryFeature)df.CopyDeep();
                    _sparseBinaryFeatureList.Add(dfCopy);
                    totalNumFeatureVals += df.TotalNumIndexes;
                }
            }
            else
            {
                for (int f = 0; f < dObj.NumFeatures; f++)
                {
                    DiscreteFeature df = (DiscreteFeature)dObj.GetFeature(f);
                    DiscreteFeature dfCopy = (DiscreteFeature)df.CopyDeep();
                    _discreteFeatureList.Add(dfCopy);
                    totalNumFeatureVals += df.TotalNumIndexes;
                }
            }
            for (int s = 0; s < trainingSet.NumSamples; s++)
            {
                object target = trainingSet.GetTarget(s);

                // A new label gets a count array sized to this set's features and a fresh prior
                // entry. The assert expects the two dictionaries to gain keys together.
                if (!_counts.ContainsKey(target))
                {
                    FeatureCounts fc = new FeatureCounts();
                    fc.FeatureValueCountGivenClass = new IntArray(totalNumFeatureVals);
                    _counts[target] = fc;
                    Debug.Assert(!_priorCounts.ContainsKey(target));
                    PriorCounts priorCount = new PriorCounts();
                    _priorCounts[target] = priorCount;
                }
            }
            // Counts every label seen so far, not only those in this set.
            _numClasses = _counts.Count;
        }

        public void Train(DenseDiscreteDataSet trainingSet)
        {
            DenseDiscreteDataObject ddobj = trainingSet.DataObject as DenseDiscreteDataObject;
            this.Initialize(trainingSet);
            // Priors are updated before the per-feature counts, and the smoothing denominators
            // later read both.
            this.UpdateClassPrior(trainingSet);

            for (int i = 0; i < trainingSet.NumSamples; i++)
            {
                IntArray dta;
                object dtrg;
                trainingSet.GetDataSampleShallow(i, out dta, out dtrg);
                // Offsets move from one feature's block to the next. With features of 3 and 2
                // values, sample values (2, 1) increment slots 2 and 3+1 = 4.
                int featureOffset = 0;
                for (int f = 0; f < trainingSet.NumFeatures; f++)
                {
                    // Each value must lie below its feature's TotalNumIndexes, or it spills into
                    // the next feature's block.
                    _counts[dtrg].FeatureValueCountGivenClass[featureOffset + dta[f]]++;
                    DiscreteFeature df = (ddobj.GetFeature(f) as DiscreteFeature);
                    featureOffset += df.TotalNumIndexes;
                }
            }

        }

        public void Train(SparseDiscreteDataSet trainingSet)
        {
            SparseDiscreteDataObject sdobj = trainingSet.DataObject as SparseDiscreteDataObject;
            this.Initialize(trainingSet);
            this.UpdateClassPrior(trainingSet);

            for (int i = 0; i < trainingSet.NumSamples; i++)
            {
                int featureOffset = 0;
                object dtrg = trainingSet.GetTarget(i);
                // Reads every feature through GetDataValue, including those with no stored entry,
                // so each one adds one count.
                for (int f = 0; f < sdobj.NumFeatures; f++)
                {
                    _counts[dtrg].FeatureValueCountGivenClass[featureOffset + sdobj.GetDataValue(i, f)]++;
                    featureOffset += sdobj.DiscreteFeatures[f].TotalNumIndexes;
                }
            }

        }

        public void Train(SparseBinaryDataSet trainingSet)
        {
            this.Initialize(trainingSet);
            this.UpdateClassPrior(trainingSet);

            for (int i = 0; i < trainingSet.NumSamples; i++)
            {
                IEnumerable<ArrayEntry<bool>> dta;
                object dtrg;
                trainingSet.GetDataSample(i, out dta, out dtrg);
                // The column is used directly as the slot, one slot per binary feature. Only true
                // entries are counted, and a false or absent entry adds nothing.
                foreach (ArrayEntry<bool> d in dta)
                {
                    if (d.Val == true)
                        _counts[dtrg].FeatureValueCountGivenClass[d.Col]++;
                }
            }

        }

        /// <summary>
        /// Labels come back in the dictionary's enumeration order.
        /// </summary>
        internal override List<object> GetClassLabels()
        {
            List<object> labs = new List<object>();
            foreach (object c in _counts.Keys)
            {
                labs.Add(c);
            }
            return (labs);
        }

        internal double LogLikelihood(DenseDiscreteDataSet dataSet)
        {
            // The total over all samples of each sample's log marginal likelihood. An empty set
            // gives 0.
            double ll = 0;
            for (int samp = 0; samp < dataSet.DataObject.NumSamples; samp++)
            {
                ll += SampleLogLikelihood(dataSet, samp); //log likelihood
            }
            return (ll);
        }

        internal double SampleLogLikelihood(DenseDiscreteDataSet dataSet, int sampleNum)
        {
            // Starting at negative infinity makes the first LogSumExp return the first class term
            // unchanged.
            double ll = double.NegativeInfinity;
            for (int c = 0; c < _numClasses; c++)
            {
                double logProb = LogProbSampleGivenClass(dataSet, sampleNum, c);
                PriorCounts priorCount = _priorCounts[c];
                // ll is the log of the sum over classes of p(xn|Ck) * p(Ck).
                ll = LogSumExp(ll, priorCount.LogClassPrior + logProb);
            }
            return (ll);
        }

        internal double LogLikelihood(SparseDiscreteDataSet dataSet)
        {
            double ll = 0;
            for (int samp = 0; samp < dataSet.DataObject.NumSamples; samp++)
            {
                ll += SampleLogLikelihood(dataSet, samp); //log likelihood
            }
            return (ll);
        }

        /// <summary>
        /// Same log-sum-exp over classes as the dense overload, scored with the sparse discrete
        /// class likelihood.
        /// </summary>
        internal double SampleLogLikelihood(SparseDiscreteDataSet dataSet, int sampleNum)
        {
            double ll = double.NegativeInfinity;
            for (int c = 0; c < _numClasses; c++)
            {
                double logProb = LogProbSampleGivenClass(dataSet, sampleNum, c);
                PriorCounts priorCount = _priorCounts[c];
                ll = LogSumExp(ll, priorCount.LogClassPrior + logProb); // p(xn|Ck) * p(Ck)
            }
            return (ll);
        }

        internal double LogLikelihood(SparseBinaryDataSet dataSet)
        {
            double ll = 0;
            for (int samp = 0; samp < dataSet.DataObject.NumSamples; samp++)
            {
                ll += SampleLogLikelihood(dataSet, samp); //log likelihood
            }
            return (ll);
        }

        /// <summary>
        /// Same log-sum-exp over classes, scored with the sparse binary likelihood, so only true
        /// entries contribute.
        /// </summary>
        internal double SampleLogLikelihood(SparseBinaryDataSet dataSet, int sampleNum)
        {
            double ll = double.NegativeInfinity;
            for (int c = 0; c < _numClasses; c++)
            {
                double logProb = LogProbSampleGivenClass(dataSet, sampleNum, c);
                PriorCounts priorCount = _priorCounts[c];
                ll = LogSumExp(ll, priorCount.LogClassPrior + logProb); // p(xn|Ck) * p(Ck)
            }
            return (ll);
        }

        /// <summary>
        /// log(exp(a) + exp(b)), taken relative to the larger term so that Exp does not underflow.
        /// </summary>
        static double LogSumExp(double a, double b)
        {
            double max = Math.Max(a, b);
            // When both inputs are negative infinity, returning early avoids computing infinity
            // minus infinity.
            if (max == double.NegativeInfinity)
                return max;
            // For example, a = b = -1000 gives -1000 + log 2, although exp(-1000) alone underflows
            // to 0.
            return max + Math.Log(Math.Exp(a - max) + Math.Exp(b - max));
        }

        /// <summary>
        /// Add-one smoothing over a class count plus the feature's number of values. A value seen 3
        /// times in 10 class samples of a feature with 2 values gives (3+1)/(10+2) = 0.333. The
        /// result is never zero, so its log stays finite.
        /// </summary>
        public double ProbDiscreteFeatureGivenClass(object label, int featureValIndx, int featureIndx)
        {
            double num = _counts[label].FeatureValueCountGivenClass[featureValIndx] + 1;
            double denom = _priorCounts[label].ClassPriorCount + _discreteFeatureList[featureIndx].TotalNumIndexes;
            return (num / denom);
        }
        /// <summary>
        /// Add-one smoothing for a two-valued feature. A count of 0 in 8 class samples gives 1/10
        /// rather than 0.
        /// </summary>
        public double ProbSparseBinaryFeatureGivenClass(object classNum, int featureValIndx)
        {
            double num = _counts[classNum].FeatureValueCountGivenClass[featureValIndx] + 1;
            double denom = _priorCounts[classNum].ClassPriorCount + 2;
            return (num / denom);
        }
        public double LogProbSampleGivenClass(DenseDiscreteDataSet dataSet, int sampleNum, object classNum)
        {
            DenseDiscreteDataObject ddo = dataSet.DataObject as DenseDiscreteDataObject;
            return (LogProbSampleGivenClass(ddo, sampleNum, classNum));
        }
        public double LogProbSampleGivenClass(DenseDiscreteDataObject dataObject, int sampleNum, object classNum)
        {
            // Sums one smoothed log probability per feature, using the same block offsets as dense
            // training.
            double ll = 0;
            int featureOffset = 0;
            IntArray vals = dataObject.GetDataSampleShallow(sampleNum);
            for (int f = 0; f < dataObject.NumFeatures; f++)
            {
                int fv = vals[f];
                ll += Math.Log(ProbDiscreteFeatureGivenClass(classNum, featureOffset + fv, f));
                DiscreteFeature df = (dataObject.GetFeature(f) as DiscreteFeature);
                featureOffset += df.TotalNumIndexes;
            }
            return (ll);
        }
        public double LogProbSampleGivenClass(SparseDiscreteDataSet dataSet, int sampleNum, object classNum)
        {
            SparseDiscreteDataObject sdo = dataSet.DataObject as SparseDiscreteDataObject;
            return (LogProbSampleGivenClass(sdo, sampleNum, classNum));
        }
        /// <summary>
        /// Columns with no stored entry are scored as value 0, at the start of their block. Stored
        /// entries at columns 0 and 3 mean columns 1 and 2, and the columns after 3, are scored at
        /// value 0. Entries must come in ascending, distinct column order for the offsets to stay
        /// aligned.
        /// </summary>
        public double LogProbSampleGivenClass(SparseDiscreteDataObject dataObject, int sampleNum, object classNum)
        {
            double ll = 0;
            int offsetIndx = 0;
            int featureOffset = 0;
            IEnumerable<ArrayEntry<int>> vals = dataObject.GetDataSampleShallow(sampleNum);
            foreach (ArrayEntry<int> d in vals)
            {
                // Scores each skipped column at value 0 until this entry's column is reached.
                while (d.Col > offsetIndx)
                {
                    ll += Math.Log(ProbDiscreteFeatureGivenClass(classNum, featureOffset, offsetIndx));
                    featureOffset += dataObject.DiscreteFeatures[offsetIndx].TotalNumIndexes;
                    offsetIndx++;
                }
                // At this point d.Col equals offsetIndx, so the stored value is added to the start
                // of its own block.
                ll += Math.Log(ProbDiscreteFeatureGivenClass(classNum, featureOffset + d.Val, d.Col));
                featureOffset += dataObject.DiscreteFeatures[offsetIndx].TotalNumIndexes;
                offsetIndx++;
            }
            // Scores the columns after the last stored entry, each at value 0.
            for (; offsetIndx < dataObject.NumFeatures; offsetIndx++)
            {
                ll += Math.Log(ProbDiscreteFeatureGivenClass(classNum, featureOffset, offsetIndx));
                featureOffset += dataObject.DiscreteFeatures[offsetIndx].TotalNumIndexes;
            }
            return (ll);
        }
        public double LogProbSampleGivenClass(SparseBinaryDataSet dataSet, int sampleNum, object classNum)
        {
            SparseBinaryDataObject sdo = dataSet.DataObject as SparseBinaryDataObject;
            return (LogProbSampleGivenClass(sdo, sampleNum, classNum));
        }
        public double LogProbSampleGivenClass(SparseBinaryDataObject dataObject, int sampleNum, object classNum)
        {
            double ll = 0;
            IEnumerable<ArrayEntry<bool>> vals = dataObject.GetDataSampleShallow(sampleNum);
            // An absent or false column adds log 1 = 0, so its probability of being false is not
            // counted.
            foreach (ArrayEntry<bool> d in vals)
            {
                if (d.Val == true)
                    ll += Math.Log(ProbSparseBinaryFeatureGivenClass(classNum, d.Col));
            }
            return (ll);
        }
        /// <summary>
        /// Dispatches on the runtime data object type. Any other type throws.
        /// </summary>
        public override double LogProbSampleGivenClass(DataObject dataObject, int sampleNum, object classNum)
        {
            double ll = 0;
            if (dataObject is DenseDiscreteDataObject)
            {
                ll = this.LogProbSampleGivenClass(dataObject as DenseDiscreteDataObject, sampleNum, classNum);
            }
            else if (dataObject is SparseDiscreteDataObject)
            {
                ll = this.LogProbSampleGivenClass(dataObject as SparseDiscreteDataObject, sampleNum, classNum);
            }
            else if (dataObject is SparseBinaryDataObject)
            {
                ll = this.LogProbSampleGivenClass(dataObject as SparseBinaryDataObject, sampleNum, classNum);
            }
            else
            {
                throw (new Exception("The method or operation is not implemented."));
            }
            return (ll);
        }

        public int EvaluateSample(DenseDiscreteDataSet dataSet, int sampleNum)
        {
            double probXnGivenk;
            // Starts at double.MinValue, so the first class always replaces it. A later class must
            // score strictly higher to win, so ties keep the lower index.
            double maxValue = double.MinValue;
            int maxIndx = 0;
            for (int k = 0; k < _numClasses; k++)
            {
                probXnGivenk = LogProbSampleGivenClass(dataSet, sampleNum, k);
                PriorCounts pc = _priorCounts[k];
                double prob = pc.LogClassPrior + probXnGivenk;
                if (prob > maxValue)
                {
                    maxIndx = k;
                    maxValue = prob;
                }
            }
            // Returns the class loop index, not the label object.
            return (maxIndx);
        }
        public int EvaluateSample(SparseDiscreteDataSet dataSet, int sampleNum)
        {
            double probXnGivenk = 0;
            double maxValue = double.MinValue;
            int maxIndx = 0;
            for (int k = 0; k < _numClasses; k++)
            {
                probXnGivenk = LogProbSampleGivenClass(dataSet, sampleNum, k);
                PriorCounts pc = _priorCounts[k];
                double prob = pc.LogClassPrior + probXnGivenk;
                if (prob > maxValue)
                {
                    maxIndx = k;
                    maxValue = prob;
                }
            }
            return (maxIndx);
        }
        public int EvaluateSample(SparseBinaryDataSet dataSet, int sampleNum)
        {
            double probXnGivenk = 0;
            double maxValue = double.MinValue;
            int maxIndx = 0;
            for (int k = 0; k < _numClasses; k++)
            {
                probXnGivenk = LogProbSampleGivenClass(dataSet, sampleNum, k);
                PriorCounts pc = _priorCounts[k];
                double prob = pc.LogClassPrior + probXnGivenk;
                if (prob > maxValue)
                {
                    maxIndx = k;
                    maxValue = prob;
                }
            }
            return (maxIndx);
        }

        /// <summary>
        /// Zeros the priors and count arrays but keeps every label key. A later Initialize
        /// therefore reuses these entries instead of recreating them.
        /// </summary>
        public void Reset()
        {
            _numClasses = 0;
            numPrevTrainingSamples = 0;
            foreach (object c in this._priorCounts.Keys)
            {
                PriorCounts pc = this._priorCounts[c];
                pc.ClassPrior = 0;
                pc.LogClassPrior = 0;
                pc.PrevClassPriorCount = 0;
            }
            foreach (object c in this._counts.Keys)
            {
                // Count arrays keep their lengths, so the feature layout must match on the next
                // training set.
                this._counts[c].FeatureValueCountGivenClass.FillVal(0);
            }
        }

    }
}
