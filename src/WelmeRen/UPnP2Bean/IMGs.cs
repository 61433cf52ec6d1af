namespace WelmeRen.UPnP2Bean {
    /// <summary>
    /// Image indexes of the UPnP tree nodes.
    /// </summary>
    public enum IMGs : int {
        GROUP = 0,
        DEVICE = 1,
        SERVICE = 2,
        ACTION = 3,
        STATE = 4
    }
}
