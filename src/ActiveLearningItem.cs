/*
 * Two small holders each pair a label with one score, a margin for ActiveLearningUncertainItem and
 * an anomaly score for ActiveLearningAnomalousItem, and both are set by their constructors.
 */
using System;

namespace Classifier
{
    public class ActiveLearningUncertainItem
    {
        public Object Label;
        public double Margin;

        public ActiveLearningUncertainItem(Object label, double margin)
        {
            this.Label = label;
            this.Margin = margin;
        }
    }

    public class ActiveLearningAnomalousItem
    {
        public Object Label;
        public Double AnomScore;

        public ActiveLearningAnomalousItem(Object label, Double anomScore)
        {
            this.Label = label;
            this.AnomScore = anomScore;
        }
    }

}
