/*
 * Implements logistic-regression classification with one model per label, held in a dictionary
 * keyed by label. The two back-end model classes supply the dot product and the gradient-step
 * weight update for a data object: one for a list of mixed sub-objects laid out in a single weight
 * vector, and one for a plain dense continuous array. The classifier dispatches Train and Evaluate
 * on the optimization method. Stochastic gradient descent first calls Initialize, which a subclass
 * must supply, to build the per-label models and then trains them. L-BFGS hands the data to a
 * separate L1LRClassifier. The sparse-binary subclass supplies Initialize and records copies of
 * the training features, which Evaluate later compares against incoming data.
 */
using System;
using System.IO;
using System.Collections.Generic;
using System.Linq;
using ShoNS.Array;

using L1LR;

namespace Classifier {
    /// <summary>
    /// The back-end function call for a general data object combining several feature types
    /// </summary>
    [Serializable]
    class GeneralLogisticRegression : LogisticRegression {
        /// <summary>
        /// Start index in the flat weight vector for each sub-object, in the same order as
        /// DataObjectList. It is skipped by default serialization and written by hand as a byte
        /// buffer instead.
        /// </summary>
        [NonSerialized] IntArray _weightOffset;

        internal GeneralLogisticRegression(object label, IntArray weightOffset, int numDim)
            : base(label) {
            // A zero-length weight vector is rejected up front.
            if(numDim == 0)
                throw new System.Exception("GeneralLogisticRegression Constructor: Number of Dimensions = 0.");

            _weights = new DoubleArray(numDim);
            _minWeights = new DoubleArray(numDim);

            // A deep copy keeps later changes to the caller's array from shifting the weight
            // layout.
            _weightOffset = weightOffset.CopyDeep();
        }

        #region serialization
        protected GeneralLogisticRegression(
                System.Runtime.Serialization.SerializationInfo info,
                System.Runtime.Serialization.StreamingContext context)
            : base(info, context) {

            // Rebuilds the offsets from the bytes that GetObjectData stored under the same key.
            byte[] weightOffsetBuffer = info.GetValue("weightOffset", typeof(byte[])) as byte[];
            MemoryStream weightOffsetStream = new MemoryStream(weightOffsetBuffer);
            _weightOffset = new IntArray(weightOffsetStream);
        }

        [System.Security.Permissions.SecurityPermission(
        System.Security.Permissions.SecurityAction.Demand, SerializationFormatter = true)]
        public override void GetObjectData(
                System.Runtime.Serialization.SerializationInfo info,
                System.Runtime.Serialization.StreamingContext context) {

            base.GetObjectData(info, context);
            MemoryStream weightOffsetStream = new MemoryStream();
            _weightOffset.SaveToStream(weightOffsetStream);
            // The stream's bytes are stored under "weightOffset" for the serialization constructor
            // to read back.
            byte[] weightOffsetBuffer = weightOffsetStream.GetBuffer();
            info.AddValue("weightOffset", weightOffsetBuffer);
        }
        #endregion

        /// <summary>
        /// Adds up each sub-object's contribution using its own block of weights. Dense types use
        /// consecutive weights starting at the offset, and sparse types use offset + column.
        /// Example: offsets [0, 3], a dense first part [1, 2, 4], and a sparse entry at column 2
        /// with value 5 give w0 + 2*w1 + 4*w2 + 5*w5. Binary entries add only the weight for each
        /// true entry, and any other sub-object type throws.
        /// </summary>
        protected override double DotProduct(DataObject dataObj, int samp, DoubleArray weights) {
            int weightOffsetIndex = 0;
            int offset = 0;

            GeneralDataObject gnDataObj = dataObj as GeneralDataObject;
            double dotSum = 0.0;
            int index = 0; // feature number

            foreach(DataObject obj in gnDataObj.DataObjectList) {
                // The offset array must have an entry for every sub-object; index advances once
                // per sub-object at the end of the loop body.
                weightOffsetIndex = _weightOffset[index];

                if(obj is DenseContinuousDataObject) {
                    DenseContinuousDataObject dnObj = obj as DenseContinuousDataObject;
                    DoubleArray dblArray = dnObj.GetDataSampleShallow(samp);

                    for(int i = 0; i < dblArray.size1; ++i)
                        dotSum += weights[weightOffsetIndex++] * dblArray[i];
                } else if(obj is SparseContinuousDataObject) {
                    SparseContinuousDataObject spObj = obj as SparseContinuousDataObject;
                    var dblArrayEntry = spObj.GetDataSampleShallow(samp);

                    foreach(ArrayEntry<double> entry in dblArrayEntry)
                        dotSum += weights[weightOffsetIndex + entry.Col] * entry.Val;
                } else if(obj is DenseDiscreteDataObject) {
                    DenseDiscreteDataObject dnObj = obj as DenseDiscreteDataObject;
                    IntArray intArray = dnObj.GetDataSampleShallow(samp);

                    for(int i = 0; i < intArray.size1; ++i)
                        dotSum += weights[weightOffsetIndex++] * intArray[i];
                } else if(obj is SparseDiscreteDataObject) {
                    SparseDiscreteDataObject spObj = obj as SparseDiscreteDataObject;
                    var intArrayEntry = spObj.GetDataSampleShallow(samp);

                    foreach(ArrayEntry<int> entry in intArrayEntry)
                        dotSum += weights[weightOffsetIndex + entry.Col] * entry.Val;
                } else if(obj is SparseBinaryDataObject) {
                    SparseBinaryDataObject spBinDataObj = obj as SparseBinaryDataObject;

                    if(spBinDataObj == null)
                        throw new Exception("spBinDataObj is null");

                    var boolArrayEntry = spBinDataObj.GetDataSampleShallow(samp);

                    foreach(ArrayEntry<bool> entry in boolArrayEntry) {
                        if(entry.Val) {
                            offset = weightOffsetIndex + entry.Col;

                            // Only the binary branch checks that the computed index falls inside
                            // the weight vector.
                            if(offset >= weights.Length)
                                throw new ArgumentException("DotProduct: Trying to access a feature which is greater than the number of GenLogReg weights.");

                            dotSum += weights[offset];
                        }
                    }
                } else {
                    throw new ArgumentException("Invalid DataObject Type");
                }
                ++index;
            }

            return dotSum;
        }

        /// <summary>
        /// Applies one sample's update: every weight first decays by the factor (1 - L2 constant),
        /// and then each feature value times `value` is added to its weight. It uses the same
        /// layout rules as DotProduct. Example: a constant of 0.01 shrinks all weights by 1% before
        /// the step. Because the decay comes first, the new sample's own contribution is not
        /// decayed in this call.
        /// </summary>
        protected override void UpdateWeights(DataSet dataSet, int samp, double value) {
            GeneralDataSet gdataSet = dataSet as GeneralDataSet;
            GeneralDataObject dataObject = gdataSet.DataObject as GeneralDataObject;
            int index = 0;
            int weightOffsetIndex;

            // Compute regularization term
            if(_l2RegularizationConstant != 0) {
                double regTerm = 1.0 - _l2RegularizationConstant;
                for(int i = 0; i < _weights.Length; ++i)
                    _weights[i] = _weights[i] * regTerm;
            }

            // The sub-objects are walked in order so that index stays aligned with _weightOffset.
            foreach(DataObject obj in dataObject.DataObjectList) {
                weightOffsetIndex = _weightOffset[index];

                if(obj is DenseContinuousDataObject) {
                    DenseContinuousDataObject dnObj = obj as DenseContinuousDataObject;

                    DoubleArray dblArray = dnObj.GetDataSampleShallow(samp);

                    for(int i = 0; i < dblArray.size1; ++i) {
                        _weights[weightOffsetIndex++] += value * dblArray[i];
                    }
                } else if(obj is SparseContinuousDataObject) {
                    SparseContinuousDataObject spObj = obj as SparseContinuousDataObject;

                    var spObjArrayEntry = spObj.GetDataSampleShallow(samp);

                    foreach(var entry in spObjArrayEntry) {
                        _weights[weightOffsetIndex + entry.Col] += value * entry.Val;
                    }
                } else if(obj is DenseDiscreteDataObject) {
                    DenseDiscreteDataObject dnObj = obj as DenseDiscreteDataObject;
                    IntArray intArray = dnObj.GetDataSampleShallow(samp);

                    for(int i = 0; i < intArray.size1; ++i) {
                        _weights[weightOffsetIndex++] += value * intArray[i];
                    }
                } else if(obj is SparseDiscreteDataObject) {
                    SparseDiscreteDataObject spObj = obj as SparseDiscreteDataObject;
                    var spObjArrayEntry = spObj.GetDataSampleShallow(samp);

                    foreach(var entry in spObjArrayEntry) {
                        _weights[weightOffsetIndex + entry.Col] += value * entry.Val;
                    }
                } else if(obj is SparseBinaryDataObject) {
                    SparseBinaryDataObject spBinObj = obj as SparseBinaryDataObject;
                    var spObjBoolArrayEntry = spBinObj.GetDataSampleShallow(samp);

                    foreach(var entry in spObjBoolArrayEntry) {
                        if(entry.Val) {
                            // A true binary entry counts as a feature value of 1, so it adds
                            // `value` itself.
                            _weights[weightOffsetIndex + entry.Col] += value;
                        }
                    }
                } else {
                    throw new ArgumentException("Invalid DataObject Type");
                }
                ++index;
            }
        }
    }

    /// <summary>
    /// The back-end function call for a dense continuous data object.  Consumes a Sho
    /// array
    /// </summary>
    [Serializable]
    class DenseContinuousLogisticRegression : LogisticRegression {
        /// <summary>
        /// The weight and minimum-weight vectors are both sized to the feature dimension.
        /// </summary>
        internal DenseContinuousLogisticRegression(object label, int numDim)
            : base(label) {
            _weights = new DoubleArray(numDim);
            _minWeights = new DoubleArray(numDim);
        }

        #region serialization
        protected DenseContinuousLogisticRegression(
                System.Runtime.Serialization.SerializationInfo info,
                System.Runtime.Serialization.StreamingContext context)
            : base(info, context) { }

        [System.Security.Permissions.SecurityPermission(
        System.Security.Permissions.SecurityAction.Demand, SerializationFormatter = true)]
        public override void GetObjectData(
                System.Runtime.Serialization.SerializationInfo info,
                System.Runtime.Serialization.StreamingContext context) {

            base.GetObjectData(info, context);
        }
        #endregion

        /// <summary>
        /// The whole sample is dotted with the weights in one call, so the sample length must match
        /// the weight length.
        /// </summary>
        protected override double DotProduct(DataObject dataObject,
                                              int samp,
                                              DoubleArray weights) {
            DenseContinuousDataObject dataObj = dataObject as DenseContinuousDataObject;
            DoubleArray dataSample = dataObj.GetDataSampleShallow(samp);
            double dotSum = dataSample.Dot(weights);
            return dotSum;
        }

        protected override void UpdateWeights(DataSet dataSet, int samp, double value) {
            DenseContinuousDataSet denseDataSet = dataSet as DenseContinuousDataSet;
            DenseContinuousDataObject dataObject = denseDataSet.DataObject as DenseContinuousDataObject;

            DoubleArray dataSample = dataObject.GetDataSampleShallow(samp);

            // Same multiplicative weight decay as the general model, applied before the data step.
            if(_l2RegularizationConstant != 0) {
                double regTerm = 1.0 - _l2RegularizationConstant;
                for(int i = 0; i < _weights.Length; ++i)
                    _weights[i] = _weights[i] * regTerm;
            }

            // Only as many weights as the sample has entries are updated.
            for(int i = 0; i < dataSample.size1; ++i) {
                _weights[i] = _weights[i] + value * dataSample[i];
            }
        }
    }

    /// <summary>
    /// Normal L2 Logistic Regression Classifier.
    /// </summary>
    [Serializable]
    public class LogisticRegressionClassifier : ShoClassifier {
        protected double _stepSizeForClass;
        protected double _stepSizeForRest;
        protected double _probabilityThresholdForTest;
        protected int _maximumNumberTrainingEpochs;
        protected double _l2RegularizationConstant;
        protected bool _useMetricBasedModelSelection;
        protected List<Feature> _featureList;
        /// <summary>
        /// Set by Initialize: 1 when there are at most two labels, otherwise the number of labels.
        /// </summary>
        protected int _numLogReg;
        /// <summary>
        /// One model per label. Dictionary enumeration order fixes the column order of Evaluate's
        /// output.
        /// </summary>
        protected Dictionary<object, LogisticRegression> _logReg;

        protected ShoOptimizationMethod _optimizationMethod;
        /// <summary>
        /// Set and used only on the L-BFGS path.
        /// </summary>
        protected L1LRClassifier _l1LrClass;

        protected double _version = 0.2;

        /// <summary>
        /// Default hyperparameters for stochastic gradient descent. The constructor is protected,
        /// so only subclasses can create instances.
        /// </summary>
        protected LogisticRegressionClassifier() {
            _logReg = new Dictionary<object, LogisticRegression>();
            _featureList = new List<Feature>();
            _stepSizeForRest = 1.0e-3;
            _stepSizeForClass = 1.0e-3;
            _probabilityThresholdForTest = 0.5;
            _maximumNumberTrainingEpochs = 1000;
            _l2RegularizationConstant = 0.0;
            _useMetricBasedModelSelection = false;
        }

        /// <summary>
        /// On the stochastic gradient path this runs the two-set overload with no validation set.
        /// The L-BFGS path passes the dimension and the L2 constant to a fresh L1LRClassifier.
        /// </summary>
        public override void Train(DataSet trainingSet) {
            if(_optimizationMethod == ShoOptimizationMethod.StochasticGradientDescent) {
                Train(trainingSet, null);
            } else if(_optimizationMethod == ShoOptimizationMethod.L_BFGS) {
                // Note: Does not support metric based model selection
                // trains supplied training set directly
                _l1LrClass = new L1LRClassifier();

                _l1LrClass.Train(trainingSet, trainingSet.NumDim, L2RegularizationThreshold);
            } else {
                throw new ArgumentException("Invalid OptimizationMethod");
            }
        }

        public override void Train(DataSet trainingSet, DataSet validationSet) {
            if(_optimizationMethod == ShoOptimizationMethod.StochasticGradientDescent) {
                // Initialize must run first so that every label in the training set has a model.
                Initialize(trainingSet);

                foreach(object label in _logReg.Keys) {
                    // With one model needed, only the first model in the dictionary is trained;
                    // Evaluate derives the second label's probability from it.
                    _logReg[label].Train(trainingSet, validationSet);

                    // if only one logistic regression is needed, stop.
                    if(_numLogReg == 1)
                        break;
                }
            } else if(_optimizationMethod == ShoOptimizationMethod.L_BFGS) {
                // Does not support metric based model selection - use pure L-BFGS on
                // provided training set
                _l1LrClass = new L1LRClassifier();
                // Each L-BFGS training call replaces any earlier L1LRClassifier.
                _l1LrClass.Train(trainingSet, validationSet, trainingSet.NumDim);
            } else {
                throw new ArgumentException("Invalid OptimizationMethod");
            }
        }

        public virtual void TrainWithMetricModelSelection(DataSet labeledTrainingDataSet,
                                                           DataSet unlabeledTrainingDataSet) {
            throw new ArgumentException("LogisticRegressionClassifier: TrainWithMetricModelSelection must be called from the derived class");
        }

        /// <summary>
        /// Trains every model in the dictionary with the classifier's step sizes and epoch limit,
        /// with no early stop for the two-label case.
        /// </summary>
        protected void TrainWithMetricModelSelectionCore(DataSet labeledTrainingDataSet,
                                                          DataSet unlabeledTrainingDataSet) {
            foreach(object label in _logReg.Keys)
                _logReg[label].TrainWithMetricModelSelection(
                        labeledTrainingDataSet, unlabeledTrainingDataSet,
                        _stepSizeForRest, _stepSizeForClass,
                        _maximumNumberTrainingEpochs);
        }

        public override DataSet PreProcess(DataSet rawDataSet) {
            throw new ArgumentException("Method DataSet PreProcess(DataSet rawDataSet) not implemented by this classifier");
        }

        /// <summary>
        /// Returns one row of probabilities per sample, with one column per model in dictionary
        /// order. On the stochastic gradient path the input's features must first match the stored
        /// features. The L-BFGS path needs an earlier L-BFGS Train call to have set _l1LrClass.
        /// </summary>
        public override ClassifierOutput Evaluate(DataObject dataObject) {
            ClassifierOutput output = null;

            if(OptimizationMethod == ShoOptimizationMethod.StochasticGradientDescent) {
                DoubleArray probabilityOutput;
                DoubleArray eval = new DoubleArray(dataObject.NumSamples);
                bool verified = VerifyDataObject(dataObject);

                if(!verified)
                    throw new ArgumentException("DataObject features do not match Logistic Regression Classifier's features");

                output = new ClassifierOutput();
                List<object> labels = new List<object>();

                // list of output targets
                foreach(object label in _logReg.Keys)
                    labels.Add(_logReg[label].Target);
                output.SetInputTargets(labels);

                if(_numLogReg == 1) {
                    // EvalAll fills eval for all samples at once from the single trained model.
                    _logReg[labels[0]].EvalAll(dataObject, ref eval);

                    for(int samp = 0; samp < dataObject.NumSamples; ++samp) {
                        probabilityOutput = new DoubleArray(_logReg.Count);
                        // Column 0 is the first model's probability, and column 1 is its
                        // complement. Example: 0.8 gives [0.8, 0.2]. With a single label the row
                        // has just one entry.
                        probabilityOutput[0] = eval[samp];

                        if(_logReg.Count == 2)
                            probabilityOutput[1] = 1.0 - eval[samp];

                        output.AddRow(probabilityOutput);
                    }
                } else {
                    for(int samp = 0; samp < dataObject.NumSamples; ++samp) {
                        probabilityOutput = new DoubleArray(_logReg.Count);

                        int index = 0;
                        foreach(object label in _logReg.Keys) {
                            // In the multi-label case each model scores the sample on its own, so
                            // a row's values need not sum to 1.
                            probabilityOutput[index] = _logReg[label].Eval(dataObject, samp);
                            index++;
                        }

                        output.AddRow(probabilityOutput);
                    }
                }
            } else if(OptimizationMethod == ShoOptimizationMethod.L_BFGS) {
                output = _l1LrClass.Evaluate(dataObject);
            }
            else
                throw new ArgumentException("Invalid OptimizationMethod");
            
            return output;
        }

        /// <summary>
        /// Slices the label's weights using the feature's DataOffset and NumDim. An unknown label
        /// throws KeyNotFoundException from the dictionary indexer.
        /// </summary>
        public DoubleArray GetFeatureWeights(object label, int featureNum) {
            LogisticRegression logReg = _logReg[label];
            DoubleArray weights = logReg.GetFeatureWeights(_featureList[featureNum].DataOffset, _featureList[featureNum].NumDim);
            return weights;
        }

        /// <summary>
        /// Prints one console line per weight, for every stored feature of that label's model.
        /// </summary>
        public void PrintFeatureWeights(object label) {
            int i = 0;
            foreach(Feature f in _featureList) {
                DoubleArray weights = GetFeatureWeights(label, i++);

                for(int j = 0; j < weights.Length; ++j)
                    Console.WriteLine("name {0}, weight[{1},{2}] = {3}", f.Name, label, j, weights[j]);
            }
        }

        public double StepSizeForClass {
            get { return _stepSizeForClass; }
            set { _stepSizeForClass = value; }
        }

        public double StepSizeForRest {
            get { return _stepSizeForRest; }
            set { _stepSizeForRest = value; }
        }

        public override double ProbabilityThreshold {
            get { return _probabilityThresholdForTest; }
            set { _probabilityThresholdForTest = value; }
        }

        /// <summary>
        /// The setter pushes the value to existing models; models created later get it in
        /// Initialize.
        /// </summary>
        public int MaximumNumberTrainingEpochs {
            get { return _maximumNumberTrainingEpochs; }
            set {
                _maximumNumberTrainingEpochs = value;

                foreach(object label in _logReg.Keys)
                    _logReg[label].MaximumNumberTrainingEpochs = value;
            }
        }

        /// <summary>
        /// Same propagation as the epoch limit: existing models are updated now, new ones in
        /// Initialize.
        /// </summary>
        public double L2RegularizationThreshold {
            get { return _l2RegularizationConstant; }
            set {
                _l2RegularizationConstant = value;

                foreach(object label in _logReg.Keys)
                    _logReg[label].L2RegularizationThreshold = _l2RegularizationConstant;
            }
        }

        public ShoOptimizationMethod OptimizationMethod
        {
            get { return _optimizationMethod; }
            set { _optimizationMethod = value; }
        }

        public bool UseMetricBasedModelSelection {
            get { return _useMetricBasedModelSelection; }
            set { _useMetricBasedModelSelection = value; }
        }

        /// <summary>
        /// Subclasses must override this before stochastic gradient training can run.
        /// </summary>
        virtual protected void Initialize(DataSet dataSet) {
            throw new ArgumentException("LogisticRegressionClassifer Initialize() not implemented");
        }

        /// <summary>
        /// Compares each feature of the incoming object with the stored feature at the same index
        /// and returns false at the first mismatch. With zero features it returns true. The stored
        /// list must have at least as many entries as the object has features. Switch cases match
        /// in order, so SparseBinaryFeature is tested before DiscreteFeature and ContinuousFeature,
        /// and any other feature type throws.
        /// </summary>
        virtual protected bool VerifyDataObject(DataObject dataObject) {
            bool modelMatch = true;

            // check if feature types match
            for(int i = 0; i < dataObject.NumFeatures; i++) {
                Feature feature = dataObject.GetFeature(i);

                switch(feature) {
                    case SparseBinaryFeature spBinFeature:
                        modelMatch = spBinFeature.VerifyFeature(_featureList[i]);
                        if(!modelMatch) return modelMatch;
                        break;
                    case DiscreteFeature dnFeature:
                        modelMatch = dnFeature.VerifyFeature(_featureList[i]);
                        if(!modelMatch) return modelMatch;
                        break;
                    case ContinuousFeature conFeature:
                        modelMatch = conFeature.VerifyFeature(_featureList[i]);
                        if(!modelMatch) return modelMatch;
                        break;
                    default: throw new ArgumentException("Invalid data feature type");
                }
            }

            return modelMatch;
        }
    }

    /// <summary>
    /// A child of the normal logisitc regression classifier.  Contains additional behavior to handle sparse binary data.
    /// </summary>
    [Serializable]
    public class SparseBinaryLogisticRegressionClassifier : LogisticRegressionClassifier {
        public SparseBinaryLogisticRegressionClassifier() { }

        /// <summary>
        /// Scans every training target and adds a model only for labels not seen before. Models
        /// that already exist, with their weights, carry over to the next training call.
        /// </summary>
        protected override void Initialize(DataSet trainingSet) {
            for(int i = 0; i < trainingSet.NumSamples; ++i) {
                object label = trainingSet.GetTarget(i);

                if(!_logReg.ContainsKey(label)) {
                    // convert old logRegClass to new implicit form
                    if(_logReg.Count == 2 && _numLogReg == 1) {
                        // Runs only once, when a third label appears after a two-label setup. It
                        // copies the first model's weights and threshold into the second model,
                        // which the binary path never trained.
                        var e = _logReg.Keys.GetEnumerator();
                        DoubleArray oldWeights; double oldThresh;
                        e.MoveNext();
                        _logReg[e.Current].CopyDeepWeightsAndThresh(out oldWeights, out oldThresh);
                        e.MoveNext();

                        _logReg[e.Current].SetWeightsAndThresh(oldWeights, oldThresh);

                    }

                    // create new logreg class
                    SparseBinaryLogisticRegression logReg = new SparseBinaryLogisticRegression(label, trainingSet.NumDim);

                    // New models take the classifier's current settings.
                    logReg.StepSizeForClass = _stepSizeForClass;
                    logReg.StepSizeForRest = _stepSizeForRest;
                    logReg.ProbabilityThreshold = _probabilityThresholdForTest;
                    logReg.MaximumNumberTrainingEpochs = _maximumNumberTrainingEpochs;
                    logReg.L2RegularizationThreshold = _l2RegularizationConstant;

                    // The new model is keyed by the sample's label.
                    _logReg[label] = logReg;
                }
            }

            int numClasses = _logReg.Count;
            // Example: labels {a, b} give 1 model trained, {a, b, c} give 3, and a single label
            // gives 1.
            _numLogReg = (numClasses > 2) ? numClasses : 1;

            // use the data set's access methods to get the features 
            // (rather than literally assigning the feature list) because,
            // if the user has created a subset, the full data feature list is not needed,
            // only the subset's features that pertain to those samples.
            SparseBinaryDataObject dataObject = (SparseBinaryDataObject)trainingSet.DataObject;
            // The feature list is rebuilt on each call, using deep copies so later edits to the
            // data set's features leave the stored ones unchanged. The cast above throws
            // InvalidCastException if the data set does not hold a SparseBinaryDataObject.
            _featureList.Clear();
            for(int i = 0; i < trainingSet.NumFeatures; ++i) {
                SparseBinaryFeature feature = dataObject.GetFeature(i) as SparseBinaryFeature;
                SparseBinaryFeature f = (SparseBinaryFeature)feature.CopyDeep();
                _featureList.Add(f);
            }
        }
    }
}
