using System;
using System.Data;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Text;
using System.Threading;
using System.Windows.Forms;
using Xunit;

namespace SolveRel.Client.Framework.Initiator.Tests
{
	// Starts the stand-in server from stubs/ on a port of its own, serving the data copied beside the tests.
	public class ServerFixture : IDisposable
	{
		public readonly string Folder = AppDomain.CurrentDomain.BaseDirectory;
		public readonly string Url;
		readonly Process _server;

		public ServerFixture()
		{
			// Binding to port 0 makes the system pick a free port, which is released again for the
			// server to claim.
			TcpListener free = new TcpListener(IPAddress.Loopback, 0);
			free.Start();
			int port = ((IPEndPoint)free.LocalEndpoint).Port;
			free.Stop();
			Url = String.Format("http://localhost:{0}/", port);
			_server = Process.Start(new ProcessStartInfo("mono", String.Format("\"{0}\" {1} \"{2}\"", Path.Combine(Folder, "Server.exe"), Url, Path.Combine(Folder, "data"))) { UseShellExecute = false });
			// Polls up to 100 times at 100 ms, about ten seconds. If the server never listens, the
			// constructor returns anyway and the tests fail on their first request.
			for (int i = 0; i < 100; i++)
			{
				try { new TcpClient("localhost", port).Close(); return; }
				catch (SocketException) { System.Threading.Thread.Sleep(100); }
			}
		}

		public void Dispose()
		{
			_server.Kill();
		}
	}

	public class InitiatorTests : IClassFixture<ServerFixture>
	{
		static readonly string[] Modules = { "Help.txt", "Settings.ini", "CrystalXI.msi" };
		readonly ServerFixture _server;

		public InitiatorTests(ServerFixture server)
		{
			_server = server;
			foreach (string m in Modules)
			{
				// File.Delete does nothing for a missing file, so this also works on a first run.
				File.Delete(Path.Combine(server.Folder, m));
				File.Delete(Path.Combine(server.Folder, m + ".ver"));
			}
		}

		frmUpdater NewUpdater()
		{
			frmUpdater updater = new frmUpdater();
			updater.Token = "test-token";
			updater.wsURL = _server.Url;
			return updater;
		}

		void Install(string fileName, string version)
		{
			// The content "old" makes a later download visible when compared with the data copy.
			// The .ver file records the installed version.
			File.WriteAllText(Path.Combine(_server.Folder, fileName), "old");
			File.WriteAllText(Path.Combine(_server.Folder, fileName + ".ver"), version);
		}

		static object Private(object form, string field)
		{
			return form.GetType().GetField(field, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(form);
		}

		static DialogResult ShowAndDo(Form form, Action whenShown)
		{
			// BeginInvoke queues the action to run after Shown returns, inside the modal loop, so
			// it can close the dialog that ShowDialog is waiting on.
			form.Shown += delegate { form.BeginInvoke(whenShown); };
			return form.ShowDialog();
		}

		[Fact]
		public void LoginUnder_ActivatingAnItemClosesWithItsId_CancelCancels()
		{
			frmSelEntity sel = new frmSelEntity();
			sel.lstEntities.Items.Add(new ListViewItem("Head Office") { Tag = 1 });
			sel.lstEntities.Items.Add(new ListViewItem("Branch North") { Tag = 7 });
			Assert.Equal(DialogResult.OK, ShowAndDo(sel, delegate
			{
				sel.lstEntities.Items[1].Selected = true;
				// Invokes the protected OnItemActivate to raise ItemActivate as a double-click
				// would, with item 1 (Tag 7) selected.
				typeof(ListView).GetMethod("OnItemActivate", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(sel.lstEntities, new object[] { EventArgs.Empty });
			}));
			Assert.Equal(7, sel._selectedEntityID);

			frmSelEntity cancelled = new frmSelEntity();
			Assert.Equal(DialogResult.Cancel, ShowAndDo(cancelled, ((Button)Private(cancelled, "cmdCancel")).PerformClick));
		}

		[Fact]
		public void UpdateCheck_MissingOrOlderFilesRequireUpdate_EqualVersionsDoNot()
		{
			Install("Help.txt", "1.2.0.0");
			Install("Settings.ini", "2.0.0.0");
			frmUpdater updater = NewUpdater();
			DataTable modules = updater.LoadModuleList().Tables[0];
			Assert.True(updater.RequiresUpdate);
			Assert.Equal(new object[] { false, true, true }, new object[] { modules.Rows[0]["RequiresUpdate"], modules.Rows[1]["RequiresUpdate"], modules.Rows[2]["RequiresUpdate"] });

			Install("Settings.ini", "2.0.1.0");
			// With these versions every module counts as current, so the second load must report
			// that no update is needed.
			Install("CrystalXI.msi", "11.0.0.0");
			updater.LoadModuleList();
			Assert.False(updater.RequiresUpdate);
		}

		[Fact]
		public void Download_ShownUnderXvfb_FilesLandAndDialogAnswersOK_CancelStopsIt()
		{
			// Cancel while the first module's answer is held back: once answered, nothing may be replaced.
			frmUpdater cancelled = NewUpdater();
			cancelled.LoadModuleList();
			// This listener holds back the updater's first request: Cancel is pressed while the
			// request waits, and only then is an answer sent.
			TcpListener held = new TcpListener(IPAddress.Loopback, 0);
			held.Start();
			cancelled.wsURL = String.Format("http://localhost:{0}/", ((IPEndPoint)held.LocalEndpoint).Port);
			Assert.Equal(DialogResult.Cancel, ShowAndDo(cancelled, ((Button)Private(cancelled, "cmdCancel")).PerformClick));
			using (Socket answer = held.AcceptSocket())
			{
				answer.Receive(new byte[4096]);
				// A minimal HTTP/1.0 answer with the body "new". The cancelled download thread
				// must finish without writing it to Help.txt.
				answer.Send(Encoding.ASCII.GetBytes("HTTP/1.0 200 OK\r\nContent-Length: 3\r\n\r\nnew"));
			}
			Assert.True(((Thread)Private(cancelled, "_downloadThread")).Join(10000));
			held.Stop();
			Assert.False(File.Exists(Path.Combine(_server.Folder, "Help.txt")));

			frmUpdater updater = NewUpdater();
			updater.LoadModuleList();
			// With no action queued, the dialog must download every module and close with OK by
			// itself.
			Assert.Equal(DialogResult.OK, updater.ShowDialog());
			foreach (string m in Modules)
				Assert.Equal(File.ReadAllText(Path.Combine(_server.Folder, "data", m)), File.ReadAllText(Path.Combine(_server.Folder, m)));
			Assert.Equal("1.2.0.0", File.ReadAllText(Path.Combine(_server.Folder, "Help.txt.ver")).Trim());
			updater = NewUpdater();
			updater.LoadModuleList();
			Assert.False(updater.RequiresUpdate);
		}

		[Fact]
		public void Program_StartedWithToken_DownloadsMissingModulesIntoItsFolder()
		{
			string folder = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"));
			Directory.CreateDirectory(folder);
			// Copies the Initiator executable and the DLLs whose names start with S, so the
			// program runs from a fresh folder.
			foreach (string f in Directory.GetFiles(_server.Folder, "S*.*"))
				if (f.EndsWith(".dll") || f.EndsWith("Initiator.exe"))
					File.Copy(f, Path.Combine(folder, Path.GetFileName(f)));
			File.WriteAllText(Path.Combine(folder, "SolveRel.Client.Framework.Initiator.exe.config"), String.Format("<configuration><appSettings><add key=\"wsURL\" value=\"{0}\" /></appSettings></configuration>", _server.Url));
			// The /token arguments skip the entity picker. The test then expects every module to
			// appear in the working directory.
			Process p = Process.Start(new ProcessStartInfo("mono", "SolveRel.Client.Framework.Initiator.exe /token \"test-token\"") { UseShellExecute = false, WorkingDirectory = folder });
			Assert.True(p.WaitForExit(60000));
			foreach (string m in Modules)
				Assert.True(File.Exists(Path.Combine(folder, m)), m);
			Directory.Delete(folder, true);
		}
	}
}
