using System;
using System.Collections.Generic;
using System.Reflection;
using System.Runtime.InteropServices;

namespace DbCaptureLib
{
    public partial class ClientInteractive
    {
        /// <summary>
        /// The background processor engine's ProgId: library DbCaptureCom, class DbCapture.
        /// </summary>
        public const string EngineProgId = "DbCaptureCom.DbCapture";

        private static Type s_enginetype;

        /// <summary>
        /// Creates the background processor engine (m_comengine) from its ProgId: the registered
        /// COM server where COM activation is available, else the class that carries the ProgId in
        /// the library the ProgId names or in a loaded assembly. Returns false with the reason in
        /// strerrmsg when the engine can't be created.
        /// </summary>
        private bool CreateEngineActiveXExe(ref string strerrmsg)
        {
            try
            {
                try
                {
                    m_tDbCapture = Type.GetTypeFromProgID(EngineProgId);
                }
                catch (NotImplementedException)
                {
                    // No COM activation here (Mono).
                    m_tDbCapture = null;
                }
                if (m_tDbCapture == null)
                {
                    m_tDbCapture = s_enginetype ?? (s_enginetype = FindEngineType());
                }
                if (m_tDbCapture == null)
                {
                    strerrmsg = "Unable to create the background processor " + EngineProgId + ", it is not registered, contact administrator.";
                    return false;
                }
                m_comengine = Activator.CreateInstance(m_tDbCapture);
                return true;
            }
            catch (Exception exc)
            {
                strerrmsg = "Unable to create the background processor " + EngineProgId + ", " + exc.Message;
                return false;
            }
        }

        private static Type FindEngineType()
        {
            List<Assembly> assemblies = new List<Assembly>();
            try
            {
                assemblies.Add(Assembly.Load(EngineProgId.Split('.')[0]));
            }
            catch (Exception)
            {
                // The library is not beside the program; the loaded assemblies are searched.
            }
            assemblies.AddRange(AppDomain.CurrentDomain.GetAssemblies());
            foreach (Assembly assembly in assemblies)
            {
                Type[] types;
                try
                {
                    types = assembly.GetTypes();
                }
                catch (ReflectionTypeLoadException exc)
                {
                    types = exc.Types;
                }
                foreach (Type type in types)
                {
                    ProgIdAttribute progid = type == null ? null : (ProgIdAttribute)Attribute.GetCustomAttribute(type, typeof(ProgIdAttribute), false);
                    if (progid != null && progid.Value == EngineProgId)
                    {
                        return type;
                    }
                }
            }
            return null;
        }
    }
}
