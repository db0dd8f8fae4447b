/*
 * Carries data between the processes of one task: each process reads UpdateRequest and fills
 * UpdateResponse, and Task.Start turns each response into the next request.
 */
using System.Collections;

namespace Rendavan.Engine
{
	public class Session
	{
		private IList updateRequest;
		private IList updateResponse;

        /// <summary>
        /// A new session starts at APPLICABILITY, the zero value; InstallUpdatesTask sets
        /// INSTALLATION.
        /// </summary>
        public enum State {
			APPLICABILITY = 0,
			INSTALLATION = 1,
			VIEW_README = 2,
			VIEW_LICENSE = 3
		}

        public Session()
		{
				
		}
		
		public IList UpdateRequest
		{
			get { return updateRequest; }
			set { updateRequest = value; }
		}
		
		public IList UpdateResponse
		{
			get { return updateResponse; }
			set { updateResponse = value; }
		}
		
		private State state;

		public State SessionState {
			get { return state; }
			set { state = value; }
		}

	}
}
