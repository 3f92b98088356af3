/*
 * Scans the subfolders of a directory for config.xml files that describe extensions, builds
 * ExtendInfo or JSExtendInfo records from them, and replaces the stored extension rows with that
 * list through DAO services. GetExtends and GetJSExtends each walk the subfolders, call a
 * per-folder reader that returns null when config.xml is absent, then resync storage with whatever
 * was found. GetServiceResult reads one folder's config.xml, loads the named assembly from that
 * folder, creates the named class and invokes its Service method with the parameter dictionary,
 * returning the result as text.
 */
using MelvoZa.Form.Common;
using MelvoZa.Form.Data;
using MelvoZa.Form.IApi.Domain;
using MelvoZa.Package.Log;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Xml;

namespace MelvoZa.Form.Core.Helper
{
    public class Extendhelper
    {
        /// <summary>
        /// Only direct subfolders are examined, not nested ones. The list that is returned is the
        /// same list written to storage.
        /// </summary>
        public static IList<ExtendInfo> GetExtends(DirectoryInfo dir)
        {
            IList<ExtendInfo> extends = new List<ExtendInfo>();
            DirectoryInfo[] dirList = dir.GetDirectories();
            for (int i = 0; i < dirList.Count(); i++)
            {
                ExtendInfo extend = GetExtend(dirList[i]);
                if (extend != null)
                {
                    extends.Add(extend);
                }
            }
            UpdateModifiedExtend(extends);
            return extends;
        }

        /// <summary>
        /// This is a full replace, not a merge: every stored row is deleted, then one row is
        /// inserted per scanned extension, so an extension whose folder is gone drops out of
        /// storage. Any failure is logged and swallowed, so GetExtends still returns the scanned
        /// list.
        /// </summary>
        private static void UpdateModifiedExtend(IList<ExtendInfo> extends)
        {
            try
            {
                var extendDao = ServiceHelper.Service<ExtendDao>();
                var existing = extendDao.Select().ToList();
                extendDao.Delete(existing, true);   
                for (int i = 0; i < extends.Count(); i++)
                {
                    extendDao.Insert(
                        new ExtendData
                        {
                            Id = extends[i].Id,
                            AssemblyName = extends[i].AssemblyName,
                            ClassName = extends[i].ClassName,
                            ModifyTime = extends[i].ModifyTime,
                            Name = extends[i].Name
                        });
                }
            }
            catch (Exception ex)
            {
                LogManager.Error("Extendhelper:UpdateModifiedExtend", "Exception.Message=>" + ex.Message + "Exception.StackTrace=>" + ex.StackTrace);
            }
        }
        /// <summary>
        /// XPath '//' takes the first matching element anywhere in the file. AssemblyName is kept
        /// relative to the scanned root as 'folder/file': folder Pay with File pay.dll gives
        /// 'Pay/pay.dll'. ModifyTime is the folder's last write time, not the config file's.
        /// </summary>
        private static ExtendInfo GetExtend(DirectoryInfo dir)
        {
            ExtendInfo extend = new ExtendInfo();
            FileInfo[] files = dir.GetFiles("config.xml");
            if (files.Count() == 0)
            {
                return null;
            }
            XmlDocument doc = new XmlDocument();
            doc.Load(files[0].FullName);
            extend.Id = doc.SelectSingleNode("//ID").InnerText;
            extend.Name = doc.SelectSingleNode("//Name").InnerText;
            extend.AssemblyName = dir.Name + "/" + doc.SelectSingleNode("//Assembly/File").InnerText;
            extend.ClassName = doc.SelectSingleNode("//Assembly/Class").InnerText;
            extend.ModifyTime = dir.LastWriteTime;
            return extend;
        }
        public static IList<JSExtendInfo> GetJSExtends(DirectoryInfo dir)
        {
            IList<JSExtendInfo> extends = new List<JSExtendInfo>();
            DirectoryInfo[] dirList = dir.GetDirectories();
            for (int i = 0; i < dirList.Count(); i++)
            {
                JSExtendInfo extend = GetJSExtend(dirList[i]);
                if (extend != null)
                {
                    extends.Add(extend);
                }
            }
            UpdateModifiedJSExtend(extends);
            return extends;
        }

        /// <summary>
        /// Uses the same delete-all-then-insert resync as UpdateModifiedExtend, but has no
        /// try/catch, so DAO exceptions propagate out of GetJSExtends.
        /// </summary>
        private static void UpdateModifiedJSExtend(IList<JSExtendInfo> extends)
        {
            var jsextendDao = ServiceHelper.Service<JSExtendDao>();
            var existing = jsextendDao.Select().ToList();
            jsextendDao.Delete(existing, true);
            for (int i = 0; i < extends.Count(); i++)
            {
                jsextendDao.Insert(
                    new JSExtendData
                    {
                        Id = extends[i].Id,
                        ScriptsPath = extends[i].ScriptsPath,
                        ModifiedTime = extends[i].ModifyTime,
                        Name = extends[i].Name
                    });
            }
        }
        private static JSExtendInfo GetJSExtend(DirectoryInfo directoryInfo)
        {
            JSExtendInfo extend = new JSExtendInfo();
            FileInfo[] files = directoryInfo.GetFiles("config.xml");
            if (files.Count() == 0)
            {
                return null;
            }
            XmlDocument doc = new XmlDocument();
            doc.Load(files[0].FullName);
            extend.Id = doc.SelectSingleNode("//ID").InnerText;
            extend.Name = doc.SelectSingleNode("//Name").InnerText;
            // ScriptsPath is built the same way as AssemblyName. Only the first Script element
            // under Scripts is used.
            extend.ScriptsPath = directoryInfo.Name + "/" + doc.SelectSingleNode("//Scripts/Script").InnerText;
            extend.ModifyTime = directoryInfo.LastWriteTime;
            return extend;
        }

        /// <summary>
        /// Returns null when config.xml is missing. Returns an empty string when Service returns
        /// null or throws. Otherwise it returns the result's ToString().
        /// </summary>
        public static string GetServiceResult(DirectoryInfo directoryInfo, Dictionary<string, string> param)
        {
            FileInfo[] files = directoryInfo.GetFiles("config.xml");
            if (files.Count() == 0)
            {
                return null;
            }
            XmlDocument doc = new XmlDocument();
            doc.Load(files[0].FullName);
            // Unlike GetExtend, these paths are not anchored under Assembly, so the first File and
            // Class elements anywhere in the file are taken. File is resolved against this
            // folder's full path.
            string assemblyName = doc.SelectSingleNode("//File").InnerText;
            string className = doc.SelectSingleNode("//Class").InnerText;
            string path = Path.Combine(directoryInfo.FullName, assemblyName);
            var assembly = Assembly.LoadFrom(path);
            var instance = assembly.CreateInstance(className);
            // The lookup is by name only. The invoke passes the dictionary as the single argument,
            // so the target's Service must take one parameter that accepts a Dictionary<string,
            // string>.
            var method = instance.GetType().GetMethod("Service");
            object[] paramObjs = new object[1];
            paramObjs[0] = param;
            try
            {
                // Only the invoke is inside the try, so failures while loading or instantiating
                // reach the caller. An exception thrown inside Service arrives wrapped in a
                // TargetInvocationException, so the log records the wrapper's message.
                object result = method.Invoke(instance, paramObjs);
                if (result != null)
                {
                    return result.ToString();
                }
            }
            catch (Exception ex)
            {
                LogManager.Error("Extendhelper GetServiceResult Exception", "Exception.Message=>" + ex.Message + "Exception.StackTrace=>" + ex.StackTrace);
            }
            return "";
        }
    }
}
