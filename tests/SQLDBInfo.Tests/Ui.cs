using System;
using System.Collections;
using System.Reflection;
using System.Windows.Forms;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace BELSATEC.Tools.SQLDBInfo.Tests
{
	/// <summary>
	/// Reaches the program's private controls and handlers, and answers the modal windows that a
	/// handler opens: each answer goes, in turn, to the next modal form that shows.
	/// </summary>
	static class Ui
	{
		public static T Get<T>(object Owner, string Name)
		{
			return (T)Owner.GetType().GetField(Name, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(Owner);
		}

		public static void Click(object Owner, string Handler)
		{
			Owner.GetType().GetMethod(Handler, BindingFlags.NonPublic | BindingFlags.Instance).Invoke(Owner, new object[] { null, EventArgs.Empty });
		}

		public static void Answer(Action Act, params Action<Form>[] Answers)
		{
			int Next = 0;
			ArrayList Answered = new ArrayList();
			Timer Tick = new Timer();
			Tick.Interval = 100;
			Tick.Tick += (s, e) =>
			{
				foreach (Form Shown in new ArrayList(Application.OpenForms))
				{
					if (Shown.Modal && Shown.Visible && !Answered.Contains(Shown) && Next < Answers.Length)
					{
						// Answered after the tick, since a box that the answer opens needs the timer.
						Action<Form> Reply = Answers[Next++];
						Answered.Add(Shown);
						Shown.BeginInvoke((MethodInvoker)(() => Reply(Shown)));
					}
				}
			};
			Tick.Start();
			try { Act(); }
			finally { Tick.Stop(); Tick.Dispose(); }
			Assert.Equal(Answers.Length, Next);
		}
	}
}
