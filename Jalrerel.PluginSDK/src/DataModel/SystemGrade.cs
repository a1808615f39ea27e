using System;
using System.Collections.Generic;
using System.Linq;
using NETXPF.Library;

namespace Jalrerel.PluginSDK.DataModel
{
    /// <summary>
    /// Describes a groupings of several BenchmarkResults, which may be useful for identifying component strengths of a
    /// system. SystemGrade(0) would be the structure that describes the graphical portion of the grade.
    /// </summary>
    [Serializable]
    public class SystemGrade
    {
        /// <summary>
        /// Name of the grade.
        /// </summary>
        public String Name { get; set; }

        /// <summary>
        /// Description of how the grade is computed, e.g. "Add normalized results of game, 3d and video to compute final grade."
        /// </summary>
        public String Description { get; set; }

        /// <summary>
        /// List of components that will be used to compute the grade. When computing the grade of a component, each
        /// component is normalized by the Normalization member of the struct, then its attached weight is applied and finally the
        /// result into the total sum.
        /// </summary>
        public ObservableCollection<SystemGradeComponent> Components { get; set; }

        /// <summary>
        /// Default constructor.
        /// </summary>
        public SystemGrade()
        {
            Components = new ObservableCollection<SystemGradeComponent>();
        }

        /// <summary>
        /// Logarizes a value to ensure that no component can dominate the grade.
        /// </summary>
        /// <param name="value">Value to logarize.</param>
        /// <returns>Logarized value.</returns>
        private double Logarize(double value)
        {
            // Returns 0 at once for a zero input instead of taking its logarithm.
            if (value == 0) return 0;
            // The inner term is clamped to [0, 1] before squaring, so the result is in [0, 1]. An
            // input of 1 or more gives 1.
            return Math.Pow(Math.Min(Math.Max(((10 + 1.618 * Math.Log(value, 2.6179240000000004)) /
                    10), 0), 1), 2);
        }

        /// <summary>
        /// Determines the component in the baseline with the lowest grade.
        /// </summary>
        /// <param name="b">Baseline to analyze.</param>
        /// <param name="score">Score of the component with the lowest grade.</param>
        /// <returns>Index of the component with the lowest grade.</returns>
        public int ComponentWithLowestGrade(Baseline b, out double score)
        {
            double minGrade = double.MaxValue;
            int minGradeIndex = -1;
            score = 0;

            foreach (SystemGradeComponent component in Components)
            {
                CompositeResult t = b.FindResult(component.ResultID);

                bool foundComponentResult = false;
                // RAMSize (128) is also scored when the baseline has no result for it, using
                // b.TotalPhysicalMemory instead.
                if (t != null || component.ResultID == (int)CompositeResultID.RAMSize)
                {
                    double res = b.TotalPhysicalMemory;
                    if (t != null)
                        res = t.Root.Value;

                    if (Math.Abs(res) > double.Epsilon)
                    {
                        double componentGrade = Logarize(res / component.Normal);

                        // Components weighted 0.010 or less never become the minimum, but they
                        // still count as found.
                        if (component.Weight > 0.010)
                        {
                            if (componentGrade / Logarize(component.Weight) < minGrade)
                            {
                                minGrade = componentGrade / Logarize(component.Weight);
                                // score is on a 0 to 10 scale. The returned value is the
                                // component's ResultID, not its position in Components.
                                score = componentGrade * 10;
                                minGradeIndex = component.ResultID;
                            }
                        }
                        foundComponentResult = true;
                    }
                }
                
                // Any component without a usable, nonzero result makes the whole call return -1
                // with score 0.
                if (!foundComponentResult)
                {
                    score = 0;
                    return (-1);
                }
            }

            return (minGradeIndex);
        }

        /// <summary>
        /// Compute overall grade of a given baseline according to this system grade specification.
        /// </summary>
        /// <param name="b">Baseline to compute the grade for.</param>
        /// <returns>Overall grade of baseline according to this system grade.</returns>
        public double ComputeGrade(Baseline b)
        {
            double totalGrade = 0;
            double totalWeight = 0;
            foreach (SystemGradeComponent component in Components)
            {
                CompositeResult t = b.FindResult(component.ResultID);

                bool foundComponentResult = false;
                if (t != null || component.ResultID == (int)CompositeResultID.RAMSize)
                {
                    double res = b.TotalPhysicalMemory;
                    if (t != null)
                        res = t.Root.Value;

                    if (Math.Abs(res) > double.Epsilon)
                    {
                        double componentGrade = Logarize(res/component.Normal);
                        totalGrade += componentGrade * component.Weight;
                        foundComponentResult = true;
                    }
                }

                // A single missing or zero result makes the whole grade 0.
                if (!foundComponentResult)
                    return (0);

                totalWeight += component.Weight;
            }

            // This is the weighted mean scaled to 10. With weights 2 and 1 and logarized values 1
            // and 0.5, it gives (2 + 0.5) * 10 / 3 = 8.33. With no components it is 0 / 0, which
            // is NaN.
            return (totalGrade * 10 / totalWeight);
        }
    }
}
