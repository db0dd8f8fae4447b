namespace Rendavan.Beans {
    /// <summary>
    /// The state of an update from the repository search through installation; DataBase keeps
    /// updates by these states in updates.ser.
    /// </summary>
    public enum UpdateStatus {
        CANDIDATE,
        ID_CREATED,
        PICK_LIST,
        TO_INSTALL,
        INSTALL_PENDING,
        INSTALL_AFTER_REBOOT,
        INSTALL_SUCCESSFUL,
        INSTALL_FAILED,
        INSTALL_PAUSE_CANCEL,
        DOWNLOAD_FAILED,
        EXPIRED,
        NOT_SUPPORTED
    }
}
