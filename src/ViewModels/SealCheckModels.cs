using System.Collections.Generic;
using SealCheck.data;

namespace SealCheck.ViewModels
{
    public class SessionUser
    {
        public string Usuario { get; set; }
    }

    public class CreatedPkg
    {
        public List<Session> Session { get; set; } = new List<Session>();
        public List<PkgContainer> Container { get; set; } = new List<PkgContainer>();
    }

    /// <summary>
    /// A container of the created package with the seals expected on it.
    /// </summary>
    public class PkgContainer
    {
        public string ContainerNumber { get; set; }
        public string PrimaryNumber { get; set; }
        public List<string> DetSeal { get; set; } = new List<string>();
        public bool Visited { get; set; }
    }

    public class SealedPkg
    {
        public string IdMov { get; set; }
        public string NumNotif { get; set; }
    }

    public class SealedContainer
    {
        public string IdMov { get; set; }
        public string NumNotif { get; set; }
        public string Container { get; set; }
        public string PrimaryNumber { get; set; }
        public string QtyFound { get; set; }
    }

    /// <summary>
    /// openCamera opens a scanner; seal chooses the seal scanner, else the container scanner.
    /// </summary>
    public class CameraOptions
    {
        public bool openCamera { get; set; }
        public bool seal { get; set; }
    }
}
