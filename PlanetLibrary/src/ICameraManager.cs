/*
 * Contract for a store of Camera objects kept by name: cameras can be created, added, looked up
 * and removed by name, and any registered one can be made active. Two active cameras are tracked
 * separately, one to view from and one for frustum culling, so culling can be watched from another
 * position.
 */
using System;
using System.Linq;

namespace PlanetLibrary
{
    public interface ICameraManager
    {
        #region Manage Cameras
        Camera CreateCamera(string Name);

        void AddCamera(String Name, Camera C);

        void RemoveCamera(string Name);

        Camera GetCamera(string Name);

        /// <summary>Set an existing registerred camera as the active one
        /// </summary>
        void ActivateCamera(string Name);

        /// <summary>Set an existing registerred camera as the active one for frustum culling visualization
        /// </summary>
        void ActivateFrustumCamera(string Name);
        #endregion

        #region Get Active Cameras
        /// <summary>The active camera (positions, corrects for flying, space walking, shuttle and land)
        /// </summary>
        Camera ActiveCamera { get; }

        /// <summary>Position from which to perform frustum culling
        /// Used by the universe to disable culling for debugging purposes
        /// </summary>
        Camera ActiveFrustumCamera { get;  }
        #endregion

    }
}
