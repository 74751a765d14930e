/*
 * Classifies continuous samples by keeping one Gmm per class label in _Gmm, next to a prior entry
 * per label in the inherited _priorCounts. Training runs Initialize, which creates a Gmm of the
 * chosen covariance type and a prior entry for each label not seen before and then resets
 * _numClasses. Class priors are updated next, and then each Gmm is trained on the samples of its
 * own label. Scoring adds a class's log prior to its Gmm log-likelihood. EvalSample keeps the
 * class with the largest sum, and Eval writes the exponent of each sum.
 */
using System;
using System.Collections.Generic;
using ShoNS.Array;
using System.Diagnostics;

namespace Classifier {
  [Serializable]
  public class ContinuousNaiveBayesClassifier : NaiveBayesClassifier {
    protected DoubleArray probClassGivenSample;
    protected DoubleArray sampleLogLikelihood;
    protected DoubleArray probFeatureGivenClass;


    /// <summary>
    /// Keyed by target label; the keys are the class labels.
    /// </summary>
    protected Dictionary<object,Gmm> _Gmm;
    /// <summary>
    /// Passed to each Gmm when Initialize creates it, so a change affects only labels first seen
    /// after it.
    /// </summary>
    int _numMixtures = 1;
    /// <summary>
    /// Zero means Initialize takes the dimension from the training data's DataObject.
    /// </summary>
    internal int numDimension = 0;
    /// <summary>
    /// Chooses which Gmm subclass Initialize builds for a new label.
    /// </summary>
    internal GaussianType type = GaussianType.DiagonalCovariance;


    public ContinuousNaiveBayesClassifier() {
      _Gmm = new Dictionary<object, Gmm>();
    }

    /// <summary>
    /// Initialize comes first so that every label in this set has a Gmm before the loop; labels
    /// kept from earlier calls are trained again on this set.
    /// </summary>
    public override void Train(DataSet trainingSet) {
      Initialize(trainingSet);
      UpdateClassPrior(trainingSet);
      foreach (object name in _Gmm.Keys) {
        _Gmm[name].Train(trainingSet, name);
      }
    }

    public override void Train(DataSet trainingSet, DataSet validationSet)
    {
    }


    public override DataSet PreProcess(DataSet rawDataSet) {

      return null;
    }

    /// <summary>
    /// Labels already in _Gmm are skipped, so repeated calls only add new labels; the assert relies
    /// on _Gmm and _priorCounts gaining their keys together.
    /// </summary>
    private void Initialize(DataSet trainingSet) {
      if (numDimension == 0) {
        numDimension = trainingSet.DataObject.NumDim;
      }

      for (int i = 0; i < trainingSet.NumSamples; i++) {
        object label = trainingSet.GetTarget(i);
        if (! _Gmm.ContainsKey(label)) {
          switch (type) {
            case GaussianType.SphericalCovariance:
              _Gmm[label] = new SphericalCovarianceGmm(_numMixtures, numDimension);
              break;
            case GaussianType.DiagonalCovariance:
              _Gmm[label] = new DiagonalCovarianceGmm(_numMixtures, numDimension);
              break;
            case GaussianType.FullCovariance:
              _Gmm[label] = new FullCovarianceGmm(_numMixtures, numDimension);
              break;
          }
          Debug.Assert(! _priorCounts.ContainsKey(label));
          PriorCounts pc = new PriorCounts();
          _priorCounts[label] = pc;
        }
      }
      // Counts distinct labels over all calls, e.g. sets with labels {a,b} then {b,c} give 3.
      _numClasses = _Gmm.Count;
    }


    internal override List<object> GetClassLabels() {
      List<object> labelList = new List<object>();
      // The list follows the dictionary's enumeration order, not a sorted order.
      foreach (KeyValuePair<object, Gmm> kvp in _Gmm) {
        labelList.Add(kvp.Key);
      }
      return labelList;
    }


    internal double LogLikelihood(DataSet data, DoubleArray x, bool fIncludePi) {
      double logp = 0;
      return logp;
    }

    internal double LogLikelihood(DataSet data) {
      throw new System.Exception("The method or operation is not implemented.");
    }

    internal double EStep(DataSet data) {
      double result = LogLikelihood(data);
      return result;
    }

    internal void MStep(DataSet data) {
    }


    public int NumMixtures {
      get { return _numMixtures; }
      set { _numMixtures = value; }
    }

    public int NumDimension {
      get { return numDimension; }
      set { numDimension = value; }
    }

    public GaussianType GmmGaussianType {
      get { return type; }
      set { type = value; }
    }

    internal double LogLikelihood(DoubleArray x, bool includePiFlag) {
      double logLik = 0;  // initialize log_likelihood

      return logLik;
    }


    public double LogProbSampleGivenClass(DenseContinuousDataSet dataSet, int sampleNum, object classNum) {
      DoubleArray xVal = null;
      object target;
      
      dataSet.GetDataSampleShallow(sampleNum, out xVal, out target);
      // Passes true as the flag, the same as the DataObject overload does.
      double result = _Gmm[classNum].LogLikelihood(xVal, true);
      return result;
    }

    public override double LogProbSampleGivenClass(DataObject dataObject, int sampleNum, object classNum) {
      double result = 0;
      // A data object that is neither dense nor sparse continuous gets a log probability of 0
      // without consulting a Gmm.
      if (dataObject is DenseContinuousDataObject) {
        DenseContinuousDataObject denseContinuousDataObject = dataObject as DenseContinuousDataObject;
        DoubleArray xVal;
        xVal = denseContinuousDataObject.GetDataSampleShallow(sampleNum);
        result = _Gmm[classNum].LogLikelihood(xVal, true);
      } else if (dataObject is SparseContinuousDataObject) {
        result = _Gmm[classNum].LogLikelihood((dataObject as SparseContinuousDataObject).GetDataSampleDeep(sampleNum), true);
      }
      return result;
    }

    /// <summary>
    /// The loop passes int class indexes as keys, so _Gmm finds entries only when the labels are
    /// boxed ints from 0 to _numClasses-1. Starting at double.MinValue lets any finite sum win, and
    /// ties keep the lower index. Example: with log priors -0.7 and -0.7 and log-likelihoods -5 and
    /// -3, the sums are -5.7 and -3.7, so it returns 1.
    /// </summary>
    public int EvalSample(DenseContinuousDataSet dataSet, int sampleNum) {
      double logProbSampleGivenClass = 0;
      double temp;
      double maxProbVal = double.MinValue;
      int maxProbClass = 0;
      for (int classNum = 0; classNum < _numClasses; classNum++) {
        logProbSampleGivenClass = LogProbSampleGivenClass(dataSet, sampleNum, classNum);
        PriorCounts pc = _priorCounts[classNum];
        temp = pc.LogClassPrior + logProbSampleGivenClass;
        if (temp > maxProbVal) {
          maxProbClass = classNum;
          maxProbVal = temp;
        }
      }
      return maxProbClass;
    }

    /// <summary>
    /// An array is allocated only when outputProb is null, so a caller's array must already be at
    /// least _numClasses by NumSamples. Each entry is exp(log prior + log-likelihood) with no
    /// normalisation, so a column need not sum to 1, and a sum near -800 underflows to 0.
    /// </summary>
    public void Eval(DenseContinuousDataSet dataSet, ref DoubleArray outputProb) {
      if (outputProb == null) {
        outputProb = new DoubleArray(_numClasses, dataSet.NumSamples);
      }

      // For each sample in the dataset
      for (int sampNum = 0; sampNum < dataSet.NumSamples; sampNum++) {
        for (int classNum = 0; classNum < _numClasses; classNum++) {
          double logProbSampleGivenClass = LogProbSampleGivenClass(dataSet, sampNum, classNum);
          PriorCounts pc = _priorCounts[classNum];
          double logProbClassGivenSample = pc.LogClassPrior + logProbSampleGivenClass;
          outputProb[classNum, sampNum] = Math.Exp(logProbClassGivenSample);
        }
      }
    }

    public void Reset() {
      // Zeroing numDimension makes the next training take the dimension from the data again. The
      // Gmms and the prior entries go together, so the next Train creates both afresh.
      _numClasses = 0;
      numDimension = 0;
      // _numMixtures is kept, and the covariance type returns to diagonal.
      type = GaussianType.DiagonalCovariance;

      _priorCounts.Clear();
      numPrevTrainingSamples = 0;

      probClassGivenSample?.FillVal(0);
      sampleLogLikelihood?.FillVal(0);
      probFeatureGivenClass?.FillVal(0);

      _Gmm.Clear();
    }
  }

}
