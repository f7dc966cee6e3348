/*
 * Hosts the OCR server as a Windows service. OnStart reads the log level from the service's
 * registry Settings key, initialises the server, connects to the audit server and starts the
 * document processor threads; if initialisation fails, the service stops itself. OnStop reports
 * license usage to the integration server by posting the local license data, and if that fails for
 * any reason it saves the same data to usedCount.json beside the executable. Every stop path ends
 * in stopOCRService, which sets the terminate flag, waits for each processor thread and records
 * the logoff audit event.
 */
using System;
using System.Text;
using System.Net;
using System.IO;
using System.ServiceProcess;
using DbCaptureLib;
using QuaneRo;
using System.Windows.Forms;
using System.Configuration;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace DbCapOCRServer
{
  internal class Service1 : ServiceBase
	{
    private System.ComponentModel.IContainer components;

		public Service1()
    {
      InitializeComponent();
    }

    protected override void OnStart(string[] args){
      base.OnStart(args);
      V1ServiceMgr.ServiceGlobals.ServiceName = V1ServiceMgr.ServiceGlobals.GetServiceName();
      // The key includes the service name, so each installed copy keeps its own settings.
      string serviceSettingKey = "HKEY_LOCAL_MACHINE\\SYSTEM\\CurrentControlSet\\Services\\" + V1ServiceMgr.ServiceGlobals.ServiceName + "\\Settings";
      string loglevel = RegEdit.GetSetting(serviceSettingKey, "loglevel", "");
      // An empty or missing value keeps the existing log level; "1" turns on file logging in
      // Globals.LogMessage.
      if (!string.IsNullOrEmpty(loglevel)) { Globals.gbloglevel = loglevel; }
      // On failure, the audit connection and the processor threads are never started.
      if (!Program.InitialiseServer()) {
        Stop(); return;
      } DbAuditHelper.ConnectAuditServer();
      DbAuditHelper.AuditEvent(DbAuditServer.MessageType.System, DateTime.Now, "DbCapture", null, null, DbAuditDLL.AuditClient.ActionTypes.acTypLogon, null, null, null, "DbCapOCRServer, DbAudit logging started", null, null);
      Program.SpawnProcessors();
    }

    protected override void OnStop(){
			try {
        string ClientId = ConfigurationManager.AppSettings["ClientID"];
        string sysUrl = ConfigurationManager.AppSettings["IntegrationServerUrl"] + @"/api/license/ocrLicenseVerification/";
        if (ClientId != null && sysUrl != null) {
          // The client ID is appended to the verification path; the same address is used for the
          // GET below and for the POST.
          string webAddr = sysUrl + ClientId;
          HttpWebRequest httpWebRequest = (HttpWebRequest)WebRequest.Create(webAddr);
          // A failed request throws, so an unreachable server goes straight to the catch block and
          // the local file.
          HttpWebResponse httpWebResponse = (HttpWebResponse)httpWebRequest.GetResponse();
          string msgResponse=null;
          Globals.LogMessage("Final Call to Integration Server before stopping the OCR server.");

          NISLicenseLocalStorage.LicenseData.licenseServerForceUpdate = true;
          // Usage from before the grace period is folded into usedCount before sending. For
          // example, 300 used plus 50 before grace gives 350, and under grace a top-up total of
          // 1000 then becomes 650.
          NISLicenseLocalStorage.LicenseData.usedCount = NISLicenseLocalStorage.LicenseData.usedCount + NISLicenseLocalStorage.LicenseData.usedCountBeforeGrace;
          if (NISLicenseLocalStorage.LicenseData.isUnderGrace == true) {
            NISLicenseLocalStorage.LicenseData.countValueWithTopup = NISLicenseLocalStorage.LicenseData.countValueWithTopup - NISLicenseLocalStorage.LicenseData.usedCount;
          }
          string objData = JsonConvert.SerializeObject(NISLicenseLocalStorage.LicenseData);
          var data = Encoding.UTF8.GetBytes(objData);
          var httpWebRequest1 = (HttpWebRequest)WebRequest.Create(webAddr);
          httpWebRequest1.Method = "POST";
          httpWebRequest1.ContentType = "application/json";
          httpWebRequest1.ContentLength = data.Length;
          var stream = httpWebRequest1.GetRequestStream();
          stream.Write(data, 0, data.Length);
          stream.Close();
          
          var httpResponse = (HttpWebResponse)httpWebRequest1.GetResponse();
          Stream streamResponse = httpResponse.GetResponseStream();
          StreamReader reader = new StreamReader(streamResponse);
          msgResponse = reader.ReadToEnd();
          
          JObject jresult = JObject.Parse(msgResponse);
          // Every branch stops the service; only a numeric code other than 200 also logs the
          // server's error message. A reply without a "code" field throws and is handled as a
          // failure.
          if (jresult["code"].Type != JTokenType.String) {
            if (Convert.ToInt32(jresult["code"]) == 200) {
              stopOCRService();
            }
            else {
              Globals.LogMessage(Convert.ToString(jresult["errorMessage"]));
              Globals.LogMessage("Number of Used count not updated on NIS: " + NISLicenseLocalStorage.LicenseData.usedCount);
              stopOCRService();
            }
          }
          else { stopOCRService(); }
        }
      }
      catch (Exception ex) {
        // Matched by exact message text, so any other wording of a connection failure is logged in
        // full instead.
        if (ex.Message == "Unable to connect to the remote server") {
          Globals.LogMessage("OCR service failed to communicate with the Node integration server (NIS).");
        }
        else {
          Globals.LogMessage(ex.ToString());
        }

        Globals.LogMessage("Number of Used count not updated on NIS: " + NISLicenseLocalStorage.LicenseData.usedCount);
        string appPath = System.IO.Path.GetDirectoryName(Application.ExecutablePath);
        string temporaryFile = System.IO.Path.Combine(appPath, "usedCount.json");
        // Either branch leaves usedCount.json holding only the current license data.
        if (!(System.IO.File.Exists(temporaryFile))) {
          string finalData = JsonConvert.SerializeObject(NISLicenseLocalStorage.LicenseData);
          System.IO.File.WriteAllText(temporaryFile, finalData);
          Globals.LogMessage("Temporary file Written Successfull.");
        }
        else {
          System.IO.File.Delete(temporaryFile);
          string finalData = JsonConvert.SerializeObject(NISLicenseLocalStorage.LicenseData);
          System.IO.File.WriteAllText(temporaryFile, finalData);
          Globals.LogMessage("Temporary file Written Successfull.");
        }
        stopOCRService();
      }
    }

    /// <summary>
    /// Joins each processor thread in turn, so this blocks until every thread has returned. The
    /// flag is set first because, per Globals, it is what tells the background threads to close
    /// down. The logoff audit event is written whether or not processors were created.
    /// </summary>
    public void stopOCRService() {
      Globals.LogMessage("Stopping OCR Server.");
      Globals.gbterminateapp = true;
      // wait for each processor thread to finish
      if (Globals.gbprocessors != null) {
        for (int IDY = 0; IDY < Globals.gbprocessors.Length; IDY++) {
          Globals.gbprocessors[IDY].ThdProcessor.Join();
          Globals.LogMessage("Terminating " + Globals.gbprocessors[IDY].ThdProcessor.Name);
        }
      } DbAuditHelper.AuditEvent(DbAuditServer.MessageType.System, DateTime.Now, "DbCapture", null, null, DbAuditDLL.AuditClient.ActionTypes.acTypLogoff, null, null, null, "DbCapOCRServer, DbAudit logging stopped", null, null);
    }

    protected override void Dispose(bool disposing) {
      if (disposing && components != null) {
        components.Dispose();
      }
      base.Dispose(disposing);
    }

    /// <summary>
    /// The ServiceName set here is the designer value; OnStart reads the registry settings under
    /// the name from V1ServiceMgr instead.
    /// </summary>
    private void InitializeComponent() {
      components = new System.ComponentModel.Container();
      ServiceName = "Service1";
    }
  }
}
