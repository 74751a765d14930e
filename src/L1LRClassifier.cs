/*
 * Trains and applies a binary linear classifier from the L1LR library on sparse binary data. Each
 * sample becomes a trainingExample holding 1.0 at every present feature column, and its target
 * becomes true for 1 or false for 0. One Train overload fits with a given regularization strength.
 * The other fits one model per strength in a fixed sweep and keeps the one that scores best on a
 * validation set. Evaluate converts samples the same way and returns two columns per sample, so a
 * Train call must come first to set _linClass.
 */
using System;
using System.Collections.Generic;
using ShoNS.Array;
using L1LR;
using System.Diagnostics;


namespace Classifier
{
    /// <summary>
    /// This is a wrapper class around L1LRClassifiers
    /// found in the L1LR toolkit.
    /// </summary>
    [Serializable]
    public class L1LRClassifier
    {
        /// <summary>
        /// Set only by Train; Evaluate calls through it.
        /// </summary>
        linClassifier _linClass;

        public L1LRClassifier()
        {
        }
        
        /// <summary>
        /// Fits a single model with the caller's regularization strength, training it through
        /// trainL2LR.
        /// </summary>
        public void Train(DataSet trainingSet, int numFeatures, double regStrength)
        {
            List<trainingExample> tList = new List<trainingExample>();
            List<bool> yList = new List<bool>();
            if (trainingSet is SparseBinaryDataSet)
            {
                SparseBinaryDataSet sparseTrainingSet = trainingSet as SparseBinaryDataSet;
                sparseTrainingSet.RandomizePermutationArray();
                SparseBinaryDataObject tSet = sparseTrainingSet.DataObject as SparseBinaryDataObject;
                for (int i = 0; i < tSet.NumSamples; i++)
                {
                    IEnumerable<ArrayEntry<bool>> features = tSet.GetDataSampleShallow(i);
                    trainingExample t = new trainingExample();
                    foreach (ArrayEntry<bool> feature in features)
                    {
                        // Only columns present in the sparse row are added, each with value 1.0;
                        // absent features stay implicit zeros.
                        t.Add(1.0, feature.Col);
                    }
                    tList.Add(t);
                    // Targets are compared with boxed int 1 and 0. A target of another numeric
                    // type, such as 1.0 or 1L, matches neither and reaches the ArgumentException.
                    if (sparseTrainingSet.GetTarget(i).Equals(1))
                    {
                        yList.Add(true);
                    }
                    else if (sparseTrainingSet.GetTarget(i).Equals(0))
                    {
                        yList.Add(false);
                    }
                    else
                    {
                        throw new ArgumentException("HACK- target != 0 or 1");
                    }
                }
            }
            else
            {
                Debug.Assert(false);
            }
            _linClass = new linClassifier(numFeatures, tList, yList, regStrength);
            _linClass.trainL2LR();
        }

        /// <summary>
        /// Both sets are converted the same way; each candidate strength is trained on the first
        /// set and tested on the second.
        /// </summary>
        public void Train(DataSet trainingSet, DataSet validationSet, int numFeatures)
        {
            double secs;
            List<trainingExample> tList = new List<trainingExample>();
            List<bool> yList = new List<bool>();
            if (trainingSet is SparseBinaryDataSet)
            {
                SparseBinaryDataSet sparseTrainingSet = trainingSet as SparseBinaryDataSet;
                sparseTrainingSet.RandomizePermutationArray();
                SparseBinaryDataObject tSet = sparseTrainingSet.DataObject as SparseBinaryDataObject;
                for (int i = 0; i < tSet.NumSamples; i++)
                {
                    IEnumerable<ArrayEntry<bool>> features = tSet.GetDataSampleShallow(i);
                    trainingExample t = new trainingExample();
                    foreach (ArrayEntry<bool> feature in features)
                    {
                        t.Add(1.0, feature.Col);
                    }
                    tList.Add(t);
                    if (sparseTrainingSet.GetTarget(i).Equals(1))
                    {
                        yList.Add(true);
                    }
                    else if (sparseTrainingSet.GetTarget(i).Equals(0))
                    {
                        yList.Add(false);
                    }
                    else
                    {
                        throw new ArgumentException("HACK- target != 0 or 1");
                    }
                }
            }
            else
            {
                Debug.Assert(false);
            }
            List<trainingExample> tListV = new List<trainingExample>();
            List<bool> yListV = new List<bool>();
            if (validationSet is SparseBinaryDataSet)
            {
                SparseBinaryDataSet sparseValidationSet = validationSet as SparseBinaryDataSet;
                sparseValidationSet.RandomizePermutationArray();
                SparseBinaryDataObject tSet = sparseValidationSet.DataObject as SparseBinaryDataObject;
                for (int i = 0; i < tSet.NumSamples; i++)
                {
                    IEnumerable<ArrayEntry<bool>> features = tSet.GetDataSampleShallow(i);
                    trainingExample t = new trainingExample();
                    foreach (ArrayEntry<bool> feature in features)
                    {
                        t.Add(1.0, feature.Col);
                    }
                    tListV.Add(t);
                    if (sparseValidationSet.GetTarget(i).Equals(1))
                    {
                        yListV.Add(true);
                    }
                    else if (sparseValidationSet.GetTarget(i).Equals(0))
                    {
                        yListV.Add(false);
                    }
                    else
                    {
                        throw new ArgumentException("HACK- target != 0 or 1");
                    }
                }
            }
            else
            {
                Debug.Assert(false);
            }
            // Candidate strengths grow by factors of ten and scale with numFeatures; with 500
            // features they are 0, 5, 50, 500, 5000, 50000 and 500000.
            List<double> regFactorList = new List<double>();
            regFactorList.Add(0*numFeatures);
            regFactorList.Add(.01*numFeatures);
            regFactorList.Add(.1*numFeatures);
            regFactorList.Add(1*numFeatures);
            regFactorList.Add(10*numFeatures);
            regFactorList.Add(100*numFeatures);
            regFactorList.Add(1000*numFeatures);
            double bestF1 = double.MinValue;
            linClassifier bestLinClassifier = null;

            foreach (double regFactor in regFactorList)
            {
                Console.WriteLine("regularization strength = {0}", regFactor);
                // Each candidate is a fresh linClassifier trained on the same lists, so no state
                // carries over between strengths.
                _linClass = new linClassifier(numFeatures, tList, yList, regFactor);
                _linClass.trainL2LR();
                contingencyTable thisContingencyTable = _linClass.Test( tListV, yListV, out secs);
                double accuracy = thisContingencyTable.Accuracy();
                double f1 = thisContingencyTable.F1();
                Console.WriteLine("accuracy = {0}", accuracy);
                Console.WriteLine("F1 = {0}", f1);
                // Selection uses validation accuracy; F1 is only printed. Because the test is >=,
                // a tie goes to the later, larger strength. Because the running best starts at
                // double.MinValue, the first candidate is taken at once.
                if (accuracy >= bestF1)
                {
                    bestF1 = accuracy;
                    Console.WriteLine("Best Regularization = {0}", regFactor);
                    bestLinClassifier = _linClass;
                }
            }
            // Without this, _linClass would be left at the last strength tried rather than the
            // best one.
            _linClass = bestLinClassifier;
        }

        /// <summary>
        /// Produces one output row per sample, in dataObject order; the columns match the input
        /// targets 0 and 1 registered on the output.
        /// </summary>
        public ClassifierOutput Evaluate(DataObject dataObject)
        {
            List<double> ys;
            ClassifierOutput clsOut = new ClassifierOutput();
            DoubleArray outValue;
            List<trainingExample> tExampleList = new List<trainingExample>();
            List<object> inputTargets = new List<object>();
            inputTargets.Add(0);
            inputTargets.Add(1);
            clsOut.SetInputTargets(inputTargets);

            if (dataObject is SparseBinaryDataObject)
            {
                SparseBinaryDataObject sbDataObject = dataObject as SparseBinaryDataObject;
                for (int i = 0; i < sbDataObject.NumSamples; i++)
                {
                    IEnumerable<ArrayEntry<bool>> features = sbDataObject.GetDataSampleShallow(i);
                    trainingExample tExample = new trainingExample();
                    foreach (ArrayEntry<bool> feature in features)
                    {
                        tExample.Add(1.0, feature.Col);
                    }
                    tExampleList.Add(tExample);
                }
            }
            else
            {
                Debug.Assert(false);
            }

            // Eval scores all examples in one call, and ys is then read by sample index.
            _linClass.Eval(tExampleList, out ys);
            for (int i = 0; i < dataObject.NumSamples; i++)
            {
                outValue = new DoubleArray(2);
                // ys[i] goes to the column for target 1 and its complement to the column for
                // target 0, so each row sums to 1. Example: ys[i] = 0.8 gives [0.2, 0.8].
                outValue[1] = ys[i];
                outValue[0] = 1 - ys[i];
                clsOut.AddRow(outValue);
            }
            return clsOut;
        }

    }
}
