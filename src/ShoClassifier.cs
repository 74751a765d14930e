/*
 * Declares the contract every classifier meets: two Train overloads, preprocessing of a raw data
 * set, evaluation into a ClassifierOutput, and a settable probability threshold.
 */
using System;
using ShoNS.Array;

namespace Classifier
{
    [Serializable]
    public abstract class ShoClassifier
    {
        public abstract void Train(DataSet trainingSet);

        public abstract void Train(DataSet trainingSet, DataSet validationSet);

        public abstract DataSet PreProcess(DataSet rawDataSet);

        public abstract Classifier.ClassifierOutput Evaluate(DataObject dataObject);

        public abstract double ProbabilityThreshold
        {
            get;
            set;
        }
    }
}
