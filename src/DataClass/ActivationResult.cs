/*
 * Outcome of LicenseManager.ActivateAsync: a success flag, a status, and, for the Loaded status,
 * the activation records the server returned.
 */
using System.Collections.Generic;

namespace ExamCreator.DataClass
{
    public class ActivationResult
    {
        public bool Success { get; set; } = false;


        public enum ResultStatus { None, Invalid, Loaded, Unknown, Activated, Rejected };

        public ResultStatus Status { get; set; }


        public List<ActivationRecord> Items { get; set; } = new List<ActivationRecord>();


        /// <summary>
        /// Always sets Success to false. Passing no list replaces the empty-list default with null,
        /// so Items is null for these results.
        /// </summary>
        public static ActivationResult Create(ResultStatus status, List<ActivationRecord> Items = null)
        {
            return new ActivationResult() { Success = false, Status = status, Items = Items };
        }


        public static ActivationResult CreateActivated()
        {
            return new ActivationResult() { Success = true, Status = ResultStatus.Activated };
        }
    }
}
