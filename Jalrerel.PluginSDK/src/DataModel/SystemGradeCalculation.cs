using System;

namespace Jalrerel.PluginSDK.DataModel
{
    /// <summary>
    /// Result of performing a system grade calculation on a given baseline. Filling this object correctly allows report renderers
    /// to properly represent the cost and details of a system by its score in a particular system grade.
    /// </summary>
    [Serializable]
    public class SystemGradeCalculation
    {
        /// <summary>
        /// Guid of baseline that was analyzed.
        /// </summary>
        public String BaselineGUID { get; set; }
        
        /// <summary>
        /// Name of baseline that was analyzed.
        /// </summary>
        public String BaselineName { get; set; }

        /// <summary>
        /// Name of system grade performed.
        /// </summary>
        public String GradeName { get; set; }

        /// <summary>
        /// Description of the grade.
        /// </summary>
        public String GradeDescription { get; set; }

        /// <summary>
        /// Total grade of baseline. Grade lies between 0 and 10 or 0 and 5.
        /// </summary>
        public double SystemGrade { get; set; }

        /// <summary>
        /// Index of the component with the lowest grade in grade calculation. This index is (0, 1, ... | x=result ID).
        /// </summary>
        public int ComponentWithLowestGrade { get; set; }

        /// <summary>
        /// Grade of the component with the lowest grade.
        /// </summary>
        public double LowestComponentGrade { get; set; }
    }
}
