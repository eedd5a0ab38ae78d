/*
 * Reads descriptive attributes of the assembly holding this code: CommonAssembly.Info wraps
 * Assembly.GetExecutingAssembly in a new AssemblyInfo, and each AssemblyInfo property queries that
 * assembly's custom attributes when it is read. A missing attribute gives an empty string, except
 * the title, which falls back to the file name.
 */
using System;
using System.Reflection;

namespace STBKeepAlive
{
    public class CommonAssembly
    {
        public static AssemblyInfo Info
        {
            get
            {
                // A fresh wrapper on every get; nothing is cached, so each property read repeats
                // the attribute lookup.
                return new AssemblyInfo(Assembly.GetExecutingAssembly());
            }
        }
    }

    public class AssemblyInfo {
        Assembly targetAssembly;
        public AssemblyInfo(Assembly targetAssembly) {
            this.targetAssembly = targetAssembly;
        }
        public string AssemblyTitle { 
            get {
                object[] attributes = targetAssembly.GetCustomAttributes(
                                                     typeof(AssemblyTitleAttribute), false);
                // The title is used only if the attribute exists and its text is non-empty; both
                // other cases drop to the file-name fallback below.
                if(attributes.Length > 0) {
                    AssemblyTitleAttribute titleAttribute = (AssemblyTitleAttribute)attributes[0];
                    if (titleAttribute.Title != ""){
                        return titleAttribute.Title;
                    }
                }
                // CodeBase is a URI string, but only its last segment matters here: a code base
                // ending in "/Tool.exe" yields "Tool".
                return System.IO.Path.GetFileNameWithoutExtension(targetAssembly.CodeBase);
            } 
        }
        /// <summary>
        /// Comes from the assembly name, so it is the assembly version, not any file or
        /// informational version attribute.
        /// </summary>
        public Version AssemblyVersion { get { return targetAssembly.GetName().Version; } }
        public string AssemblyDescription {
            get {
                object[] attributes = targetAssembly.GetCustomAttributes(
                                       typeof(AssemblyDescriptionAttribute), false);
                // An absent attribute yields an empty string rather than null; when present, only
                // the first attribute instance is read, and the same pattern repeats in the
                // getters below.
                if (attributes.Length == 0) {
                    return "";
                }
                return ((AssemblyDescriptionAttribute)attributes[0]).Description;
            }
        }
        public string AssemblyProduct {
            get {
                object[] attributes = targetAssembly.GetCustomAttributes(
                                      typeof(AssemblyProductAttribute), false);
                if (attributes.Length == 0) {
                    return "";
                }
                return ((AssemblyProductAttribute)attributes[0]).Product;
            }
        }
        public string AssemblyCopyright {
            get {
                object[] attributes = targetAssembly.GetCustomAttributes(
                                       typeof(AssemblyCopyrightAttribute), false);
                if (attributes.Length == 0) {
                    return "";
                }
                return ((AssemblyCopyrightAttribute)attributes[0]).Copyright;
            }
        }
        public string AssemblyCompany {
            get {
                object[] attributes = targetAssembly.GetCustomAttributes(
                                       typeof(AssemblyCompanyAttribute), false);
                if (attributes.Length == 0) {
                    return "";
                }
                return ((AssemblyCompanyAttribute)attributes[0]).Company;
            }
        }
    }
}
