/*
 * Licensing contract: Init runs a check, with dialog and attempt-count flags.
 */
namespace VelvaTo.XD.Interfaces
{
    public interface ILicensing<T>
    {
        void Init(bool showJaldaZoLicenseDialog = true, bool countCheckAttemps = false);
    }
}
