namespace Rendavan.Beans {
    /// <summary>
    /// Where the files of an update are: LOCAL when every installer file is in the repository,
    /// PRELOAD when the install command is already on the machine. Between two updates of the
    /// same version, CleanUpProcess keeps the one with the greater value.
    /// </summary>
    public enum RepositoryTypes {
        UNKNOWN,
        LOCAL,
        PRELOAD
    }
}
