/*
 * Base for update processors: ProcessUpdates throws a NullReferenceException for a null array,
 * otherwise passes the array to the subclass's ProcessUpdatesImplementation and returns that
 * result.
 */
namespace Rendavan.Coreq {
	/// <summary>
	/// Common methods for an UpdateProcessor class.
	/// </summary>
	public abstract class AbstractUpdateProcessor {
		protected abstract Rendavan.Beans.Update[] ProcessUpdatesImplementation(Rendavan.Beans.Update[] updates);

		private void ValidateArguments(Rendavan.Beans.Update[] updates) {
			if (updates == null)
				throw new System.NullReferenceException("Updates cannot be null");
		}

		public Rendavan.Beans.Update[] ProcessUpdates(Rendavan.Beans.Update[] updates) {
			this.ValidateArguments(updates);
			return this.ProcessUpdatesImplementation(updates);
		}
	}
}
