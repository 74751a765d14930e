/*
 * A logistic regression for one class over dense integer features, with one weight per dimension.
 * The score of a sample is the dot product of its integer values with the weights. A weight update
 * first shrinks every weight by the L2 constant and then adds the sample's values times a step
 * value given by the caller.
 */
using System;
using System.Runtime.Serialization;
using ShoNS.Array;
using System.Security.Permissions;
namespace Classifier
{
    [Serializable()]
    internal class DenseDiscreteLogisticRegression : LogisticRegression
    {
        internal DenseDiscreteLogisticRegression(object label, int numDim)
            : base(label)
        {
            // The weights and the minimum-weight array are both sized to the feature dimension,
            // and DotProduct and UpdateWeights index them by that dimension.
            _weights = new DoubleArray(numDim);
            _minWeights = new DoubleArray(numDim);
        }

        protected DenseDiscreteLogisticRegression(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {

        }

        [SecurityPermissionAttribute(SecurityAction.Demand, Flags=SecurityPermissionFlag.SerializationFormatter)]
        public override void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            base.GetObjectData(info, context);
        }

        protected override double DotProduct(DataObject dataObject, int samp, ShoNS.Array.DoubleArray weights)
        {
            DenseDiscreteDataObject ddo = dataObject as DenseDiscreteDataObject;
            IntArray vals = ddo.GetDataSampleShallow(samp);
            double projection = 0;
            // Runs over the sample's length, so the weights must have at least that many entries.
            for (int i = 0; i < vals.size1; i++)
                projection += weights[i] * vals[i];
            return (projection);
        }
        protected override void UpdateWeights(DataSet dataSet, int samp, double value)
        {
            DenseDiscreteDataSet ddds = dataSet as DenseDiscreteDataSet;
            DenseDiscreteDataObject ddo = ddds.DataObject as DenseDiscreteDataObject;
            IntArray vals = ddo.GetDataSampleShallow(samp);
            // Multiplicative shrinkage: a constant of 0.01 scales each weight by 0.99 before the
            // update. A constant of 0 skips the pass.
            if (_l2RegularizationConstant != 0)
            {
                double scale = 1 - _l2RegularizationConstant;
                for (int i = 0; i < _weights.Length; i++)
                    _weights[i] *= scale;
            }
            // The loop runs over the weight length, so each sample must have at least that many
            // values.
            for (int i = 0; i < _weights.Length; i++) // update weights
                _weights[i] = _weights[i] + value * vals[i];
        }
    }
}
