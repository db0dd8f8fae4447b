using System;
using System.Drawing;
using System.Windows.Forms;
using Rendavan.Gui.CustomComponents;

namespace Rendavan.Gui.FlowScreens
{
	/// <summary>
	/// A screen that ProgressThread reports to from its worker threads.
	/// </summary>
	public interface ProgressScreen
	{
		/// <summary>
		/// Runs the method on the screen's thread and waits for it.
		/// </summary>
		void InvokeMethod(MethodInvoker invoker);
		void SetStepImage(int step, Step.StepImage image);
		void SetBoldStep(int step, bool bold);
		int OverallProgress { set; }
		int Percentaje { set; }
		Image ProgressImage { set; }
		string InstallingUpdate { set; }
		void SetInstallNumber(int current, int total, int progress);
		void SetPercentaje(int val, string downloaded, string total, string remaining);
		/// <summary>
		/// A cancel was asked while work that cannot be cut short runs.
		/// </summary>
		void Cancel();
	}
}
