/*
 * Contract for reading the current license, reloading it, applying a new license file and being
 * told of changes.
 */
namespace Configuration.Licensing
{
    using System;

    public interface ILicenseManager
    {
        LicenseInfo CurrentLicense { get; }

        event EventHandler<EventArgs> LicenseChanged;

        void Refresh();

        void ApplyNewLicense(string newLicenseFilePath);
    }

    public enum LicenseState
    {
        NotFound,
        Corrupted,
        Valid
    }
}
