/*
 * Gets a session token, then runs the updater. With "/token <value>" arguments the token is taken
 * as given; otherwise the user picks an entity from the EntityList document and LoginUnder returns
 * a token, and cancelling the pick ends the program. frmUpdater loads the module list and shows
 * its dialog only when an update is required.
 */
using System;
using System.Configuration;
using System.Data;
using System.Windows.Forms;
using SolveRel.Client.Framework.Initiator.WSDGDocs;

namespace SolveRel.Client.Framework.Initiator
{
	internal class Program
	{
		[STAThread]
		static void Main(string[] args)
		{
			string wsURL = ConfigurationManager.AppSettings["wsURL"];
			string token;
			// Both arguments are needed; a lone "/token" falls through to the entity picker.
			if (args.Length > 1 && args[0] == "/token")
				token = args[1];
			else
			{
				Docs docs = new Docs();
				// wsURL must end with a slash, because the service path is appended to it
				// directly.
				docs.Url = String.Format("{0}SolveRel/Framework/docs.asmx",wsURL);
				frmSelEntity sel = new frmSelEntity();
				foreach(DataRow r in docs.OpenDocument(null,"EntityList",null,null,true).Tables[0].Rows)
				{
					ListViewItem item = new ListViewItem((string)r["EntityName"]);
					item.Tag = r["EntityID"];
					sel.lstEntities.Items.Add(item);
				}
				if (sel.ShowDialog() != DialogResult.OK)
					return;
				DataSet login = docs.OpenDocument(null,"LoginUnder",new String[]{"@EntityID"},new object[]{sel._selectedEntityID},true);
				token = (string)login.Tables[0].Rows[0]["Token"];
			}
			frmUpdater updater = new frmUpdater();
			updater.Token = token;
			updater.wsURL = wsURL;
			updater.LoadModuleList();
			if (updater.RequiresUpdate)
				updater.ShowDialog();
		}
	}
}
