/*
 * Reads document parts from a text stream and copies documents. The read helpers pull values from
 * a StreamReader in a fixed order through Common's read calls, and a file version number decides
 * whether some fields are present. Copy builds a new Document for a profile: it makes one tag per
 * profile field, fills it from any matching existing tag, and rebuilds the pseudo, line and header
 * lists as new objects. The template lookup resolves a base folder with GetTemplateDir, builds
 * candidate template paths from the queue entry with GetDocumentTemplateRef, and
 * GetReprocessImageMode then checks for a marker file beside the chosen template.
 */
#region Using Directives
using System.IO;
using DbCapCommon;
using DbCapRemote;
using System;
using System.Data.SqlClient;
using DbAuditDLL;
#endregion

namespace DbCaptureLib
{
	public partial class Document : DocumentDef
	{

		#region Methods

		private void ReadLinePseudos(StreamReader sr, DocumentPseudo objlinepseudo)
		{
			int[] iary = new int[4];
			// Reads the name, then the data location, then the rectangle as four numbers (left,
			// top, width, height), so the stream must be positioned at the start of this record.
			objlinepseudo.Name = Common.ReadExpectedSingleString(sr);
			objlinepseudo.DataLocation=Common.ReadExpectedSingleNumber(sr);
			Common.ReadExpectedMultipleNumbers(sr,ref iary,4);
			objlinepseudo.Left  = iary[0];
			objlinepseudo.Top   = iary[1];
			objlinepseudo.Width = iary[2];
			objlinepseudo.Height= iary[3];
		}

		private void ReadDocEndMarks(StreamReader sr, DocumentPseudo objdocendmark)
		{
			int[] iary = new int[4];
			// Reads the same field order as ReadLinePseudos.
			objdocendmark.Name = Common.ReadExpectedSingleString(sr);
			objdocendmark.DataLocation=Common.ReadExpectedSingleNumber(sr);
			Common.ReadExpectedMultipleNumbers(sr,ref iary,4);
			objdocendmark.Left  = iary[0];
			objdocendmark.Top   = iary[1];
			objdocendmark.Width = iary[2];
			objdocendmark.Height= iary[3];
		}
		
		private void ReadLineData(StreamReader sr, int nnumcols, LineData objlinedata, double dblver)
		{
			int[] iary = new int[4];
			objlinedata.Status = Common.ReadExpectedSingleNumber(sr);
			objlinedata.StatusMessage = Common.ReadSingleString(sr);
			// Older files omit the rectangle. For example, a version .944 file supplies the
			// rectangle but not Location, which needs .945 or later.
			if (dblver >= .944)
			{
				Common.ReadExpectedMultipleNumbers(sr,ref iary,4);
				objlinedata.Left  = iary[0];
				objlinedata.Top   = iary[1];
				objlinedata.Width = iary[2];
				objlinedata.Height= iary[3];
			}
			if (dblver >= .945)
			{
				objlinedata.Location = Common.ReadExpectedSingleNumber(sr);
			}
			
			// Runs from 1 to nnumcols inclusive, reading one item record per column, so a count of
			// zero or less reads no items.
			for (int i =1;i<=nnumcols;i++)
			{
				LineItemData itdt = new LineItemData();
				ReadLineItemData(sr,itdt);
				objlinedata.LineItems.Add(itdt);
			}
		}

		private void ReadLineItemData(StreamReader sr, LineItemData objlineitdata)
		{
			// Reads four values per item in this order: name, value, status and status message.
			objlineitdata.Name   = Common.ReadExpectedSingleString(sr);
			objlineitdata.Value  = Common.ReadSingleString(sr);
			objlineitdata.Status = Common.ReadExpectedSingleNumber(sr);
			objlineitdata.StatusMessage=Common.ReadSingleString(sr);
		}
		
		private void ReadTagSettings(StreamReader sr, Tag objtag, double dblver)
		{
			int[] iary = new int[4];
			objtag.Name = Common.ReadExpectedSingleString(sr);
			objtag.Value  = Common.ReadSingleString(sr);
			objtag.Status = Common.ReadExpectedSingleNumber(sr);
			objtag.StatusMessage = Common.ReadSingleString(sr);
			objtag.DataLocation = Common.ReadExpectedSingleNumber(sr);
			// Files older than .936 have no DataType, so for a .935 file the four rectangle
			// numbers follow DataLocation directly.
			if (dblver >= .936)
			{
				objtag.DataType = Common.ReadExpectedSingleNumber(sr);
			}
			Common.ReadExpectedMultipleNumbers(sr,ref iary,4);
			objtag.Left  = iary[0];
			objtag.Top   = iary[1];
			objtag.Width = iary[2];
			objtag.Height= iary[3];
		}

		public Document Copy(DbCapCommon.Profile objprofile)
		{
			// The copy's Status, StatusMessage, LastSheetIndex and ClientVersion come from this
			// document.
			Document objdocument = new Document(objprofile);

			objdocument.Status        = m_status;
			objdocument.StatusMessage = m_statusmessage;
			objdocument.LastSheetIndex= m_lastsheetindex;
			objdocument.ClientVersion = m_clientversion;

			// Tags are rebuilt from the target profile's fields, not from this document's tags. An
			// existing tag whose name matches no field is dropped. A field with no matching tag
			// gets only its name, data location and type.
			foreach(Field objfield in objprofile.Fields)
			{
				Tag objtag = new Tag();
				Tag objselfield;
				objtag.ClientVersion = m_clientversion;
				objtag.Document = objdocument;
				objtag.Name = objfield.Name;
				objtag.DataLocation = objfield.DataLocation;
				objtag.DataType = objfield.DataType;
				objselfield = FindTag(objfield.Name);
				objtag.Field = objfield;
				if (objselfield != null)
				{
					// When a tag of the same name exists, its value, status, permissions and
					// rectangle carry over to the new tag.
					objtag.Value  = objselfield.Value;
					objtag.Status = objselfield.Status;
					objtag.StatusMessage = objselfield.StatusMessage;
					objtag.Permissions = objselfield.Permissions;
					objtag.Left  = objselfield.Left;
					objtag.Top   = objselfield.Top;
					objtag.Width = objselfield.Width;
					objtag.Height= objselfield.Height;
				}
				objdocument.Tags.Add(objtag);
			}
			
			// Pseudos, line pseudos and end marks are copied into new DocumentPseudo objects, so
			// changing the copy does not change these entries in the source.
			foreach(DocumentPseudo objpseudo in m_pseudos)
			{
				DocumentPseudo objnewpseudo = new DocumentPseudo();
				objnewpseudo.Name = objpseudo.Name;
				objnewpseudo.Value= objpseudo.Value;
				objnewpseudo.DataLocation = objpseudo.DataLocation;
				objnewpseudo.Left  = objpseudo.Left;
				objnewpseudo.Top   = objpseudo.Top;
				objnewpseudo.Width = objpseudo.Width;
				objnewpseudo.Height= objpseudo.Height;
				objdocument.Pseudos .Add(objnewpseudo);
			}
			
			foreach(DocumentPseudo objpseudo in m_linepseudos)
			{
				DocumentPseudo objnewpseudo = new DocumentPseudo();
				objnewpseudo.Name = objpseudo.Name;
				objnewpseudo.Value= objpseudo.Value;
				objnewpseudo.DataLocation = objpseudo.DataLocation;
				objnewpseudo.Left  = objpseudo.Left;
				objnewpseudo.Top   = objpseudo.Top;
				objnewpseudo.Width = objpseudo.Width;
				objnewpseudo.Height= objpseudo.Height;
				objdocument.LinePseudos.Add(objnewpseudo);
			}

			foreach(DocumentPseudo objdocendmark in m_docendmarks)
			{
				DocumentPseudo objnewdocendmark = new DocumentPseudo();
				objnewdocendmark.Name = objdocendmark.Name;
				objnewdocendmark.Value= objdocendmark.Value;
				objnewdocendmark.DataLocation = objdocendmark.DataLocation;
				objnewdocendmark.Left  = objdocendmark.Left;
				objnewdocendmark.Top   = objdocendmark.Top;
				objnewdocendmark.Width = objdocendmark.Width;
				objnewdocendmark.Height= objdocendmark.Height;
				objdocument.DocEndMarks.Add(objnewdocendmark);
			}

			// Each line gets the new document as its owner, and each item is copied field by field
			// into a new LineItemData.
			foreach(LineData objlinedata in  m_linedata)
			{
				LineData objnewlinedata = new LineData();
				objnewlinedata.Document = objdocument;
				objnewlinedata.Status = objlinedata.Status;
				objnewlinedata.StatusMessage = objlinedata.StatusMessage;
				foreach(LineItemData objlineitdata in objlinedata.LineItems)
				{
					LineItemData objnewlineitdata = new LineItemData();
					objnewlineitdata.Name   = objlineitdata.Name;
					objnewlineitdata.Value  = objlineitdata.Value;
					objnewlineitdata.Status = objlineitdata.Status;
					objnewlineitdata.StatusMessage = objlineitdata.StatusMessage;
					objnewlineitdata.Left  = objlineitdata.Left;
					objnewlineitdata.Top   = objlineitdata.Top;
					objnewlineitdata.Width = objlineitdata.Width;
					objnewlineitdata.Height= objlineitdata.Height;
					objnewlineitdata.Flags = objlineitdata.Flags;
					objnewlineitdata.DataType=objlineitdata.DataType;
					objnewlinedata.LineItems.Add(objnewlineitdata);
				}
				objdocument.LineData.Add(objnewlinedata);
			}

			foreach(LineHeader objlineheader in m_lineheaders)
			{
				LineHeader objnewlineheader = new LineHeader();
				objnewlineheader.Name = objlineheader.Name;
				objnewlineheader.DisplayName = objlineheader.DisplayName;
				objnewlineheader.DataType = objlineheader.DataType;
				objnewlineheader.Flags = objlineheader.Flags;
				objnewlineheader.InternalValidationLevel = objlineheader.InternalValidationLevel;
				objnewlineheader.Hidden = objlineheader.Hidden;
				objnewlineheader.ReadOnlyData = objlineheader.ReadOnlyData; 	
				// Headers are added straight to the copy's m_lineheaders field.
				objdocument.m_lineheaders.Add(objnewlineheader);			
			}
			return objdocument;
		}

		public void AuditTemplateDelete()
		{
			EngineIf.dbcsAuditTemplateDelete(m_comengine);
		}

		/// <summary>
		/// determines from queueentry and template path which template
		/// to use: SSNO, ALT1 or ALT2, or, none found.  
		/// returns 0 if none to be found, 1=found SSNO identifier version,
		/// 2=found ALT type template
		/// </summary>
		private int GetDocumentTemplateRef(QueueEntry qeo, string templatedir, out string filename)
		{
			int atype = 0;
			int subtype = 0;
			string dir1="";
			string file1="";
			string dir2="";
			string file2="";
			bool alt2found = false;
			bool file1found = false;
			int result = 0;
			filename="";
			int nres;
			// The type only counts when TemplateIdentifier is non-empty and TemplateType parses as
			// an integer. Otherwise atype stays 0 and the method returns 0.
			if ((!string.IsNullOrEmpty(qeo.TemplateIdentifier)) && int.TryParse(qeo.TemplateType,out nres))
			{
				atype = nres;
			}
			if ((!string.IsNullOrEmpty(qeo.TemplateSubType)) && int.TryParse(qeo.TemplateSubType,out nres))
			{
				subtype = nres;
			}
			if (atype > 0)
			{
				// Folder names use the lowercase hex form of the type. For example, type 256 gives
				// "100".
				string hexstring = atype.ToString("x");
				if (atype == 256)
				{
					// For type 256 the identifier is used as given. Other types pass it through
					// Common.ConvertToFilePath first.
					dir1 = templatedir + hexstring + "\\" + qeo.TemplateIdentifier + "\\";
				}
				else
				{
					dir1 = templatedir + hexstring + "\\" + Common.ConvertToFilePath(qeo.TemplateIdentifier) + "\\";
				}
				file1 = dir1 + qeo.TemplateIdentifier + ".000";
				if (subtype > 0)
				{
					// For example, subtype 26 gives the folder "1a" under dir1 and the file
					// "1a.000" inside it.
					hexstring = subtype.ToString("x");
					dir2 = dir1 + hexstring + "\\";
					file2 = dir2 + hexstring + ".000";
				}
				// With no subtype, file2 stays empty and File.Exists returns false for it, so only
				// file1 can match.
				alt2found = File.Exists(file2);
				file1found = File.Exists(file1);
			}
			// The subtype template takes priority over the identifier template. If neither exists,
			// filename stays empty and the result is 0.
			if (alt2found)
			{
				filename = file2;
				result = 2;
			}
			else
			{
				if (file1found)
				{
					filename = file1;
					result = 1;
				}
			}
			return result;
		}

		private string GetTemplateDir(DbCapCommon.Profile objprofile)
		{
			string templatedir = QuaneRo.RegEdit.GetSetting("HKEY_LOCAL_MACHINE\\SOFTWARE\\ElviRa\\DbCapture Server\\Default", "TemplateDir", "");
			string profilename = objprofile.Name;
			// A template folder set on the profile replaces the registry default entirely, and no
			// profile-name subfolder is added to it.
			if (!(string.IsNullOrEmpty(objprofile.TemplateDir)))
			{
				templatedir = objprofile.TemplateDir;
				if (!(templatedir.EndsWith("\\")))
				{
					templatedir = templatedir + "\\";
				}
			}
			else
			{
				if (!(templatedir.EndsWith("\\")))
				{
					templatedir = templatedir + "\\";
				}
				// The comparison ignores case. For example, a default of "C:\T" with profile
				// "Sales" gives "C:\T\Sales\", while profile "dbcapture" gives "C:\T\".
				if (profilename.ToUpper() != "DBCAPTURE")
				{
					templatedir = templatedir + profilename + "\\";
				}
			}
			return templatedir;
		}

		public override int GetReprocessImageMode() //get image mode, versions that support reprocess
		{
			string templatedir = "";
			int result = 0;
			string templatefile;
			DbCapCommon.Globals.LogServerEvent(m_remoteaddress, m_sidstring, m_username, 
				"DocumentDef.GetImageMode", true, 1);
			templatedir = GetTemplateDir(m_profile);
			// Returns 1 only when a template file resolves and a file with the same path plus
			// ".crm_donotuse" also exists. Otherwise it returns 0.
			if (GetDocumentTemplateRef(m_queueentry, templatedir, out templatefile) > 0)
			{
				if (File.Exists(templatefile + ".crm_donotuse"))
				{
					result = 1;
				}
			}

			return result;
		}

		#endregion Methods
	}
}
