/*
 * Drives the console's main window in tests, on a throwaway device folder and config folder under
 * Root. A static timer, made once per process, looks at the open forms every 50 ms and answers the
 * first visible modal dialog whose type name matches an answer queued by When. Tests therefore
 * queue answers before calling a menu handler through Menu or Call, since the handler waits in the
 * dialog until the timer answers it. Pump runs the message loop so the form can go on, and Get,
 * Field and Call reach the form's non-public fields and handlers by reflection.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Windows.Forms;
using Dallerex.DesktopSqlCe;
using Dallerex.SqlCeConsole;
using Xunit;

// The device folder and the forms are process-wide: tests run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace SqlCeConsole.Tests
{
	// The console as a user has it: the main window shown on a fresh device folder, its menu
	// handlers called as the menus call them, and modal dialogs answered as a user would.
	public class Console : IDisposable
	{
		public readonly string Root = Path.Combine(Path.GetTempPath(), "sqlce-ui-" + Guid.NewGuid().ToString("N"));
		public readonly MainForm Form;
		/// <summary>
		/// Static because the static timer reads it; cleared per console so a failed test's
		/// leftover answers cannot reach the next test's dialogs.
		/// </summary>
		static readonly List<KeyValuePair<string, Action<Form>>> s_answers = new List<KeyValuePair<string, Action<Form>>>();
		/// <summary>
		/// Never stopped: later consoles share it, and it ticks inside any message loop, a dialog's
		/// own included.
		/// </summary>
		static Timer s_timer;

		public Console()
		{
			Directory.CreateDirectory(Path.Combine(Root, "My Documents"));
			Environment.SetEnvironmentVariable("SQLCE_DEVICE_ROOT", Root);
			// Keeps the config folder inside Root, which Dispose deletes.
			Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", Path.Combine(Root, "config"));
			s_answers.Clear();
			if (s_timer == null)
			{
				s_timer = new Timer();
				s_timer.Interval = 50;
				s_timer.Tick += Answer;
				s_timer.Start();
			}
			Form = new MainForm();
			Form.Show();
			// Show returns before the window exists; pumping lets the handle be made.
			Pump(() => Form.IsHandleCreated);
		}

		public void Dispose()
		{
			if (!Form.IsDisposed) Form.Close();
			// Lets the close be processed before the device folder is deleted.
			Pump(50);
			Directory.Delete(Root, true);
		}

		// Answers the next dialog of that type when it shows.
		public static void When(string formType, Action<Form> fill)
		{
			s_answers.Add(new KeyValuePair<string, Action<Form>>(formType, fill));
		}

		static DateTime s_unanswered = DateTime.MaxValue;

		static void Answer(object sender, EventArgs e)
		{
			foreach (Form f in Application.OpenForms)
			{
				if (!f.Visible || !f.Modal) continue;
				// FindIndex takes the first match, so two answers for one type are used in the
				// order When queued them.
				int i = s_answers.FindIndex(a => a.Key == f.GetType().Name);
				if (i >= 0)
				{
					Action<Form> fill = s_answers[i].Value;
					s_answers.RemoveAt(i);
					s_unanswered = DateTime.MaxValue;
					fill(f);
					return;
				}
				// A dialog that no test answers is cancelled after a while, so a test fails
				// rather than hangs.
				if (s_unanswered == DateTime.MaxValue) s_unanswered = DateTime.Now;
				else if ((DateTime.Now - s_unanswered).TotalSeconds > 10)
				{
					s_unanswered = DateTime.MaxValue;
					f.DialogResult = DialogResult.Cancel;
				}
				// Only the first visible modal form is handled per tick.
				return;
			}
		}

		public static void Ok(Form f)
		{
			Button ok = Get<Button>(f, "btnOK");
			ok.PerformClick();
			// If the click left the form's result unset, the button's own result is copied so the
			// dialog still closes with it.
			if (f.DialogResult == DialogResult.None && ok.DialogResult != DialogResult.None) f.DialogResult = ok.DialogResult;
		}

		public static void Pump(Func<bool> until)
		{
			DateTime end = DateTime.Now.AddSeconds(20);
			while (!until())
			{
				// Fails the test instead of looping for ever.
				Assert.True(DateTime.Now < end, "timed out");
				Application.DoEvents();
				System.Threading.Thread.Sleep(10);
			}
		}

		public static void Pump(int ms)
		{
			DateTime end = DateTime.Now.AddMilliseconds(ms);
			while (DateTime.Now < end) { Application.DoEvents(); System.Threading.Thread.Sleep(10); }
		}

		public static T Get<T>(object o, string name)
		{
			// Base types are walked because GetField does not return a base class's private
			// fields.
			for (Type t = o.GetType(); t != null; t = t.BaseType)
			{
				FieldInfo f = t.GetField(name, BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public);
				if (f != null) return (T)f.GetValue(o);
			}
			throw new MissingFieldException(o.GetType().Name, name);
		}

		public object Call(string method, params object[] args)
		{
			// Invoke wraps anything the handler throws in a TargetInvocationException.
			return typeof(MainForm).GetMethod(method, BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public).Invoke(Form, args);
		}

		// A menu item's handler, as the menu calls it.
		public void Menu(string handler)
		{
			Call(handler, null, EventArgs.Empty);
		}

		public T Field<T>(string name) { return Get<T>(Form, name); }
		public TreeView Tree { get { return Field<TreeView>("treeDB"); } }
		public DbEditor Editor { get { return Field<DbEditor>("m_editor"); } }
		public ListView Messages { get { return Field<ListView>("listMsg"); } }

		public TreeNode Node(params string[] path)
		{
			// Paths start below the root node; with duplicate texts the last match wins.
			TreeNodeCollection nodes = Tree.Nodes[0].Nodes;
			TreeNode node = null;
			foreach (string p in path)
			{
				node = null;
				foreach (TreeNode n in nodes) if (n.Text == p) node = n;
				Assert.True(node != null, "no tree node " + p);
				nodes = node.Nodes;
			}
			return node;
		}

		public void Select(TreeNode node)
		{
			Tree.SelectedNode = node;
			Pump(() => Editor.SelectedNode == node);
		}

		// File > Open over RAPI on a device database that the library made.
		public void Open(string file, params string[] sql)
		{
			// The file is made and closed over its own pipe before the console opens it.
			using (Pipe pipe = new Pipe())
			{
				pipe.OpenRAPI();
				SqlCeDatabase db = new SqlCeDatabase(pipe, "\\My Documents\\" + file);
				Assert.True(db.Create(true));
				foreach (string s in sql) new SqlCeCmd(db, s).Execute();
				db.Close();
			}
			When("ConnectionForm", Ok);
			When("SelectFileForm", f => { Get<TextBox>(f, "txtFolder").Text = "\\My Documents"; Get<TextBox>(f, "txtFileName").Text = file; Ok(f); });
			Menu("mnuFileOpen_Click");
			Assert.True(Editor.Database.IsOpen);
		}

		public void Run(string sql)
		{
			new SqlCeCmd(Editor.Database, sql).Execute();
		}

		public object Scalar(string sql)
		{
			return new SqlCeCommand(sql, new SqlCeConnection(Editor.Database)).ExecuteScalar();
		}
	}
}
