/*
 * Combines several naive Bayes classifiers, one per component of a composite data object, into one
 * model whose class log-likelihood is the sum of the components' log-likelihoods. The first Train
 * call goes through Initialize, which builds a discrete or continuous sub-classifier matching each
 * component's data type, trains it, and takes the class priors and class count from the first one.
 * Later Train calls retrain the existing sub-classifiers in the same positional order, so
 * component i of the data must keep the same kind between calls. Eval and both
 * LogProbSampleGivenClass overloads walk the components in that same order and rely on this
 * alignment.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;

using ShoNS.Array;

namespace Classifier
{
    [Serializable]
    public class GeneralNaiveBayesClassifier : NaiveBayesClassifier
    {
        protected int _numFeatures = 0;
        /// <summary>
        /// Sub-classifiers indexed by component position in GeneralDataObject.DataObjectList, so
        /// entry i scores component i; empty until the first Train call.
        /// </summary>
        internal List<NaiveBayesClassifier> _nbClassList
            = new List<NaiveBayesClassifier>();
        /// <summary>
        /// This and the two settings below are copied into each continuous sub-classifier only when
        /// Initialize creates it, so changing them afterwards does not reach sub-classifiers that
        /// already exist.
        /// </summary>
        private int _numMixtures = 1;

        internal int numDimension = 0;
        internal GaussianType type = GaussianType.DiagonalCovariance;

        public GeneralNaiveBayesClassifier()
        {
        }

        public override void Train(DataSet trainingSet)
        {
            int count = 0;
            // A set that is not a GeneralDataSet, or whose DataObject is not a GeneralDataObject,
            // leaves a null here and the next dereference throws NullReferenceException.
            GeneralDataSet genDataSet = trainingSet as GeneralDataSet;
            GeneralDataObject genDataObj = genDataSet.DataObject as GeneralDataObject;

            // Initialize trains each sub-classifier on this data set, so the first call ends there.
            if (_nbClassList.Count == 0)
            {
                Initialize(genDataSet);
                return;
            }
            // On retraining, the component count must equal the number of sub-classifiers built by
            // the first call.
            if (genDataObj.DataObjectList.Count != _nbClassList.Count)
                throw new ArgumentException("genDataObj.DataObjectList.Count != _nbClassList.Count");

            foreach (DataObject dataObject in genDataObj.DataObjectList)
            {
                // Each sub-classifier is retrained with the component data set at its own
                // position, and its kind (continuous or discrete) must match the component's data
                // kind or ArgumentException is thrown. Components handled before such a throw stay
                // retrained.
                if (_nbClassList[count] is ContinuousNaiveBayesClassifier)
                {
                    ContinuousNaiveBayesClassifier nbc =
                        _nbClassList[count] as ContinuousNaiveBayesClassifier;
                    if (dataObject is DenseContinuousDataObject)
                    {
                        nbc.Train(
                            genDataSet.GetIndividualDataSet(count) 
                                as DenseContinuousDataSet);
                    }
                    else if (dataObject is SparseContinuousDataObject)
                    {
                        nbc.Train(
                            genDataSet.GetIndividualDataSet(count) 
                                as SparseContinuousDataSet);
                    }
                    else
                        throw new ArgumentException(
                            "NbClass: Invalid DataObject type");
                }
                else if (_nbClassList[count] is DiscreteNaiveBayesClassifier)
                {
                    DiscreteNaiveBayesClassifier nbc =
                        _nbClassList[count] as DiscreteNaiveBayesClassifier;
                    if (dataObject is DenseDiscreteDataObject)
                    {
                        nbc.Train(
                            genDataSet.GetIndividualDataSet(count)
                                as DenseDiscreteDataSet);
                    }
                    else if (dataObject is SparseBinaryDataObject)
                    {
                        nbc.Train(
                            genDataSet.GetIndividualDataSet(count)
                                as SparseBinaryDataSet);
                    }
                    else if (dataObject is SparseDiscreteDataObject)
                    {
                        nbc.Train(
                            genDataSet.GetIndividualDataSet(count)
                                as SparseDiscreteDataSet);
                    }
                    else
                        throw new ArgumentException(
                            "NbClass: Invalid DataObject type");
                }
                else
                    throw new ArgumentException(
                            "GenNbClass - Invalid NbClass type");
                count++;
            }
            // Only the class count is refreshed here; _priorCounts keeps the object Initialize
            // took from the first sub-classifier.
            _numClasses = _nbClassList[0].NumClasses;
        }

        public override void Train(DataSet trainingSet, DataSet validationSet)
        {
            throw new ArgumentException("Method void Train(DataSet trainingSet) not implemented by this classifier");
        }

        public override DataSet PreProcess(DataSet rawDataSet)
        {
            throw new ArgumentException("Method void Train(DataSet trainingSet) not implemented by this classifier");
        }

        /// <summary>
        /// Appends one trained sub-classifier per component, so it is meant to run only while the
        /// list is empty.
        /// </summary>
        internal void Initialize(GeneralDataSet trainingSet)
        {
            GeneralDataObject dataObject = trainingSet.DataObject as GeneralDataObject;
            int count = 0;
            foreach (DataObject individualDataObject in dataObject.DataObjectList)
            { 
                if (individualDataObject is DenseDiscreteDataObject)
                {
                    DenseDiscreteDataSet denseDataSet = trainingSet.GetIndividualDataSet(count)
                        as DenseDiscreteDataSet;
                    DiscreteNaiveBayesClassifier nbClass = new DiscreteNaiveBayesClassifier();
                    nbClass.Train(denseDataSet);
                    _nbClassList.Add(nbClass);
                } 
                else if (individualDataObject is SparseDiscreteDataObject)
                {
                    SparseDiscreteDataSet sparseDataSet = trainingSet.GetIndividualDataSet(count)
                        as SparseDiscreteDataSet;
                    DiscreteNaiveBayesClassifier nbClass = new DiscreteNaiveBayesClassifier();
                    nbClass.Train(sparseDataSet);
                    _nbClassList.Add(nbClass);
                }
                else if (individualDataObject is SparseBinaryDataObject)
                {
                    SparseBinaryDataSet sparseDataSet = trainingSet.GetIndividualDataSet(count)
                        as SparseBinaryDataSet;
                    DiscreteNaiveBayesClassifier nbClass = new DiscreteNaiveBayesClassifier();
                    nbClass.Train(sparseDataSet);
                    _nbClassList.Add(nbClass);
                }
                else if (individualDataObject is DenseContinuousDataObject)
                {
                    DenseContinuousDataSet denseDataSet = trainingSet.GetIndividualDataSet(count)
                        as DenseContinuousDataSet;
                    ContinuousNaiveBayesClassifier nbClass = new ContinuousNaiveBayesClassifier();
                    // The mixture settings are applied before Train so that training uses them.
                    nbClass.GmmGaussianType = type;
                    nbClass.NumMixtures = _numMixtures;
                    nbClass.NumDimension = numDimension;
                    nbClass.Train(denseDataSet);
                    _nbClassList.Add(nbClass);
                } 
                else if (individualDataObject is SparseContinuousDataObject)
                {
                    SparseContinuousDataSet sparseDataSet = trainingSet.GetIndividualDataSet(count)
                        as SparseContinuousDataSet;
                    ContinuousNaiveBayesClassifier nbClass = new ContinuousNaiveBayesClassifier();
                    nbClass.GmmGaussianType = type;
                    nbClass.NumMixtures = _numMixtures;
                    nbClass.NumDimension = numDimension;
                    nbClass.Train(sparseDataSet);
                    _nbClassList.Add(nbClass);
                }
                else
                {
                    throw new ArgumentException("Invalid DataObject");
                }
                count++;
            }
            // This assigns a reference, not a copy: _priorCounts is the first sub-classifier's
            // dictionary, so priors come from component 0 alone.
            _priorCounts = _nbClassList[0]._priorCounts;
            _numClasses = _nbClassList[0].NumClasses;
        }

        internal override List<object> GetClassLabels()
        {
            // Labels come from the first sub-classifier, so calling this before any Train throws
            // ArgumentOutOfRangeException on the empty list.
            return _nbClassList[0].GetClassLabels();
        }

        /// <summary>
        /// Returns the live list, not a copy; callers that change it change how samples are scored.
        /// </summary>
        public List<NaiveBayesClassifier> ClassList
        {
            get
            {
                return this._nbClassList;
            }
        }

        public int NumMixtures
        {
            get 
            { 
                return _numMixtures; 
            }
            set 
            { 
                _numMixtures = value;
            }
        }

        public int NumDimension
        {
            get 
            { 
                return numDimension; 
            }
            set 
            { 
                numDimension = value;
            }
        }

        public GaussianType GmmGaussianType
        {
            get 
            { 
                return type; 
            }
            set 
            { 
                type = value;
            }
        }

        internal double EStep(GeneralDataSet data)
        {
            double loglikelihood = 0;
            
            return loglikelihood;
        }

        internal void MStep(GeneralDataSet data)
        {
        }

        /// <summary>
        /// Summing logs multiplies the component likelihoods, the naive independence step; for
        /// example, components scoring -2.0 and -3.5 give -5.5. Component i goes to sub-classifier
        /// i, so a data object with more components than sub-classifiers throws
        /// ArgumentOutOfRangeException.
        /// </summary>
        public override double LogProbSampleGivenClass(DataObject dataObject, int sampleNum, object classNum)
        {
            double logProb = 0.0;
            int count = 0;
            GeneralDataObject genDataObj = dataObject as GeneralDataObject;
            foreach (DataObject data in genDataObj.DataObjectList)
            {
                logProb += _nbClassList[count].LogProbSampleGivenClass(data, sampleNum, classNum);
                count++;
            }
            return logProb;
        }

        /// <summary>
        /// Same sum as the overload above, but the components are read from the data set's
        /// DataObject; Eval uses this one.
        /// </summary>
        public double LogProbSampleGivenClass(GeneralDataSet dataSet, int sampleNum, object classNum)
        {
            double logProb = 0.0;
            int count = 0;
            GeneralDataObject genDataObj = dataSet.DataObject as GeneralDataObject;
            foreach (DataObject data in genDataObj.DataObjectList)
            {
                logProb += _nbClassList[count].LogProbSampleGivenClass(data, sampleNum, classNum);
                count++;
            }
            return logProb;
        }

        /// <summary>
        /// Returns the class with the highest log prior plus log-likelihood; classes are the labels
        /// 0 to NumClasses - 1.
        /// </summary>
        public int Eval(GeneralDataSet dataSet, int sampleNum)
        {
            int maxClassNum = 0;
            double logProbSampleGivenClass = 0.0;
            double maxVal = double.MinValue;
            for (int classNum = 0; classNum < _numClasses; classNum++)
            {
                logProbSampleGivenClass =
                    LogProbSampleGivenClass(dataSet, sampleNum, classNum);
                // The loop counter is boxed as an int key, so priors stored under labels of
                // another type throw KeyNotFoundException.
                NaiveBayesClassifier.PriorCounts priorCounts = _priorCounts[classNum];
                double metric = priorCounts.LogClassPrior + logProbSampleGivenClass;
                // The comparison is strict, so ties keep the lower class number. Because maxVal
                // starts at double.MinValue, a metric of -Infinity or NaN never wins, and class 0
                // is returned when every metric is one of these.
                if (metric > maxVal)
                {
                    maxClassNum = classNum;
                    maxVal = metric;
                }
            }
            return maxClassNum;
        }

        internal double LogLikelihood(GeneralDataSet data)
        {
            double loglikelihood = 0;
            
            return loglikelihood;
        }

    }
}
