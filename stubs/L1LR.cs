// Stand-in for the outside L1LR toolkit, written from the calls that the Classifier library makes:
// an L2-regularised logistic regression whose minimisation is handed on to MathNet.Numerics'
// L-BFGS.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using MathNet.Numerics.LinearAlgebra;
using MathNet.Numerics.Optimization;

namespace L1LR
{
    /// <summary>
    /// A sparse feature vector.
    /// </summary>
    public class trainingExample
    {
        List<int> _indexes = new List<int>();
        List<double> _values = new List<double>();

        public void Add(double value, int index)
        {
            _indexes.Add(index);
            _values.Add(value);
        }

        /// <summary>
        /// weights[0..n-1] are the feature weights, weights[n] the bias.
        /// </summary>
        internal double Logit(Vector<double> weights)
        {
            double sum = weights[weights.Count - 1];
            for (int i = 0; i < _indexes.Count; i++)
                sum += weights[_indexes[i]] * _values[i];
            return sum;
        }

        internal void AddTo(Vector<double> gradient, double scale)
        {
            gradient[gradient.Count - 1] += scale;
            for (int i = 0; i < _indexes.Count; i++)
                gradient[_indexes[i]] += scale * _values[i];
        }
    }

    /// <summary>
    /// Logistic regression over numFeatures weights and a bias, minimising the summed log loss
    /// plus regStrength / 2 * |w|^2 (the bias is not regularised).
    /// </summary>
    [Serializable]
    public class linClassifier
    {
        int _numFeatures;
        double _regStrength;
        [NonSerialized]
        List<trainingExample> _examples;
        [NonSerialized]
        List<bool> _labels;
        double[] _weights;

        public linClassifier(int numFeatures, List<trainingExample> examples, List<bool> labels, double regStrength)
        {
            _numFeatures = numFeatures;
            _examples = examples;
            _labels = labels;
            _regStrength = regStrength;
            _weights = new double[numFeatures + 1];
        }

        public void trainL2LR()
        {
            Vector<double> best = Vector<double>.Build.Dense(_weights);
            double bestLoss = double.MaxValue;
            IObjectiveFunction objective = ObjectiveFunction.Gradient(weights =>
            {
                (double loss, Vector<double> gradient) = LossAndGradient(weights);
                if (loss < bestLoss)
                {
                    bestLoss = loss;
                    best = weights.Clone();
                }
                return (loss, gradient);
            });
            try
            {
                new LimitedMemoryBfgsMinimizer(1e-6, 1e-10, 1e-10, 10, 1000).FindMinimum(objective, best.Clone());
            }
            catch (OptimizationException)
            {
                // Unregularised separable data has no finite minimum: the lowest loss reached is
                // kept.
            }
            _weights = best.ToArray();
        }

        (double, Vector<double>) LossAndGradient(Vector<double> weights)
        {
            Vector<double> gradient = Vector<double>.Build.Dense(weights.Count);
            double loss = 0;
            for (int n = 0; n < _examples.Count; n++)
            {
                double sign = _labels[n] ? 1.0 : -1.0;
                double margin = sign * _examples[n].Logit(weights);
                // log(1 + exp(-margin)), computed without overflow
                loss += margin > 0 ? Math.Log(1 + Math.Exp(-margin)) : -margin + Math.Log(1 + Math.Exp(margin));
                _examples[n].AddTo(gradient, -sign / (1 + Math.Exp(margin)));
            }
            for (int i = 0; i < _numFeatures; i++)
            {
                loss += 0.5 * _regStrength * weights[i] * weights[i];
                gradient[i] += _regStrength * weights[i];
            }
            return (loss, gradient);
        }

        /// <summary>
        /// ys[n] is the probability that example n is true.
        /// </summary>
        public void Eval(List<trainingExample> examples, out List<double> ys)
        {
            Vector<double> weights = Vector<double>.Build.Dense(_weights);
            ys = new List<double>();
            foreach (trainingExample example in examples)
                ys.Add(1.0 / (1.0 + Math.Exp(-example.Logit(weights))));
        }

        /// <summary>
        /// Counts the examples called true (probability at least 0.5) against their labels; secs is
        /// the time the test took.
        /// </summary>
        public contingencyTable Test(List<trainingExample> examples, List<bool> labels, out double secs)
        {
            Stopwatch watch = Stopwatch.StartNew();
            List<double> ys;
            Eval(examples, out ys);
            contingencyTable table = new contingencyTable();
            for (int n = 0; n < ys.Count; n++)
                table.Count(ys[n] >= 0.5, labels[n]);
            secs = watch.Elapsed.TotalSeconds;
            return table;
        }
    }

    public class contingencyTable
    {
        int _truePositives, _falsePositives, _trueNegatives, _falseNegatives;

        internal void Count(bool predicted, bool actual)
        {
            if (predicted && actual) _truePositives++;
            else if (predicted) _falsePositives++;
            else if (actual) _falseNegatives++;
            else _trueNegatives++;
        }

        public double Accuracy()
        {
            int total = _truePositives + _falsePositives + _trueNegatives + _falseNegatives;
            return total == 0 ? 0.0 : (double)(_truePositives + _trueNegatives) / total;
        }

        public double F1()
        {
            int denominator = 2 * _truePositives + _falsePositives + _falseNegatives;
            return denominator == 0 ? 0.0 : 2.0 * _truePositives / denominator;
        }
    }
}
