/*
 * Finds which server-listed modules are missing or outdated in the application folder, then
 * downloads them on a background thread. A second thread polls the shared progress fields and
 * marshals them onto the form. LoadModuleList flags each row by comparing the server's FileVersion
 * with the local file's version resource or its .ver side file. When the form loads it starts
 * DoDownload, which streams each flagged file into curdown.tmp, moves it over the target, and may
 * relaunch the program or run an installer. Every exit sets _closeReason and _closeRequested, and
 * the poller then closes the form with that result.
 */
using System;
using System.Drawing;
using System.ComponentModel;
using System.Windows.Forms;
using System.Data;
using System.Net;
using System.IO;
using System.Text;
using System.Threading;
using System.Diagnostics;
using SolveRel.Client.Framework.Initiator.WSDGDocs;

namespace SolveRel.Client.Framework.Initiator
{
	public class frmUpdater : System.Windows.Forms.Form
	{
		private System.Windows.Forms.GroupBox groupBox1;
		private System.Windows.Forms.Label lblDescription;
		private System.Windows.Forms.Label lblTitle;
		private System.Windows.Forms.Label lblTotalCaption;
		private System.Windows.Forms.Label lblCurrentCaption;
		private System.Windows.Forms.ProgressBar prgTotal;
		private System.Windows.Forms.ProgressBar prgCurrent;
		private System.Windows.Forms.Label lblTotals;
		private System.Windows.Forms.Label lblCurrent;
		private System.Windows.Forms.Button cmdCancel;
		private System.ComponentModel.Container components = null;
		public frmUpdater()
		{
			InitializeComponent();

		}
		protected override void Dispose( bool disposing )
		{
			if( disposing )
			{
				if (components != null) 
				{
					components.Dispose();
				}
			}
			base.Dispose( disposing );
		}
		private void InitializeComponent()
		{
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(frmUpdater));
            this.lblTitle = new System.Windows.Forms.Label();
            this.groupBox1 = new System.Windows.Forms.GroupBox();
            this.lblTotals = new System.Windows.Forms.Label();
            this.lblTotalCaption = new System.Windows.Forms.Label();
            this.lblCurrentCaption = new System.Windows.Forms.Label();
            this.prgTotal = new System.Windows.Forms.ProgressBar();
            this.prgCurrent = new System.Windows.Forms.ProgressBar();
            this.lblDescription = new System.Windows.Forms.Label();
            this.lblCurrent = new System.Windows.Forms.Label();
            this.cmdCancel = new System.Windows.Forms.Button();
            this.groupBox1.SuspendLayout();
            this.SuspendLayout();
            // 
            // lblTitle
            // 
            this.lblTitle.Font = new System.Drawing.Font("Microsoft Sans Serif", 12F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.lblTitle.Location = new System.Drawing.Point(8, 8);
            this.lblTitle.Name = "lblTitle";
            this.lblTitle.Size = new System.Drawing.Size(492, 24);
            this.lblTitle.TabIndex = 4;
            this.lblTitle.Text = "Downloading My FenmeBex Assemblies";
            // 
            // groupBox1
            // 
            this.groupBox1.Controls.Add(this.lblTotals);
            this.groupBox1.Controls.Add(this.lblTotalCaption);
            this.groupBox1.Controls.Add(this.lblCurrentCaption);
            this.groupBox1.Controls.Add(this.prgTotal);
            this.groupBox1.Controls.Add(this.prgCurrent);
            this.groupBox1.Controls.Add(this.lblDescription);
            this.groupBox1.Controls.Add(this.lblCurrent);
            this.groupBox1.Location = new System.Drawing.Point(8, 36);
            this.groupBox1.Name = "groupBox1";
            this.groupBox1.Size = new System.Drawing.Size(492, 128);
            this.groupBox1.TabIndex = 5;
            this.groupBox1.TabStop = false;
            this.groupBox1.Text = "Download Details";
            // 
            // lblTotals
            // 
            this.lblTotals.Location = new System.Drawing.Point(340, 48);
            this.lblTotals.Name = "lblTotals";
            this.lblTotals.Size = new System.Drawing.Size(144, 16);
            this.lblTotals.TabIndex = 9;
            this.lblTotals.Text = "4000K/4000K";
            // 
            // lblTotalCaption
            // 
            this.lblTotalCaption.Location = new System.Drawing.Point(8, 48);
            this.lblTotalCaption.Name = "lblTotalCaption";
            this.lblTotalCaption.Size = new System.Drawing.Size(88, 16);
            this.lblTotalCaption.TabIndex = 8;
            this.lblTotalCaption.Text = "Total:";
            // 
            // lblCurrentCaption
            // 
            this.lblCurrentCaption.Location = new System.Drawing.Point(8, 24);
            this.lblCurrentCaption.Name = "lblCurrentCaption";
            this.lblCurrentCaption.Size = new System.Drawing.Size(88, 16);
            this.lblCurrentCaption.TabIndex = 7;
            this.lblCurrentCaption.Text = "Current:";
            // 
            // prgTotal
            // 
            this.prgTotal.Location = new System.Drawing.Point(100, 44);
            this.prgTotal.Name = "prgTotal";
            this.prgTotal.Size = new System.Drawing.Size(236, 20);
            this.prgTotal.TabIndex = 6;
            this.prgTotal.Text = "[Formatted]";
            // 
            // prgCurrent
            // 
            this.prgCurrent.Location = new System.Drawing.Point(100, 20);
            this.prgCurrent.Name = "prgCurrent";
            this.prgCurrent.Size = new System.Drawing.Size(236, 20);
            this.prgCurrent.TabIndex = 5;
            this.prgCurrent.Text = "[Formatted]";
            // 
            // lblDescription
            // 
            this.lblDescription.Location = new System.Drawing.Point(8, 72);
            this.lblDescription.Name = "lblDescription";
            this.lblDescription.Size = new System.Drawing.Size(480, 48);
            this.lblDescription.TabIndex = 4;
            this.lblDescription.Text = "Description";
            // 
            // lblCurrent
            // 
            this.lblCurrent.Location = new System.Drawing.Point(340, 24);
            this.lblCurrent.Name = "lblCurrent";
            this.lblCurrent.Size = new System.Drawing.Size(144, 16);
            this.lblCurrent.TabIndex = 3;
            this.lblCurrent.Text = "4000K/4000K";
            // 
            // cmdCancel
            // 
            this.cmdCancel.Location = new System.Drawing.Point(420, 172);
            this.cmdCancel.Name = "cmdCancel";
            this.cmdCancel.Size = new System.Drawing.Size(75, 23);
            this.cmdCancel.TabIndex = 6;
            this.cmdCancel.Text = "Cancel";
            this.cmdCancel.Click += new System.EventHandler(this.cmdCancel_Click);
            // 
            // frmUpdater
            // 
            this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
            this.ClientSize = new System.Drawing.Size(506, 204);
            this.Controls.Add(this.cmdCancel);
            this.Controls.Add(this.groupBox1);
            this.Controls.Add(this.lblTitle);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedSingle;
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "frmUpdater";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.Text = "My FenmeBex Updater";
            this.Activated += new System.EventHandler(this.frmUpdater_Activated);
            this.Load += new System.EventHandler(this.frmUpdater_Load);
            this.Closed += new System.EventHandler(this.frmUpdater_Closed);
            this.groupBox1.ResumeLayout(false);
            this.ResumeLayout(false);

		}

		#region Public properties
		/// <summary>
		/// When true, replacing the initiator executable only shows a message instead of
		/// relaunching it; either way the form closes with Retry.
		/// </summary>
		public bool AutoUpdateMode 
		{
			get{return _autoUpdateMode;}
			set{_autoUpdateMode = value;}
		}

		/// <summary>
		/// Sent with every web service call and passed to a relaunched initiator as /token.
		/// </summary>
		public string Token 
		{
			get{return _token;}
			set{_token = value;}
		}
		/// <summary>
		/// Joined directly with relative paths such as SolveRel/Framework/docs.asmx, so it must end
		/// with a slash.
		/// </summary>
		public string wsURL
		{
			get{return _wsURL;}
			set{_wsURL = value;}
		}

		#endregion
		#region Private variables
		private string _token;
		private string _wsURL;
		/// <summary>
		/// Stops the read loop and the polling loop, and tells DoVisualUpdates to close the form
		/// with _closeReason.
		/// </summary>
		private bool _closeRequested;
		private bool _autoUpdateMode;
		private Thread _downloadThread;
		/// <summary>
		/// OK on success; Cancel on error or user cancel; Yes after swapping the running
		/// executable; Retry after updating the initiator.
		/// </summary>
		private DialogResult _closeReason = DialogResult.OK;
		private Docs _wsDocs = new Docs();

		private delegate void DoVisualUpdatesDelegate();
		private delegate void RefreshInfoDelegate();
		#endregion
		private void frmUpdater_Activated(object sender, System.EventArgs e)
		{
            
		}
		/// <summary>
		/// Each row gets RequiresUpdate true when the file is missing, when the server version is
		/// higher, or when the comparison throws. _requiresUpdate becomes true if any row needs it.
		/// A FileName that resolves outside the application folder throws out of this method,
		/// because GetModulePath runs before the try.
		/// </summary>
		public DataSet LoadModuleList()
		{
			_wsDocs.Url = String.Format("{0}SolveRel/Framework/docs.asmx",_wsURL);
			_dsModuleList = _wsDocs.OpenDocument(_token,"ModuleInstallList",null,null,true);
			_dsModuleList.Tables[0].Columns.Add(new DataColumn("RequiresUpdate",typeof(bool)));
			_requiresUpdate = false;

			foreach(DataRow r in _dsModuleList.Tables[0].Rows)
			{
				string fileName = GetModulePath(GetCurrentFolder(), (string)r["FileName"]);
				r["RequiresUpdate"] = false;
				if (File.Exists(fileName))
				{
					try 
					{
						// Version compares one component at a time, so 1.2.10 counts as newer than
						// 1.2.9, which a string compare would get wrong.
						Version availableVersion = new Version((string)r["FileVersion"]);
						Version currentVersion = null;
						try 
						{
							// A file without a version resource gives a null or unparsable
							// FileVersion. The swallowed exception leaves currentVersion null, so
							// the .ver side file is read instead.
							currentVersion = new Version(FileVersionInfo.GetVersionInfo(fileName).FileVersion);
						} 
						catch {}

						if (currentVersion == null)
						{
							// DoDownload writes the .ver file for files that have no version
							// resource. If it is missing, the exception reaches the outer catch
							// and forces a re-download.
							StreamReader sr = new StreamReader(String.Format("{0}.ver",fileName));
							string currentVersionString = sr.ReadLine();
							sr.Close();
							currentVersion = new Version(currentVersionString);
						}
						
						if (availableVersion > currentVersion) 
						{
							r["RequiresUpdate"] = true;
							_requiresUpdate = true;
						}
					}
					catch 
					{
						MessageBox.Show("An error occured wheil checking the version of the file: " + (string)r["FileName"] + ".  Forcing a re-download of this file.");
						r["RequiresUpdate"] = true;
						_requiresUpdate = true;
					}
				}
				else
				{
					r["RequiresUpdate"] = true;
					_requiresUpdate = true;
				}
			}
			return _dsModuleList;
		}
		/// <summary>
		/// Only meaningful after LoadModuleList has run.
		/// </summary>
		public bool RequiresUpdate
		{
			get{return _requiresUpdate;}
		}
		private string GetInterfaceList(string FileName)
		{
			System.Reflection.Assembly a = System.Reflection.Assembly.LoadFile(FileName);
			Type[] t = a.GetType().GetInterfaces();
			StringBuilder sb = new StringBuilder();
			foreach(Type t1 in t)
			{
				if (sb.Length == 0)
					sb.Append(t1.AssemblyQualifiedName);
				else
					sb.Append("," + t1.AssemblyQualifiedName);
			}
			return sb.ToString();
		}
		/// <summary>
		/// Runs on _downloadThread. Cancel, errors and restarts all end by setting _closeRequested
		/// rather than closing the form from this thread.
		/// </summary>
		private void DoDownload()
		{
			bool useAlternateMethod = false;
			FileStream fs = null;
			try 
			{
				// The poller starts first so the Initializing text and any later state still reach
				// the form.
				Thread t = new Thread(new ThreadStart(DoVisualUpdatesThread));
				t.SetApartmentState(ApartmentState.STA);
				t.IsBackground = true;
				t.Start();
				_currentDescription = "Initializing...";

				// A caller may already have run LoadModuleList to check RequiresUpdate; otherwise
				// the list is fetched here.
				if (_dsModuleList == null)
					this.LoadModuleList();
				string currentFolder = GetCurrentFolder();
				_totalDownloadSize = 0;
				foreach(DataRow r in _dsModuleList.Tables[0].Rows)
				{
					if ((bool)r["RequiresUpdate"])
					{
						// Only flagged rows count. FileSize must be an Int32 column, or the
						// unboxing cast throws into the outer catch.
						_totalDownloadSize += (Int32)r["FileSize"];
					}
				}
				try 
				{
					// One 64 KB buffer is reused for every file.
					byte[] buffer = new byte[65536];
					foreach (DataRow r in _dsModuleList.Tables[0].Rows)
					{
						if ((bool)r["RequiresUpdate"])
						{
							_currentDescription = (string)r["Description"];
							string targetPath = GetModulePath(currentFolder, (string)r["FileName"]);
							_currentDownloaded = 0;
							_currentDownloadSize = -1;
							WebRequest req=null;
							WebResponse wr=null;
							try 
							{
	                            // The installer entry is fetched from the site root instead of the
	                            // module download page.
	                            if (Convert.ToString(r["FileName"]) == "CrystalXI.msi")
	                                req = WebRequest.Create(String.Format("{0}crystalxi.msi", _wsURL));
	                            else
	                            {
	                                req = WebRequest.Create(String.Format("{0}SolveRel/Framework/DownloadModule.aspx?ModuleName={1}", _wsURL, System.Web.HttpUtility.UrlEncode((string)r["ModuleName"])));
	                            }
								wr = req.GetResponse();
							}
							catch 
							{
								// Answering No deletes the row and skips it; the finally block's
								// AcceptChanges commits that deletion. Answering Yes fetches the
								// bytes through the GetModuleFile document instead.
								if (MessageBox.Show(String.Format("Could not download a required component from: {0}SolveRel/Framework/DownloadModule.aspx?ModuleName={1}",_wsURL,System.Web.HttpUtility.UrlEncode((string)r["ModuleName"])) + "\r\n\r\nWould you like to try and download these files using another method?","Error Download File",MessageBoxButtons.YesNo) == DialogResult.No) 
								{
									r.BeginEdit();
									r.Delete();
									r.EndEdit();
									continue;
								}
								else
									useAlternateMethod = true;
							}

							BufferedStream	bs=null;
							fs=null;
							if (!useAlternateMethod)
							{
								// The running total is corrected by the difference. For example, a
								// row saying 100000 bytes with a 102400-byte response raises the
								// total by 2400.
								if (wr.ContentLength != (Int32)r["FileSize"])
								{
									_totalDownloadSize += wr.ContentLength - (Int32)r["FileSize"];
								}
								bs = new BufferedStream(wr.GetResponseStream());
								_currentDownloadSize = wr.ContentLength;

							}
							// Retries until the temp file opens or the user cancels. A leftover
							// curdown.tmp and the executable's .tmp copy from an earlier swap are
							// deleted first.
							while (true)
							{
								try 
								{
									if (File.Exists(currentFolder + "curdown.tmp"))
										File.Delete(currentFolder + "curdown.tmp");
									if (File.Exists(Application.ExecutablePath + ".tmp"))
										File.Delete(Application.ExecutablePath + ".tmp");
									fs = File.OpenWrite(currentFolder + "curdown.tmp");
									break;
								}
								catch
								{
									if (!AskFileInUse("Could not open temporary file: " + currentFolder + "curdown.tmp"))
									{
										_closeReason = DialogResult.Cancel;
										_closeRequested = true;
										return;
									}
								}
							}
							if (!useAlternateMethod)
							{
								Int32 thisCount=0;
								while(true) 
								{
									thisCount=bs.Read(buffer,0,buffer.Length);
									// Checking _closeRequested after each block lets closing the
									// form stop the transfer within one 64 KB read.
									if ( thisCount == 0 || _closeRequested )
										break; // got all the data return, or cancelled
									_currentDownloaded += thisCount;
									_totalDownloaded += thisCount;

									fs.Write(buffer,0,thisCount);
								}
								wr.Close();
							}
							else
							{
								// The whole file arrives as one byte array in the first row's
								// FileData, so no progress is shown for it.
								DataSet dsFile = _wsDocs.OpenDocument(_token,"GetModuleFile",new String[]{"@ModuleName"},new object[]{r["ModuleName"]},true);
								fs.Write((byte[]) dsFile.Tables[0].Rows[0]["FileData"],0,((byte[])dsFile.Tables[0].Rows[0]["FileData"]).Length);
							}
							fs.Flush();
							fs.Close();
							if (_closeRequested)
								return; // cancelled: leave the module as it was

							_currentDescription = "Updating downloaded file...";
							// Replacing the target fails while the file is locked. The loop
							// retries until it succeeds or the user cancels.
							while (true)
							{
								try 
								{
									if (File.Exists(targetPath))
										File.Delete(targetPath);
									File.Move(currentFolder + "curdown.tmp",targetPath);
									break;
								}
								catch
								{
									// The running executable cannot be deleted but can be renamed.
									// It is moved aside to .tmp, which a later download deletes,
									// the new file takes its name, and a fresh instance is
									// started.
									if (Path.GetFileName(Application.ExecutablePath).ToUpper() == Convert.ToString(r["FileName"]).ToUpper())
									{
										MessageBox.Show(this,"To complete this update you must re-login, this window will close and automatically bring up the login window again.");
										File.Move(Application.ExecutablePath,Application.ExecutablePath + ".tmp");
										File.Move(currentFolder + "curdown.tmp",targetPath);
										Process p = new Process();
										p.StartInfo.WorkingDirectory = Path.GetDirectoryName(Application.ExecutablePath);
										p.StartInfo.FileName = Path.GetFileName(Application.ExecutablePath);
										p.Start();
										_closeReason = DialogResult.Yes;
										_closeRequested = true;
										return;
									}
									else
									{
										if (!AskFileInUse("Could not update file: " + currentFolder + (string)r["FileName"]))
										{
											_closeReason = DialogResult.Cancel;
											_closeRequested = true;
											return;
										}
									}
								}
							}

							// Files without a version resource get a .ver file holding the server
							// version, which LoadModuleList reads on the next check.
							string version = "";
							try 
							{
								version = FileVersionInfo.GetVersionInfo(targetPath).FileVersion;
							}
							catch {}
							if (version == null || version == "")
							{
								File.Delete(targetPath + ".ver");
								StreamWriter sw = new StreamWriter(targetPath + ".ver");
								sw.WriteLine("{0}",r["FileVersion"]);
								sw.Close();
							}

							// Updating the initiator ends the download with Retry. Later rows are
							// left untouched for the next run.
							if ((string)r["FileName"] == "SolveRel.Client.Framework.Initiator.exe")
							{
								if (!_autoUpdateMode)
								{
									Process p = new Process();
									p.StartInfo.FileName = currentFolder + "SolveRel.Client.Framework.Initiator.exe";
									p.StartInfo.Arguments = "/token \"" + _token + "\"";
									p.Start();
									_closeReason = DialogResult.Retry;
									_closeRequested = true;
								}
								else
								{
									MessageBox.Show("This program will shutdown, please re-login to complete the update.");
									_closeReason = DialogResult.Retry;
									_closeRequested = true;
								}
								return;
								

							}
	                        else if (Convert.ToString(r["FileName"]) == "CrystalXI.msi")
	                        {
	                            // Waiting for the passive install keeps the next download from
	                            // starting while it runs.
	                            Process p = new Process();
	                            p.StartInfo.WorkingDirectory = currentFolder;
	                            p.StartInfo.FileName = "msiexec.exe";
	                            p.StartInfo.Arguments = "/passive /i CrystalXI.msi";
	                            p.Start();
	                            p.WaitForExit();
	                        }
						}
					}
				} 
				catch (Exception ex)
				{
					// Releases curdown.tmp so the next attempt can delete it.
					if (fs != null)
						fs.Close();
					MessageBox.Show(ex.ToString());
					_closeReason = DialogResult.Cancel;
					_closeRequested = true;
					return;
				}
				finally 
				{
					// A poller that is sleeping, not Running, is not aborted; it exits once it
					// sees _closeRequested.
					_dsModuleList.AcceptChanges();
					if (t.ThreadState == System.Threading.ThreadState.Running)
						t.Abort();
				}
				_closeReason = DialogResult.OK;
				_closeRequested = true;
			}
			catch (Exception ex)
			{
				MessageBox.Show("Do Download: " + ex.ToString());
				_closeReason = DialogResult.Cancel;
				_closeRequested = true;
			}

		}
		/// <summary>
		/// Refreshes every 250 ms until a close is requested, then makes one last call so
		/// DoVisualUpdates closes the form.
		/// </summary>
		private void DoVisualUpdatesThread()
		{
			try 
			{
				while (!_closeRequested)
				{
					DoVisualUpdates();
					System.Threading.Thread.Sleep(250);
				}
				DoVisualUpdates();
			}
			catch(ThreadAbortException) 
			{
				// do nothing and silence this error
			}

		}
		/// <summary>
		/// When called off the UI thread, it re-enters itself through Invoke, because controls may
		/// only be touched on the UI thread. Exceptions from Invoke are swallowed.
		/// </summary>
		private void DoVisualUpdates()
		{
			if (this.InvokeRequired)
			{
				try{this.Invoke(new DoVisualUpdatesDelegate(DoVisualUpdates));}
				catch{}
			}
			else
			{
				try 
				{
					if (_closeRequested)
					{
						this.DialogResult = _closeReason;
						this.Close();
						return;
					}
					else
					{
						lblDescription.Text = _currentDescription;
						if (_currentDownloaded > 0 && _currentDownloadSize > 0)
						{
							// Integer division by 1024 rounds down, so 1500 bytes shows as 1 KB.
							lblCurrent.Text = String.Format("{0} KB / {1} KB",_currentDownloaded/1024,_currentDownloadSize/1024);
							// The percentage comes from the ratio: 32768 of 131072 bytes gives
							// 0.25 × 100 = 25.
							prgCurrent.Value = (int)(((decimal)_currentDownloaded/(decimal)_currentDownloadSize) * 100);
						}
						else
						{
							prgCurrent.Value = 0;
							lblCurrent.Text = "- KB/ - KB";
						}
						if (_totalDownloaded > 0 && _totalDownloadSize > 0)
						{
							lblTotals.Text = String.Format("{0} KB / {1} KB",_totalDownloaded/1024,_totalDownloadSize/1024);
							prgTotal.Value = (int)(((decimal)_totalDownloaded/(decimal)_totalDownloadSize) * 100);
						}
						else
						{
							prgTotal.Value = 0;
							lblTotals.Text = "- KB / - KB";
						}
						this.Refresh();
					}
				} 
				catch(Exception ex)
				{
					MessageBox.Show("Visual Updates Failed! " + ex.ToString());
				}
			}
		}
		/// <summary>
		/// Returns true only when the user picks Retry.
		/// </summary>
		private bool AskFileInUse(string Reason)
		{
			if (MessageBox.Show(Reason + "\r\n\r\nPlease close out all instances of FenmeBex on this computer and retry.","File locked",MessageBoxButtons.RetryCancel) == DialogResult.Retry)
			{
				return true;
			} else
			{
				return false;
			}
		}
		Int64 _totalDownloadSize;
		/// <summary>
		/// -1 marks an unknown size, so the current bar shows placeholders until a response length
		/// is known.
		/// </summary>
		Int64 _currentDownloadSize = -1;
		Int64 _totalDownloaded;
		Int64 _currentDownloaded = -1;
		string _currentDescription = "";
		DataSet _dsModuleList;

		/// <summary>
		/// Downloading starts as soon as the form loads, so Token, wsURL and AutoUpdateMode must be
		/// set before showing it.
		/// </summary>
		private void frmUpdater_Load(object sender, System.EventArgs e)
		{
			_downloadThread = new Thread(new ThreadStart(this.DoDownload));
			_downloadThread.SetApartmentState(ApartmentState.STA);
			_downloadThread.IsBackground = true;
			_downloadThread.Start();
		}

		private void cmdCancel_Click(object sender, System.EventArgs e)
		{
			// Closing raises Closed, which sets _closeRequested and stops the download.
			this.Close();
		}

		private void frmUpdater_Closed(object sender, System.EventArgs e)
		{
			// This also runs when DoVisualUpdates closes the form. That close has already set
			// DialogResult, so overwriting _closeReason here does not change the result.
			_closeReason = DialogResult.Cancel;
			_closeRequested = true;
		}

		private bool _requiresUpdate;

		/// <summary>
		/// Returns the base directory with exactly one trailing separator, so callers can append
		/// file names directly.
		/// </summary>
		private string GetCurrentFolder()
		{
			string cd = AppDomain.CurrentDomain.BaseDirectory;
			if (cd.EndsWith(Path.DirectorySeparatorChar.ToString()))
				return AppDomain.CurrentDomain.BaseDirectory;
			else
				return AppDomain.CurrentDomain.BaseDirectory + Path.DirectorySeparatorChar;
		}

		/// <summary>
		/// Resolves fileName under baseFolder and throws IOException when the result leaves it. For
		/// example, ..\x.dll from C:\App\ resolves to C:\x.dll and fails the check. The trailing
		/// separator keeps C:\App2\ from passing as inside C:\App.
		/// </summary>
		private string GetModulePath(string baseFolder, string fileName)
		{
			string baseFull = Path.GetFullPath(baseFolder);
			if (!baseFull.EndsWith(Path.DirectorySeparatorChar.ToString()))
				baseFull += Path.DirectorySeparatorChar;
			string full = Path.GetFullPath(Path.Combine(baseFull, fileName));
			if (!full.StartsWith(baseFull, StringComparison.OrdinalIgnoreCase))
				throw new IOException("Module file name is outside the application folder: " + fileName);
			return full;
		}
	}
}
