/*
 * Builds two small labelled sets of 2-D points and trains a naive Bayes and a logistic regression
 * classifier on the same training set. For each classifier it prints every test point's two class
 * probabilities, then the error count on the test set. MakeDataSet copies plain C# arrays into
 * ShoNS arrays and wraps them in a data set. Report only evaluates, so each classifier's Train
 * call comes before its Report.
 */
using System;
using Classifier;
using ShoNS.Array;

// Two classes of points in the plane, around (0, 0) and (4, 4): a naive Bayes and a logistic
// regression classifier are trained on them and tried on new points.
class Program
{
    static DenseContinuousDataSet MakeDataSet(double[,] points, string[] labels)
    {
        // Rows are samples and columns are features; targets[i] labels row i, so labels needs at
        // least as many entries as points has rows.
        DoubleArray data = new DoubleArray(points.GetLength(0), points.GetLength(1));
        ObjArray targets = new ObjArray(labels.Length);
        for (int i = 0; i < data.size0; i++)
        {
            for (int j = 0; j < data.size1; j++)
                data[i, j] = points[i, j];
            targets[i] = labels[i];
        }
        return new DenseContinuousDataSet(new DenseContinuousDataObject(data), targets);
    }

    static void Report(string name, ShoClassifier classifier, DenseContinuousDataSet testSet)
    {
        ClassifierOutput output = classifier.Evaluate(testSet.DataObject);
        // Output columns follow GetSortedTargets rather than the order the labels first appear in,
        // so the header names columns 0 and 1 from it.
        Console.WriteLine("{0}: P({1}), P({2})", name, output.GetSortedTargets()[0], output.GetSortedTargets()[1]);
        for (int i = 0; i < testSet.NumSamples; i++)
            Console.WriteLine("  sample {0} ({1}): {2:F3}, {3:F3}", i, testSet.GetTarget(i), output.GetRow(i)[0], output.GetRow(i)[1]);
        Console.WriteLine("{0}: {1} errors", name, output.Test(testSet));
    }

    static void Main()
    {
        // The first five points lie near (0, 0) and are labelled "low"; the last five lie near (4,
        // 4) and are labelled "high".
        DenseContinuousDataSet trainingSet = MakeDataSet(
            new double[,] { { 0.1, -0.3 }, { -0.5, 0.4 }, { 0.6, 0.2 }, { -0.2, -0.6 }, { 0.3, 0.5 },
                            { 4.2, 3.7 }, { 3.6, 4.4 }, { 4.5, 4.1 }, { 3.9, 3.5 }, { 4.1, 4.6 } },
            new[] { "low", "low", "low", "low", "low", "high", "high", "high", "high", "high" });
        // (1.0, 0.6) and (3.1, 3.4) sit between the two clusters, nearer the middle than any
        // training point.
        DenseContinuousDataSet testSet = MakeDataSet(
            new double[,] { { 0.2, 0.1 }, { 3.8, 4.0 }, { 1.0, 0.6 }, { 3.1, 3.4 } },
            new[] { "low", "high", "low", "high" });

        ContinuousNaiveBayesClassifier naiveBayes = new ContinuousNaiveBayesClassifier();
        naiveBayes.Train(trainingSet);
        Report("naive Bayes", naiveBayes, testSet);

        DenseContinuousLogisticRegressionClassifier logisticRegression = new DenseContinuousLogisticRegressionClassifier();
        logisticRegression.MaximumNumberTrainingEpochs = 200;
        logisticRegression.StepSizeForClass = 0.1;
        logisticRegression.StepSizeForRest = 0.1;
        logisticRegression.Train(trainingSet);
        Report("logistic regression", logisticRegression, testSet);
    }
}
