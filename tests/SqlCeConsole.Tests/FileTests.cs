/*
 * Checks opening and closing databases from the File menu: browsing device folders in the file
 * picker, opening a local file chosen through the connection and file dialogs, and disconnecting
 * and exiting. Dialogs are answered by handlers registered with Console.When before the action
 * that shows them.
 */
using System;
using System.IO;
using System.Reflection;
using System.Windows.Forms;
using Dallerex.DesktopSqlCe;
using Dallerex.SqlCeConsole;
using Xunit;

namespace SqlCeConsole.Tests
{
	public class FileTests
	{
		[Fact]
		public void FileOpenListsDeviceFilesAndShowsTables()
		{
			using (Console ui = new Console())
			{
				Directory.CreateDirectory(Path.Combine(ui.Root, "My Documents", "Old"));
				string[] listed = null;
				// Runs when the file picker appears: the first item is taken as the folder to
				// enter, and the names listed after the double-click are kept for the assertion
				// below.
				Console.When("SelectFileForm", f =>
				{
					// Into the folder, as a double-click on it does.
					ListView list = Console.Get<ListView>(f, "listFiles");
					list.Items[0].Selected = true;
					f.GetType().GetMethod("listFiles_DoubleClick", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(f, new object[] { list, EventArgs.Empty });
					listed = new string[list.Items.Count];
					for (int i = 0; i < listed.Length; i++) listed[i] = list.Items[i].Text;
				});
				ui.Open("Shop.sdf", "CREATE TABLE Orders (Id int)", "CREATE TABLE Items (Id int)");
				// Here the list holds the parent entry, then the Old folder, then the database
				// file.
				Assert.Equal(new[] { "..", "Old", "Shop.sdf" }, listed);
				Assert.Equal(2, ui.Tree.Nodes[0].Nodes.Count);
				// Tables appear in name order: Items comes before Orders, though it was created
				// after it.
				Assert.Equal("Items", ui.Tree.Nodes[0].Nodes[0].Text);
				Assert.True(ui.Field<Timer>("timerError").Enabled);
			}
		}

		[Fact]
		public void LocalOpenPresetsTheChosenFile()
		{
			using (Console ui = new Console())
			{
				string local = Path.Combine(ui.Root, "local.sdf");
				using (Pipe pipe = new Pipe())
				{
					// A local pipe creates the database file before the console is asked to open
					// it.
					pipe.OpenLocal();
					Assert.True(new SqlCeDatabase(pipe, local).Create(true));
				}
				Console.When("ConnectionForm", f => { Console.Get<RadioButton>(f, "optLocal").Checked = true; Console.Ok(f); });
				Console.When("DialogForm", f =>
				{
					// The file dialog's own Open button, after the name is typed.
					object dlg = Console.Get<object>(f, "owner");
					Console.Get<ComboBox>(dlg, "fileNameComboBox").Text = local;
					Console.Get<Button>(dlg, "openSaveButton").PerformClick();
				});
				string preset = null;
				Console.When("SelectFileForm", f => { preset = ((SelectFileForm)f).FileName; Console.Ok(f); });
				ui.Menu("mnuFileOpen_Click");
				// The file picked in the open dialog is preset as the file name in the picker that
				// follows.
				Assert.Equal(local, preset);
				Assert.True(ui.Editor.Database.IsOpen);
			}
		}

		[Fact]
		public void DisconnectClearsAndExitCloses()
		{
			using (Console ui = new Console())
			{
				ui.Open("Shop.sdf", "CREATE TABLE Orders (Id int)");
				Pipe pipe = ui.Field<Pipe>("m_pipe");
				// Connect while connected disconnects: the pipe closes and the tree empties.
				ui.Menu("mnuFileConnect_Click");
				Assert.False(pipe.IsOpen);
				Assert.Equal(0, ui.Tree.Nodes.Count);
				ui.Menu("mnuFileExit_Click");
				Console.Pump(() => ui.Form.IsDisposed);
			}
		}
	}
}
