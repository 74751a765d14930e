using System;
using System.Collections.Generic;
using ShoNS.Array;

namespace Classifier {
  /// <summary>
  /// Holds one posterior row per sample, with columns reordered into sorted target order.
  /// SetInputTargets must run before AddRow, which reads the permutation it builds.
  /// </summary>
  public class ClassifierOutput {
    List<object> _trueSortedTargetNames;
    IntArray _targetPermutationArray;
    List<DoubleArray> _posteriorProbability;
    double _probabilityThreshold;

    public ClassifierOutput() {
      _posteriorProbability = new List<DoubleArray>();
      // In the two-class case a sample is called class 1 when its column-1 probability exceeds
      // this value.
      _probabilityThreshold = 0.5;
    }


    public void AddRow(DoubleArray row) {
      // The row must be 1 by n, where n is the target count. Stored entry i comes from column
      // _targetPermutationArray[i]. For example, targets ["b","a"] give permutation [1,0], so row
      // [0.3,0.7] in b,a order is stored as [0.7,0.3] in a,b order.
      if (row.size0 != 1)
        throw new System.ArgumentException("ClassifierOutput: row is not a row vector");

      DoubleArray temp = new DoubleArray(row.size1);
      for (int i = 0; i < row.size1; i++) {
        temp[i] = row[_targetPermutationArray[i]];
      } 
      _posteriorProbability.Add(temp);
    }

    public DoubleArray GetRow(int rowNum) {
      // Returns the stored array itself, so writing to it changes later Test and RocCurve results.
      return _posteriorProbability[rowNum];
    }


    public List<object> GetSortedTargets() {
      return _trueSortedTargetNames;
    }


    // Test for 0/1 errors using _probabilityThreshold
    // In the multiclass version, we simply choose the class with the maximum probability
    public int Test(DataSet testSet) {
      // Uses the ProbabilityThreshold value, not the equal error rate threshold.
      return Test(testSet, false);
    }


    /// <summary>
    /// Computes error rate on test set.
    /// </summary>
    /// <param name="testSet"> The test set which has the same ordering as the arrays in ClassiferOutput
    /// <remarks>
    /// For a two-class problem, we classify sample[i] as Class0 if
    ///  _posteriorProbablity[i][1] is greater than the _probabilityThreshold value. We classify sample[i]
    ///  as Class1 otherwise. We then compare this result to the true (target) value of sample[i]. 
    ///  The test set target value is not used to find the optimal probabilityThreshold value. 
    /// <para>
    /// For multiclass problems, we classify sample[i] as class[k] if the value _posteriorProbability[i][k]
    /// is maximal. We ignore the probability threshold. 
    /// </para>
    /// <para>
    /// To properly test a two-class problem, the targets of all the data samples in the test set need to
    /// be loaded prior to using the Test functions. If this is not done, then all the 
    /// target values will be 0 and the Test function will produce inaccurate answers. 
    /// </para>
    /// </remarks>
    /// </param>
    /// <param name="useEqualErrorRateThreshold"> If useEqualErrorRateThreshold is true, then the
    /// equal false positive/false negative threshold is computed, and derived threshold overrides
    /// the ProbabilityThreshold property in the Test method. Default is false.
    /// </param>
    public int Test(DataSet testSet, bool useEqualErrorRateThreshold) {
      int numErr = 0;
      // When the equal error rate threshold is requested it replaces only this local copy; the
      // property keeps its value.
      double probabilityThreshold = _probabilityThreshold;

      // The class count is read from the first row, so at least one row must have been added or
      // the list indexer throws.
      if (_posteriorProbability[0].Length == 2) {
        // Two-class case
        int Net0Targ0 = 0, Net0Targ1 = 0, Net1Targ0 = 0, Net1Targ1 = 0;
        double minOut = 1.0e300; 
        double maxOut = -1.0e300;

        // Determine if the equal error rate threshold is used
        if (useEqualErrorRateThreshold) {
          double falsePositiveEqualErrorRate;
          double falseNegativeEqualErrorRate;
          double equalErrorRateProbabilityThreshold;
          List<double> fpList;
          List<double> fnList;
          List<double> precisionList; 
          List<double> recallList;
          List<double> thresholdList; 
          List<double> logOddsList; 
          List<object> logOddsTargetList;
          RocCurve(testSet, out falsePositiveEqualErrorRate, out falseNegativeEqualErrorRate, out equalErrorRateProbabilityThreshold, 
            out fpList, out fnList, out precisionList, out recallList, out thresholdList,
            out logOddsList, out logOddsTargetList);
          probabilityThreshold = equalErrorRateProbabilityThreshold;
        }
        for (int i = 0; i < testSet.NumSamples; ++i) {
          // x is true if greater than some threshold indicating target == 1
          bool x = _posteriorProbability[i][1] > probabilityThreshold;
          object target = testSet.GetTarget(i);
          // Any target that is not the first sorted name counts as class 1.
          if (target.Equals(_trueSortedTargetNames[0])) {
            if (x == true) ++Net1Targ0; else ++Net0Targ0;
          }
          else {
            if (x == true) ++Net1Targ1; else ++Net0Targ1;
          }
          if (_posteriorProbability[i][1] < minOut) 
            minOut = _posteriorProbability[i][1];
          if (_posteriorProbability[i][1] > maxOut) 
            maxOut = _posteriorProbability[i][1];
        }
        numErr = Net1Targ0 + Net0Targ1;
        Console.WriteLine("numErr = {0}", numErr);
        Console.WriteLine("Net0Targ0 = {0} Net0Targ1 = {1} Net1Targ0 = {2} Net1Targ1 = {3}", Net0Targ0, Net0Targ1, Net1Targ0, Net1Targ1);
        // The 1e-7 keeps empty counts from dividing by zero. With no samples the printed rates are
        // 0%.
        Console.WriteLine("error rate = {0}/({1} + {2} + {3} + {4}) = {5}%", numErr, Net0Targ0, Net0Targ1, Net1Targ0, Net1Targ1, 100.0 * (numErr) / (Net0Targ0 + Net0Targ1 + Net1Targ0 + Net1Targ1 + 1.0e-7));
        Console.WriteLine("false positive rate = {0}/({1} + {2}) = {3}%", Net1Targ0, Net0Targ0, Net1Targ0, 100.0 * Net1Targ0 / (Net0Targ0 + Net1Targ0 + 1.0e-7));
        Console.WriteLine("false negative rate = {0}/({1} + {2}) = {3}%", Net0Targ1, Net0Targ1, Net1Targ1, 100.0 * Net0Targ1 / (Net0Targ1 + Net1Targ1 + 1.0e-7));
        Console.WriteLine("minOut = {0}, maxOut = {1}", minOut, maxOut);
    }
      else {
        // Multiclass case. Arg max.
        for (int i = 0; i < _posteriorProbability.Count; ++i) {
          // Any probability beats the -1e6 start. Because the comparison is strict, a tie keeps
          // the lowest class index.
          double maxVal = -1.0e6;
          int maxArg = -1;

          // Find the index (arg) corresponding to the maxiumum probability for any class
          for (int j = 0; j < _posteriorProbability[0].Length; ++j) {
            double prob = _posteriorProbability[i][j];
            if (prob > maxVal) {
              maxVal = prob;
              maxArg = j;
            }
          }
          if (!_trueSortedTargetNames[maxArg].Equals(testSet.GetTarget(i))) {
            ++numErr;
          }
        }
      }
      return numErr;
    }


    /// <summary>
    /// Gives a one-versus-rest count for label. In the two-class case label is not used, and the
    /// result matches the overload without it.
    /// </summary>
    public int Test(DataSet testSet, object label, bool useEqualErrorRateThreshold) {
      int numErr = 0;
      double probabilityThreshold = _probabilityThreshold;

      if (_posteriorProbability[0].Length == 2) {
        // Two-class case
        int Net0Targ0 = 0, Net0Targ1 = 0, Net1Targ0 = 0, Net1Targ1 = 0;
        double minOut = 1.0e300; 
        double maxOut = -1.0e300;

        // Determine if the equal error rate threshold is used
        if (useEqualErrorRateThreshold) {
          double falsePositiveEqualErrorRate;
          double falseNegativeEqualErrorRate;
          double equalErrorRateProbabilityThreshold;
          List<double> fpList;
          List<double> fnList;
          List<double> precisionList; 
          List<double> recallList;
          List<double> thresholdList; 
          List<double> logOddsList; 
          List<object> logOddsTargetList;
          RocCurve(testSet, out falsePositiveEqualErrorRate, out falseNegativeEqualErrorRate, out equalErrorRateProbabilityThreshold, 
            out fpList, out fnList, out precisionList, out recallList, out thresholdList,
            out logOddsList, out logOddsTargetList);
          probabilityThreshold = equalErrorRateProbabilityThreshold;
        }
        for (int i = 0; i < testSet.NumSamples; ++i) {
          // x is true if greater than some threshold indicating target == 1
          bool x = _posteriorProbability[i][1] > probabilityThreshold;
          object target = testSet.GetTarget(i);
            if (target.Equals(_trueSortedTargetNames[0])) {
              if (x == true) ++Net1Targ0; else ++Net0Targ0;
            }
            else {
              if (x == true) ++Net1Targ1; else ++Net0Targ1;
            }
          if (_posteriorProbability[i][1] < minOut) 
            minOut = _posteriorProbability[i][1];
          if (_posteriorProbability[i][1] > maxOut) 
            maxOut = _posteriorProbability[i][1];
        }
        numErr = Net1Targ0 + Net0Targ1;
        Console.WriteLine("numErr = {0}", numErr);
        Console.WriteLine("Net0Targ0 = {0} Net0Targ1 = {1} Net1Targ0 = {2} Net1Targ1 = {3}", Net0Targ0, Net0Targ1, Net1Targ0, Net1Targ1);
        Console.WriteLine("error rate = {0}/({1} + {2} + {3} + {4}) = {5}%", numErr, Net0Targ0, Net0Targ1, Net1Targ0, Net1Targ1, 100.0 * (numErr) / (Net0Targ0 + Net0Targ1 + Net1Targ0 + Net1Targ1 + 1.0e-7));
        Console.WriteLine("false positive rate = {0}/({1} + {2}) = {3}%", Net1Targ0, Net0Targ0, Net1Targ0, 100.0 * Net1Targ0 / (Net0Targ0 + Net1Targ0 + 1.0e-7));
        Console.WriteLine("false negative rate = {0}/({1} + {2}) = {3}%", Net0Targ1, Net0Targ1, Net1Targ1, 100.0 * Net0Targ1 / (Net0Targ1 + Net1Targ1 + 1.0e-7));
        Console.WriteLine("minOut = {0}, maxOut = {1}", minOut, maxOut);
      }
      else {
        // Multiclass case. Arg max.
      int Net0Targ0 = 0, Net0Targ1 = 0, Net1Targ0 = 0, Net1Targ1 = 0;
      for (int i = 0; i < _posteriorProbability.Count; ++i) {
        double maxVal = -1.0e6;
        int maxArg = -1;

        // Find the index (arg) corresponding to the maxiumum probability for any class
        for (int j = 0; j < _posteriorProbability[0].Length; ++j) {
          double prob = _posteriorProbability[i][j];
          if (prob > maxVal) {
            maxVal = prob;
            maxArg = j;
          }
        }

        if (testSet.GetTarget(i).Equals(label)) {
          if (!_trueSortedTargetNames[maxArg].Equals(label)) {
            ++numErr;
            ++Net0Targ1;
          }
          else {
            ++Net1Targ1;
          }
        }
        else {
          if (_trueSortedTargetNames[maxArg].Equals(label)) {
            ++numErr;
            ++Net0Targ0;
          }
          else {
            ++Net1Targ0;
          }
        }
      }
// No 1e-7 term is added here, so when both counts are 0 the double division gives NaN instead of
// throwing.
double fpRate = Net0Targ0 * 100.0 / (Net0Targ0 + Net1Targ0);
double fnRate = Net0Targ1 * 100.0 / (Net0Targ1 + Net1Targ1);

        Console.WriteLine("fp rate = {0} / ({0} + {1} + 1e-7) * 100% = {2}%", Net0Targ0, Net1Targ0, fpRate);
        Console.WriteLine("fn rate = {0} / ({0} + {1} + 1e-7) * 100% = {2}%", Net0Targ1, Net1Targ1, fnRate);

      }
      return numErr;
  }


    /// <summary>
    /// Computes the RoC curve on a 2-class problem
    /// </summary>
    /// <param name="dataSet"> The DataSet.
    /// <returns>The equal false positive/false negative threshold is returned, but we
    /// also output the equalErrorRateProbabilityThreshold for consistency with the
    /// other RocCurve function. 
    public void RocCurve(DataSet dataSet, 
      out double falsePositiveEqualErrorRate, 
      out double falseNegativeEqualErrorRate, 
      out double equalErrorRateProbabilityThreshold, 
      out List<double> fpList, 
      out List<double> fnList, 
      out List<double> precisionList, 
      out List<double> recallList,
      out List<double> thresholdList, 
      out List<double> logOddsList, 
      out List<object> logOddsTargetList) 
    {
      RocCurveCore(dataSet, null, 
        out falsePositiveEqualErrorRate, 
        out falseNegativeEqualErrorRate, 
        out equalErrorRateProbabilityThreshold, 
        out fpList, 
        out fnList, 
        out precisionList, 
        out recallList, 
        out thresholdList,
        out logOddsList,
        out logOddsTargetList);
    }

    /// <summary>
    /// Computes the RoC curve on a 2-class problem
    /// </summary>
    /// <param name="targetArray"> Array of target labels
    /// If the targets in the testSet aren't available, then we just want to
    /// test on the given traget values (which aren't the target labels by default)
    /// <returns>The equal false positive/false negative threshold is returned, but we
    /// also output the equalErrorRateProbabilityThreshold for consistency with the
    /// other RocCurve function. 
    public void RocCurve(IArray<object> targetArray,
      out double falsePositiveEqualErrorRate, 
      out double falseNegativeEqualErrorRate, 
      out double equalErrorRateProbabilityThreshold, 
      out List<double> fpList, 
      out List<double> fnList, 
      out List<double> precisionList, 
      out List<double> recallList,
      out List<double> thresholdList, 
      out List<double> logOddsList, 
      out List<object> logOddsTargetList) 
    {
      RocCurveCore(null, targetArray,
        out falsePositiveEqualErrorRate, 
        out falseNegativeEqualErrorRate, 
        out equalErrorRateProbabilityThreshold, 
        out fpList, 
        out fnList, 
        out precisionList, 
        out recallList, 
        out thresholdList,
        out logOddsList,
        out logOddsTargetList);
    }


   /// <summary>
   /// Sorts samples by their column-1 posterior in ascending order and sweeps a threshold between
   /// neighbours. Class 0 (the first sorted name) goes into the "target" counters and
   /// complementCumTargetCountArray; class 1 goes into the "non-target" counters and
   /// cumTargetCountArray. The targets come from dataSet, whose samples must line up with the
   /// stored rows, or, when it is null, from targetArray, one per stored row.
   /// </summary>
   internal void RocCurveCore(DataSet dataSet, IArray<object> targetArray,
      out double falsePositiveEqualErrorRate, 
      out double falseNegativeEqualErrorRate, 
      out double equalErrorRateProbabilityThreshold, 
      out List<double> fpList, 
      out List<double> fnList, 
      out List<double> precisionList, 
      out List<double> recallList,
      out List<double> thresholdList, 
      out List<double> logOddsList, 
      out List<object> logOddsTargetList)
    {
      // These outputs stay -1 when no threshold has fp above fn.
      falsePositiveEqualErrorRate = -1.0;
      falseNegativeEqualErrorRate = -1.0;
      equalErrorRateProbabilityThreshold = -1.0;
      fpList = new List<double>();
      fnList = new List<double>();
      precisionList = new List<double>();
      recallList = new List<double>();
      thresholdList = new List<double>();
      logOddsList = new List<double>();
      logOddsTargetList = new List<object>();
      IntArray idx;
      int numSamples = (dataSet != null) ? dataSet.NumSamples : _posteriorProbability.Count;

      if (_posteriorProbability[0].Length == 2) {
        // 2-class version
        DoubleArray x = new DoubleArray(_posteriorProbability.Count);
        for (int i = 0; i < numSamples; ++i) {
          x[i] = (_posteriorProbability[i][1]);              
        }
        // idx maps each sorted position back to its sample index.
        DoubleArray sortedPosterior = x.SortIndex(out idx);

          IArray<object> sortedTargets = new ObjArray(numSamples);
          for (int i = 0; i < numSamples; ++i) {
            sortedTargets[i] = (dataSet != null) ? dataSet.GetTarget(idx[i]) : targetArray[idx[i]];
          }

        IntArray cumTargetCountArray = new IntArray(numSamples);
        IntArray complementCumTargetCountArray = new IntArray(numSamples);   

        int currentTargetCount = 0;
        int currentNonTargetCount = 0;

        int totalTargetCount = 0;
        int totalNonTargetCount = 0;

        // Process the target that is now 0
        if (sortedTargets[0].Equals(_trueSortedTargetNames[0])) {
          ++currentTargetCount;
          ++totalTargetCount;
        }
        else {
          ++currentNonTargetCount;
          ++totalNonTargetCount;            
        }

        complementCumTargetCountArray[0] = currentTargetCount;
        cumTargetCountArray[0] = currentNonTargetCount;

        int count = 1;
        for (int i = 1; i < numSamples; i++) {
            if (sortedTargets[i].Equals(_trueSortedTargetNames[0])) {
            ++currentTargetCount;
            ++totalTargetCount;
          }
          else {
            ++currentNonTargetCount;
            ++totalNonTargetCount;            
          }
          complementCumTargetCountArray[count] = currentTargetCount;           
          cumTargetCountArray[count] = currentNonTargetCount;
          ++count;
        }

        // Compute the error rate and its complement for each threshold
        for (int i = 0; i < numSamples; ++i) {
          // These count the samples above position i: curNonTargetCount is class 1 and
          // curTargetCount is class 0.
          int curNonTargetCount = totalNonTargetCount - cumTargetCountArray[i];
          int curTargetCount = totalTargetCount - complementCumTargetCountArray[i];  

          // Only output different threshold values
          // if this is the last threshold value or
          // the threshold value is different than the next.
          if (i ==  (numSamples - 1) || (sortedPosterior[i] != sortedPosterior[i+1])) {
            double totalCount = (curNonTargetCount + cumTargetCountArray[i] + 1.0e-7);
            // fp is class 0 above the threshold over all class 0. fn is class 1 at or below it
            // over all class 1. precision is class 1 above over everything above, and recall is
            // class 1 above over all class 1. For example, sorted targets [0,0,1,1] at i = 1 give
            // fp 0, fn 0, and precision and recall of nearly 1.
            double fp = curTargetCount / (complementCumTargetCountArray[i] + curTargetCount + 1.0e-7);
            double fn = cumTargetCountArray[i] / totalCount;
            double precision = curNonTargetCount / (curNonTargetCount + curTargetCount + 1.0e-7);
            double recall = curNonTargetCount / totalCount;            

            double threshold;
            // The threshold is the midpoint between this posterior and the next distinct one; the
            // last point uses its own posterior.
            if (i < numSamples - 1) {
              threshold = 0.5*(sortedPosterior[i] + sortedPosterior[i+1]);
            }
            else {
              threshold = sortedPosterior[i];
            }
            thresholdList.Add(threshold);
            // A posterior of exactly 0 or 1 gives infinite log odds.
            logOddsList.Add(Math.Log(sortedPosterior[i]/(1.0 - sortedPosterior[i])));
            logOddsTargetList.Add(sortedTargets[i]);
            fpList.Add(fp);
            fnList.Add(fn);
            precisionList.Add(precision);
            recallList.Add(recall);

            // Found the equal error rate 
            if (fp > fn) {
              falsePositiveEqualErrorRate = fp;
              falseNegativeEqualErrorRate = fn;
              equalErrorRateProbabilityThreshold = threshold;
            }
          } 
        }        
      }
      else {
        // Multiclass version not implemented
        throw new System.ArgumentException("ComputeRocCurve not implemented for multiclass data");
      }
    }


   /// <summary>
   /// Brute-force variant on a fixed grid of thresholds from 0.001 up to below 1 in steps of 0.001.
   /// That is about 999 values, accumulated in floating point, and every sample is scanned for each
   /// threshold.
   /// </summary>
   internal void RocCurveCoreTest(DataSet dataSet, IArray<object> targetArray,
     out double falsePositiveEqualErrorRate,
     out double falseNegativeEqualErrorRate,
     out double equalErrorRateProbabilityThreshold,
     out List<double> fpList,
     out List<double> fnList,
     out List<double> precisionList,
     out List<double> recallList,
     out List<double> thresholdList,
     out List<double> logOddsList,
     out List<object> logOddsTargetList) {
      falsePositiveEqualErrorRate = -1.0;
      falseNegativeEqualErrorRate = -1.0;
      equalErrorRateProbabilityThreshold = -1.0;
      fpList = new List<double>();
      fnList = new List<double>();
      precisionList = new List<double>();
      recallList = new List<double>();
      thresholdList = new List<double>();
      logOddsList = new List<double>();
      logOddsTargetList = new List<object>();

      if (_posteriorProbability[0].Length == 2) {

        // Determine the thresholds
        double incrementVal = 0.001;
        for (double offset = incrementVal; offset < 1.0; offset += incrementVal) {
          thresholdList.Add(offset);
        }

        for (int i=0; i < dataSet.NumSamples; ++i) {
          logOddsList.Add(Math.Log(_posteriorProbability[i][1] / (1.0 - _posteriorProbability[i][1])));
          logOddsTargetList.Add(dataSet.GetTarget(i));
        } 

        foreach (double offset in thresholdList) {
          int fnCount = 0;
          int fpCount = 0;
          int numRightAnswers = 0;
          int numWrongAnswers = 0;

          for (int i = 0; i < dataSet.NumSamples; ++i) {
            object target = dataSet.GetTarget(i);
            // Above the threshold, a match with the second sorted name is right and anything else
            // is a false positive. Below it, numWrongAnswers counts first-name matches, which are
            // correct rejections, and fnCount counts the rest.
            bool x = _posteriorProbability[i][1] > offset; // target == 1
            if (x == true) {
              if (target.Equals(_trueSortedTargetNames[1])) {
                ++numRightAnswers;
              }
              else {
                ++fpCount;
              }
            }
            else {
              if (target.Equals(_trueSortedTargetNames[0])) {
                ++numWrongAnswers;
              }
              else {              
                ++fnCount;
              }
            }
          }
          double totalCount = (numRightAnswers + fnCount + 1.0e-7);
          double fp = fpCount / (numWrongAnswers + fpCount + 1.0e-7);
          double fn = fnCount / totalCount;
          double recall = numRightAnswers / totalCount;
          double precision = numRightAnswers / (numRightAnswers + fpCount + 1.0e-7);

          fpList.Add(fp);
          fnList.Add(fn);
          precisionList.Add(precision);
          recallList.Add(recall);

          // Found the equal error rate 
          if (fp > fn) {
            falsePositiveEqualErrorRate = fp;
            falseNegativeEqualErrorRate = fn;
            equalErrorRateProbabilityThreshold = offset;
          }
        }
      }
      else {
        // Multiclass version not implemented
        throw new System.ArgumentException("ComputeRocCurve not implemented for multiclass data");
      }
    }

 
  // Sorts the targets such that trueSortedTargetNames[0] < trueSortedTargetNames[1] < ... < trueSortedTargetNames[numClasses]
  // Whatever mapping is done in the sorted version needs to be sent to the posteriorProbability matrix.
  // This means that posterierProbability[i][j] is really the same as posterierProbability'[i][k(j)], where
  // the prime denotes the correctly ordered set of probabilities and k(j) is a class mapping.
  public void SetInputTargets(List<object> value) {
      // Targets must be mutually comparable under the default comparer. Both List.Sort and
      // SortedDictionary use it, so the two produce the same order.
      SortedDictionary<object, int> intMap = new SortedDictionary<object, int>();
      _trueSortedTargetNames = new List<object>();
      _targetPermutationArray = new IntArray(value.Count);

      // Create a map from target -> int
     
      int i = 0;
      foreach(object target in value) {
        intMap[target] = i++;
        _trueSortedTargetNames.Add(target);
      }

      // Sort the targets
      _trueSortedTargetNames.Sort();

      // Determine the permutation matrix
      i = 0;
      // SortedDictionary enumerates in ascending key order, so entry i is the original position of
      // the i-th smallest target.
      foreach (int x in intMap.Values) {
        _targetPermutationArray[i++] = x;
      }
    }

    public double ProbabilityThreshold {
      get { return _probabilityThreshold; }
      set { _probabilityThreshold = value; }
    }
  }
}
