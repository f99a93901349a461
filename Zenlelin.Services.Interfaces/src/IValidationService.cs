/*
 * Declares machine and feature checks that return nothing or a bare Task, so no result value
 * reports the outcome.
 */
using System.Threading.Tasks;

namespace Zenlelin.Services.Interfaces
{
    public interface IValidationService
    {
        void ValidateMachineIsActive(string physicalAddress);
        void ValidateIsPDFAssignerFeatureAllowed();
        Task ValidateIsWallFeatureAllowed(bool dateFromWeb = true);
        Task ValidateIsObsFeatureAllowed();
        Task ValidateIsLinkFeatureAllowed();
    }
}
