// Stand-in for XNA Framework 3.1: the gamer services exceptions: no services, a guide screen already open, a profile without the privilege.
using System;

namespace Microsoft.Xna.Framework.GamerServices
{
    public class GamerServicesNotAvailableException : Exception
    {
        public GamerServicesNotAvailableException()
        {
        }
    }

    public class GuideAlreadyVisibleException : Exception
    {
        public GuideAlreadyVisibleException()
        {
        }
    }

    /// <summary>Thrown when no profile is signed in, or the profile may not do what was asked.</summary>
    public class GamerPrivilegeException : Exception
    {
        public GamerPrivilegeException()
        {
        }

        public GamerPrivilegeException(string message)
            : base(message)
        {
        }
    }
}
