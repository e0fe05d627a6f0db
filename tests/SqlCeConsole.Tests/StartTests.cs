/*
 * Starts the console through the test harness and checks two things: that an expired evaluation
 * leaves New, Open, Connect, the tool menu and the New button disabled, and that File New, with
 * its two dialogs answered ahead, creates the database file and shows it in the tree and message
 * list.
 */
using System;
using System.IO;
using System.Windows.Forms;
using Dallerex.DesktopSqlCe;
using Dallerex.SqlCeConsole;
using Xunit;

namespace SqlCeConsole.Tests
{
	public class StartTests
	{
		[Fact]
		public void StartsWithTheLicenceCheckInForce()
		{
			using (Console ui = new Console())
			{
				Assert.EndsWith(" - Evaluation period expired", ui.Form.Text);
				Assert.False(ui.Field<MenuItem>("mnuFileNew").Enabled);
				Assert.False(ui.Field<MenuItem>("mnuFileOpen").Enabled);
				Assert.False(ui.Field<MenuItem>("mnuFileConnect").Enabled);
				Assert.False(ui.Field<MenuItem>("mnuTool").Enabled);
				Assert.False(ui.Field<ToolBarButton>("tbbNew").Enabled);
				Assert.Equal(2, ui.Field<TabControl>("tabGrids").TabPages.Count);
				Assert.Equal(17, ui.Field<ImageList>("imlDB").Images.Count);
			}
		}

		[Fact]
		public void FileNewCreatesTheDatabaseAndShowsItsTree()
		{
			using (Console ui = new Console())
			{
				// The handlers are registered before the menu call so they are in place when it
				// opens the dialogs.
				Console.When("ConnectionForm", Console.Ok);
				Console.When("SelectFileForm", f => { Console.Get<TextBox>(f, "txtFileName").Text = "\\My Documents\\New.sdf"; Console.Ok(f); });
				ui.Menu("mnuFileNew_Click");
				Assert.True(File.Exists(Path.Combine(ui.Root, "My Documents", "New.sdf")));
				Assert.Equal("\\My Documents\\New.sdf", ui.Tree.Nodes[0].Text);
				Assert.Equal("Database created", ui.Messages.Items[0].SubItems[2].Text);
			}
		}
	}
}
