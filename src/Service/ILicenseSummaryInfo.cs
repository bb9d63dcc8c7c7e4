/*
 * Defines a settable contract for a license summary's text, dates, lock data, standalone flag and
 * error message.
 */
using System;

namespace TorroVik.Service
{
    public interface ILicenseSummaryInfo
    {
        string LicenseLine { get; set; }
        string LockCode { get; set; }
        int LockCriteria { get; set; }
        string FeatureName { get; set; }
        bool IsStandAlone { get; set; }
        DateTime DateExp { get; set; }
        DateTime DateBorn { get; set; }
        string ErrorMsg { get; set; }
        /// <summary>
        /// The only member without a setter.
        /// </summary>
        object LicSummaryObj { get; }
    }
}
