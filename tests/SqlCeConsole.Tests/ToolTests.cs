/*
 * Drives the console's tool, message and help commands through the test harness, answering each
 * dialog with a handler registered before the call that opens it. Each test starts its own
 * console, and the licence and window tests start a second one to check that what the first saved
 * is read on the next start.
 */
using System;
using System.Drawing;
using System.IO;
using System.Windows.Forms;
using Dallerex.DesktopSqlCe;
using Dallerex.SqlCeConsole;
using Microsoft.Win32;
using Xunit;

namespace SqlCeConsole.Tests
{
	public class ToolTests
	{
		[Fact]
		public void OptionsSetThePipeTimeout()
		{
			using (Console ui = new Console())
			{
				Console.When("OptionsForm", f => { Console.Get<NumericUpDown>(f, "numTimeout").Value = 5000; Console.Ok(f); });
				ui.Menu("mnuToolOptions_Click");
				Assert.Equal(5000, ui.Field<int>("m_nTimeout"));
			}
		}

		[Fact]
		public void MessagesShowDeviceErrorsAndClear()
		{
			using (Console ui = new Console())
			{
				ui.Open("Shop.sdf");
				// A request the device cannot serve posts its error; the timer shows it.
				Pipe pipe = ui.Field<Pipe>("m_pipe");
				pipe.Write((CommandCode)999);
				ui.Call("timerError_Tick", null, EventArgs.Empty);
				// The newest message is last in the list, so the device error is read from the
				// final item.
				ListViewItem item = ui.Messages.Items[ui.Messages.Items.Count - 1];
				Assert.Contains("request 999", item.SubItems[2].Text);
				Assert.Equal(2, item.ImageIndex);

				int rows = 0;
				// The handler records how many errors the exception dialog lists, which is one for
				// the single failed request.
				Console.When("SqlCeExceptionForm", f => { rows = Console.Get<ListView>(f, "listErrors").Items.Count; Console.Ok(f); });
				item.Selected = true;
				ui.Call("listMsg_DoubleClick", ui.Messages, EventArgs.Empty);
				Assert.Equal(1, rows);

				ui.Menu("mnuClearMessages_Click");
				Assert.Equal(0, ui.Messages.Items.Count);
				// A message is added so the context-menu clear is tested on a non-empty list.
				ui.Field<MessageList>("m_msgList").AddMessage(MessageStatus.Warning, "x", "y");
				ui.Menu("mnuListMsgClear_Click");
				Assert.Equal(0, ui.Messages.Items.Count);
			}
		}

		[Fact]
		public void AboutAndLicenceDialogs()
		{
			using (Console ui = new Console())
			{
				bool about = false;
				Console.When("AboutForm", f => { about = true; Console.Ok(f); });
				ui.Menu("mnuHelpAbout_Click");
				Assert.True(about);

				Console.When("LicenseForm", f =>
				{
					Console.Get<TextBox>(f, "txtUser").Text = "Ann";
					Console.Get<TextBox>(f, "txtKey").Text = "1234-5678";
					Console.Ok(f);
				});
				ui.Menu("mnuHelpLicense_Click");
				// A fresh licence file reads back what the dialog stored, showing the key was
				// saved.
				LicenseFile saved = new LicenseFile();
				Assert.True(saved.IsLoaded);
				Assert.Equal("1234-5678", saved.Key);
			}
			// The next start reads the key, and the check still refuses it.
			using (Console ui = new Console())
			{
				Assert.EndsWith(" - Evaluation period expired", ui.Form.Text);
			}
		}

		[Fact]
		public void WindowPositionAndSizeComeBack()
		{
			Rectangle bounds = new Rectangle(40, 30, 700, 500);
			using (Console ui = new Console())
			{
				ui.Form.Bounds = bounds;
				// Waits until the form reports the new bounds, so the move and resize have taken
				// effect before this console closes and the next start must restore them.
				Console.Pump(() => ui.Form.Bounds == bounds);
			}
			using (Console ui = new Console())
			{
				Assert.Equal(bounds.Size, ui.Form.Size);
				Assert.Equal(bounds.Location, ui.Form.Location);
			}
		}
	
		[Fact]
		public void HelpFileLiesWhereTheConsoleLooksForIt()
		{
			// Help.ShowHelp passes the bare name, found in the folder the console starts from:
			// its build output, which lies as this test's does, under src/SqlCeConsole.
			DirectoryInfo bin = new FileInfo(new Uri(typeof(ToolTests).Assembly.CodeBase).LocalPath).Directory;
			string output = Path.Combine(bin.Parent.Parent.Name, Path.Combine(bin.Parent.Name, bin.Name));
			// From an output folder such as tests/SqlCeConsole.Tests/bin/Debug/net48, five parents
			// up is the folder holding tests and src, and output is bin/Debug/net48, giving
			// src/SqlCeConsole/bin/Debug/net48/SqlCeConsole.chm.
			string chm = Path.Combine(bin.Parent.Parent.Parent.Parent.Parent.FullName, "src", "SqlCeConsole", output, "SqlCeConsole.chm");
			byte[] head = new byte[4];
			using (FileStream fs = File.OpenRead(chm)) fs.Read(head, 0, 4);
			// Compiled help files begin with the ASCII signature ITSF, so the first four bytes
			// show this is a real help file.
			Assert.Equal("ITSF", System.Text.Encoding.ASCII.GetString(head));
		}
	}
}
