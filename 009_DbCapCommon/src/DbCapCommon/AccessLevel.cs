namespace DbCapCommon {
    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.Xml.Serialization;

    /// <summary>
    /// A named set of permissions. It travels to the client by value (ref AccessLevel), so it is
    /// serializable. ReadOnlyAccess overrides the other rights.
    /// </summary>
    [Serializable]
    public class AccessLevel {
        private string m_name = "";

        public string Name { get { return m_name; } set { m_name = value; } }

        public bool ReadOnlyAccess { get; set; }
        public bool AcceptDocument { get; set; }
        public bool DeleteDocument { get; set; }
        public bool OnHoldDocument { get; set; }
        public bool ReinstateDocument { get; set; }
        public bool ReprocessDocument { get; set; }
        public bool ModifyTemplateExtraction { get; set; }
        public bool EditTemplate { get; set; }
        public bool TemplateManager { get; set; }
        public bool ViewAllDBCStates { get; set; }
        public bool DocumentLockMaintenance { get; set; }
        public bool AllowHiddenFields { get; set; }
        public bool AdministrationAccess { get; set; }
        public bool ShowExportedDocuments { get; set; }

        /// <summary>
        /// Sets every right to the same value and clears read-only.
        /// </summary>
        private void Apply(bool rights) {
            ReadOnlyAccess = false;
            AcceptDocument = DeleteDocument = OnHoldDocument = ReinstateDocument = ReprocessDocument = rights;
            ModifyTemplateExtraction = EditTemplate = TemplateManager = ViewAllDBCStates = rights;
            DocumentLockMaintenance = AllowHiddenFields = AdministrationAccess = ShowExportedDocuments = rights;
        }

        /// <summary>
        /// The five standard levels grant what the engine's fixed permission masks 0, 1133, 1645,
        /// 6141 and 32767 grant: view only; input (on hold); basic (+ accept); primary
        /// (+ reprocess and template extraction); level 5 everything but exported documents and
        /// template editing.
        /// </summary>
        public void ApplyLevel1() {
            Apply(false);
            ReadOnlyAccess = true;
        }
        public void ApplyLevel2() {
            Apply(false);
            OnHoldDocument = true;
        }
        public void ApplyLevel3() {
            ApplyLevel2();
            AcceptDocument = true;
        }
        public void ApplyLevel4() {
            ApplyLevel3();
            ReprocessDocument = true;
            ModifyTemplateExtraction = true;
        }
        public void ApplyLevel5() {
            Apply(true);
            ShowExportedDocuments = false;
            EditTemplate = false;
        }
        public void ApplyFullControl() {
            Apply(true);
        }
    }

    /// <summary>
    /// The access levels defined in DbCapPerms.xml beside this assembly. A new instance holds the
    /// five standard levels, named Level1 to Level5.
    /// </summary>
    public class AccessLevels {
        private List<AccessLevel> m_acclist = new List<AccessLevel>();

        public List<AccessLevel> AccList { get { return m_acclist; } set { m_acclist = value; } }

        public AccessLevels() {
            Action<AccessLevel>[] presets = { a => a.ApplyLevel1(), a => a.ApplyLevel2(), a => a.ApplyLevel3(),
                a => a.ApplyLevel4(), a => a.ApplyLevel5() };
            for(int i = 0; i < presets.Length; i++) {
                AccessLevel objlevel = new AccessLevel();
                objlevel.Name = "Level" + (i + 1);
                presets[i](objlevel);
                m_acclist.Add(objlevel);
            }
        }

        /// <summary>
        /// The level of that name (any case), or null.
        /// </summary>
        public AccessLevel FindAccLevel(string name) {
            return m_acclist.Find(a => a.Name.ToUpper() == name.ToUpper());
        }

        private static string FileName() {
            return Path.Combine(Path.GetDirectoryName(typeof(AccessLevels).Assembly.Location), "DbCapPerms.xml");
        }

        private static readonly XmlSerializer m_serializer = new XmlSerializer(typeof(List<AccessLevel>), new XmlRootAttribute("AccessLevels"));

        /// <summary>
        /// Replaces the list with the file's levels; false, list unchanged, if it cannot be read.
        /// </summary>
        public bool LoadXML(ref string strerrmsg) {
            try {
                using(FileStream fs = File.OpenRead(FileName())) {
                    m_acclist = (List<AccessLevel>)m_serializer.Deserialize(fs);
                }
                return true;
            }
            catch(Exception ex) {
                strerrmsg = "Failed to read access levels. " + ex.Message;
                return false;
            }
        }

        public bool SaveXML(ref string strerrmsg) {
            try {
                using(FileStream fs = File.Create(FileName())) {
                    m_serializer.Serialize(fs, m_acclist);
                }
                return true;
            }
            catch(Exception ex) {
                strerrmsg = "Failed to write access levels. " + ex.Message;
                return false;
            }
        }
    }
}
