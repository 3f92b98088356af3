/*
 * Builds a catalogue of common controls from a folder tree: each direct subfolder of the given
 * directory is a category, and each subfolder of a category is a control. An optional config.xml
 * in either folder supplies the name and sort order, and for controls also the icon, type, script
 * and link paths. GetCategories calls GetCategory per folder, which calls GetControlInfo per
 * control folder, and both levels are sorted by Sort. Two lookup helpers find a control setting or
 * a form control by id and return null when nothing matches.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using MelvoZa.Form.IApi;
using MelvoZa.Form.IApi.Domain;
using System.IO;
using System.Xml;
using MelvoZa.Form.Common;

namespace MelvoZa.Form.Core.Helper
{
    public class CommonControlHelper1
    {
        /// <summary>
        /// Only direct subfolders of dir become categories; files lying in dir itself are ignored.
        /// The isParser flag is passed unchanged down to GetControlInfo, where it filters scripts.
        /// </summary>
        public static IList<CommonControlCategoryInfo> GetCategories(DirectoryInfo dir, bool isParser)
        {
            IList<CommonControlCategoryInfo> result = new List<CommonControlCategoryInfo>();
            DirectoryInfo[] categories = dir.GetDirectories();
            for (int j = 0; j < categories.Count(); j++)
            {
                var category = GetCategory(categories[j], isParser);
                if (category != null)
                {
                    result.Add(category);
                }
            }
            // OrderBy is stable, so categories with equal Sort values keep the order in which
            // GetDirectories returned them. A folder without config.xml keeps whatever Sort a new
            // CommonControlCategoryInfo starts with.
            return result.OrderBy(p => p.Sort).ToList();
        }

        private static CommonControlCategoryInfo GetCategory(DirectoryInfo directoryInfo, bool isParser)
        {
            CommonControlCategoryInfo category = new CommonControlCategoryInfo();
            // Only the first match is read. Without a config.xml, the folder name becomes the
            // display name.
            FileInfo[] files = directoryInfo.GetFiles("config.xml");
            if (files.Count() == 0)
            {
                category.Name = directoryInfo.Name;
            }
            else
            {
                string xml = File.ReadAllText(files[0].FullName);
                XmlDocument doc = new XmlDocument();
                doc.LoadXml(xml);
                // SelectSingleNode with "//" returns the first matching element anywhere in the
                // document. If Name or Sort is missing, InnerText throws on null, and a
                // non-numeric Sort makes int.Parse throw; either exception escapes GetCategories
                // and aborts the whole scan.
                category.Name = doc.SelectSingleNode("//Name").InnerText;
                category.Sort = int.Parse(doc.SelectSingleNode("//Sort").InnerText);
            }

            DirectoryInfo[] controls = directoryInfo.GetDirectories();
            for (int i = 0; i < controls.Count(); i++)
            {
                category.Controls.Add(GetControlInfo(controls[i], isParser));
            }
            // The list is reassigned with the sorted copy, so controls with equal Sort keep their
            // folder enumeration order.
            category.Controls = category.Controls.OrderBy(p => p.Sort).ToList();
            return category;
        }
        private static CommonControlInfo GetControlInfo(DirectoryInfo directoryInfo, bool isParser)
        {
            CommonControlInfo controlInfo = new CommonControlInfo();
            // The same config.xml rules as for categories apply here, and the Icon and Type
            // elements are required as well when the file exists.
            FileInfo[] files = directoryInfo.GetFiles("config.xml");
            if (files.Count() == 0)
            {
                controlInfo.Name = directoryInfo.Name;
            }
            else
            {
                string xml = File.ReadAllText(files[0].FullName);
                XmlDocument doc = new XmlDocument();
                doc.LoadXml(xml);
                controlInfo.Name = doc.SelectSingleNode("//Name").InnerText;
                controlInfo.Sort = int.Parse(doc.SelectSingleNode("//Sort").InnerText);
                // The path is relative to the root passed to GetCategories: category folder, then
                // control folder, then the file. For example, "Basic", "TextBox" and "icon.png"
                // give "Basic/TextBox/icon.png". Replace turns Windows backslashes into forward
                // slashes.
                controlInfo.Icon = Path.Combine(directoryInfo.Parent.Name, directoryInfo.Name, doc.SelectSingleNode("//Icon").InnerText).Replace("\\", "/");
                controlInfo.Type = doc.SelectSingleNode("//Type").InnerText;

                XmlNodeList scripts = doc.SelectNodes("//Script");
                for (int i = 0; i < scripts.Count; i++)
                {
                    if (isParser)
                    {
                        // In the isParser mode, scripts that carry a type attribute are skipped.
                        // In the other mode, every script is included.
                        if (scripts[i].Attributes["type"] == null)
                        {
                            // When IsCompress is true, the script text is kept exactly as written
                            // in config.xml. Otherwise it gets the same category/control folder
                            // prefix as Icon.
                            if (controlInfo.IsCompress)
                            {
                                controlInfo.Scripts.Add(scripts[i].InnerText);
                            }
                            else
                            {
                                controlInfo.Scripts.Add(Path.Combine(directoryInfo.Parent.Name, directoryInfo.Name, scripts[i].InnerText).Replace("\\", "/"));
                            }
                        }
                    }
                    else
                    {
                        if (controlInfo.IsCompress)
                        {
                            controlInfo.Scripts.Add(scripts[i].InnerText);
                        }
                        else
                        {
                            controlInfo.Scripts.Add(Path.Combine(directoryInfo.Parent.Name, directoryInfo.Name, scripts[i].InnerText).Replace("\\", "/"));
                        }
                    }
                }


                // Links are always folder-prefixed, whatever the values of isParser and
                // IsCompress.
                XmlNodeList links = doc.SelectNodes("//Link");
                for (int i = 0; i < links.Count; i++)
                {
                    controlInfo.Links.Add(Path.Combine(directoryInfo.Parent.Name, directoryInfo.Name, links[i].InnerText).Replace("\\", "/"));
                }
            }
            return controlInfo;
        }

        /// <summary>
        /// 从控件列表中根据控件的defineId找出对应的控件Setting信息
        /// </summary>
        /// <param name="currentControl"></param>
        /// <param name="key"></param>
        /// <returns></returns>
        public static PropertyInfo GetFormControlSetting(IApi.Domain.ControlInfo currentControl, string key)
        {
            // This is a linear scan that returns the first setting whose id equals key, using a
            // case-sensitive ordinal comparison. A setting with a null id throws when it is
            // reached.
            foreach (var setting in currentControl.Setting)
            {
                if (setting.id.Equals(key))
                {
                    return setting;
                }
            }
            return null;
        }

        /// <summary>
        /// 根据控件Id从表单中找出对应的控件
        /// </summary>
        /// <param name="formInfo"></param>
        /// <param name="controlId"></param>
        /// <returns></returns>
        public static IApi.Domain.ControlInfo GetFormControlById(IApi.Domain.FormInfo formInfo, string controlId)
        {
            // The same first-match scan as above, run over formInfo.GetControls(); returns null
            // when no control Id equals controlId.
            var controlList = formInfo.GetControls();
            foreach (var control in controlList)
            {
                if (control.Id.Equals(controlId))
                {
                    return control;
                }
            }
            return null;
        }
    }
}
