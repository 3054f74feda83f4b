using System;
using System.Management;

namespace FenroRex
{
    #region Delegate
    /// <summary>
    /// delegate for showing ballon
    /// </summary>
    public delegate void ShowNotificationBalloon(object sender);

    #endregion

}
