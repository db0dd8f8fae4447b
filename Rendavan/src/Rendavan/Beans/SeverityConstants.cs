namespace Rendavan.Beans {
    /// <summary>
    /// The values of a package severity (Package.Severity.Type).
    /// </summary>
    public sealed class SeverityConstants {
        private SeverityConstants() {
        }

        public enum Type {
            CRITICAL = 1,
            RECOMMENDED = 2,
            OPTIONAL = 3
        }
    }
}
