/*
 * Fixed text identifiers, one per GUI screen, all ending in "_TEXT". They are static readonly
 * fields rather than const, so other assemblies read them at run time instead of copying the
 * values in.
 */
namespace Rendavan.Gui.Util
{
	public class ScreenNames	{
		public static readonly string WELCOME = "WELCOME_TEXT";
		public static readonly string SEARCH_PROGRESS = "SEARCHING_FOR_UPDATES_TEXT";
		public static readonly string USER_INFORMATION = "USER_INFORMATION_TEXT";
		public static readonly string PICK_LIST = "PICK_LIST_TEXT";
		public static readonly string REVIEW_UPDATES = "REVIEW_UPDATES_TEXT";
		public static readonly string INSTALL_PROGRESS = "MINI_INSTALLING_TEXT";
		public static readonly string RESULTS = "RESULTS_TEXT";
		public static readonly string UP_TO_DATE = "UP_TO_DATE_TEXT";
		public static readonly string DEFERRED = "INSTALL_DEFERRED_TEXT";
		public static readonly string SCHEDULE_UPDATES = "SCHEDULE_UPDATES_TEXT";
		public static readonly string HISTORY = "HISTORY_TEXT";
		public static readonly string HIDDEN = "RESTORE_HIDDEN_TEXT";
	}
}
