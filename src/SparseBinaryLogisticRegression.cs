/*
 * Runs binary logistic regression on sparse binary samples, where only entries whose value is true
 * take part. The dot product sums the weight at each true column. An update first scales every
 * weight by one minus the L2 constant and then adds the step to the weights of the true columns.
 * Every column index must be below numDim.
 */
using System;
using System.Runtime.Serialization;
using ShoNS.Array;

namespace Classifier {
  [Serializable]
  class SparseBinaryLogisticRegression : LogisticRegression {
    internal SparseBinaryLogisticRegression(object label, int numDim) : base(label) {
      // _weights and _minWeights both get one entry per feature dimension.
      _weights = new DoubleArray(numDim);
      _minWeights = new DoubleArray(numDim);
    }
    /// <summary>
    /// Every serialized field belongs to the base class.
    /// </summary>
    protected SparseBinaryLogisticRegression(SerializationInfo info, StreamingContext context) : base(info, context) { }

    #region ISerializable Members
    [System.Security.Permissions.SecurityPermissionAttribute(System.Security.Permissions.SecurityAction.Demand, 
    SerializationFormatter = true)]
    public override void GetObjectData(SerializationInfo info, StreamingContext context) {
      base.GetObjectData(info, context);
    }
    #endregion

    /// <summary>
    /// Example: true entries at columns 2 and 5 with _weights 0.3 and -0.1 give 0.2.
    /// </summary>
    protected override double DotProduct(DataObject dataObject, int samp, DoubleArray weights) {
      SparseBinaryDataObject sparseBinaryDataObject = dataObject as SparseBinaryDataObject;
      var xVal = sparseBinaryDataObject.GetDataSampleShallow(samp);
      double result = 0;
	  foreach (var v in xVal){
        if(v.Val) {
          result += _weights[v.Col];

        }
      }
      return result;
    }

    	protected override void UpdateWeights(DataSet dataSet, int samp, double value) {
      SparseBinaryDataSet sparseBinaryDataSet = dataSet as SparseBinaryDataSet;
      SparseBinaryDataObject sparseBinaryDataObject = sparseBinaryDataSet.DataObject as SparseBinaryDataObject;
      var xVal = sparseBinaryDataObject.GetDataSampleShallow(samp);
      // The shrink runs before the add and touches all numDim weights. With a constant of 0.01
      // every weight is multiplied by 0.99, so columns that are not true decay on each call.
      if(_l2RegularizationConstant != 0) {
        double scale = (1.0 - _l2RegularizationConstant);
        for(int i = 0; i < _weights.Length; i++) {
          _weights[i] *= scale;
        }
      }
			foreach (var val in xVal){
          if(val.Val) {
           _weights[val.Col] += value;
            }
          }
        }
  }
}
